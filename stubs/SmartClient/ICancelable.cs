// Replacement for the Smart Client library's cancelable command type, which no package registry serves.
namespace Microsoft.Practices.SmartClient.Library.Commands
{
    /// <summary>
    /// A command that is told when it is dropped from a queue without running.
    /// </summary>
    public interface ICancelable
    {
        void Cancel();
    }
}
