// Replacement for the Smart Client library's command type, which no package registry serves.
namespace Microsoft.Practices.SmartClient.Library.Commands
{
    /// <summary>
    /// A unit of work run by a command queue.
    /// </summary>
    public interface ICommand
    {
        void Execute();
    }
}
