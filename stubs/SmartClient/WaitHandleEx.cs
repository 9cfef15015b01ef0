// Replacement for the Smart Client library's wait handle helper, which no package registry serves.
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Practices.SmartClient.Library
{
    /// <summary>
    /// Awaitable waits on wait handles.
    /// </summary>
    public static class WaitHandleEx
    {
        /// <summary>
        /// Completes with true when the handle is signalled, or as cancelled when the token is.
        /// </summary>
        public static Task<bool> WaitOneAsync(WaitHandle handle, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<bool>();
            if (cancellationToken.IsCancellationRequested)
            {
                completion.SetCanceled();
                return completion.Task;
            }
            var wait = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => completion.TrySetResult(!timedOut), null, Timeout.Infinite, true);
            var registration = cancellationToken.Register(() => completion.TrySetCanceled());
            completion.Task.ContinueWith(task =>
            {
                wait.Unregister(null);
                registration.Dispose();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return completion.Task;
        }
    }
}
