// Replacement for the Smart Client library's cancelable command queue, which no package registry serves.
using System.Threading;

namespace Microsoft.Practices.SmartClient.Library.Commands
{
    /// <summary>
    /// Command queue that stops running once its token is cancelled.
    /// </summary>
    public class CancelableCommandQueue : CommandQueue
    {
        private readonly CancellationToken _cancellationToken;

        public CancelableCommandQueue(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Throws OperationCanceledException before the next command once cancelled; the command
        /// stays queued.
        /// </summary>
        protected override ICommand Next()
        {
            _cancellationToken.ThrowIfCancellationRequested();
            return base.Next();
        }
    }
}
