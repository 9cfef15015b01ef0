// Stand-in for the client's sign-in service, which is outside this library and is not rebuilt
// here. It only holds whether the user is signed in; its caller sets it once signed in.
namespace VELBELIO.Shared
{
    /// <summary>
    /// Sign-in state of the client.
    /// </summary>
    public static class VELBELIOSecurity
    {
        public static bool IsLoggedIn { get; set; }
    }
}
