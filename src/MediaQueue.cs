/*
 * Spreads commands over a fixed set of ten background threads, each owning one
 * CancelableCommandQueue built on a single shared cancellation token. Commands are handed out
 * round robin. Each thread waits on its own queue's new-command handle and runs that queue when
 * the handle fires. Disposing cancels the shared token, and AddCommandToQueue does nothing after
 * that; a handler that hits OperationCanceledException clears its queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.SmartClient.Library.Commands;

namespace VELBELIO.Sync.Media
{
    public sealed class MediaQueue : IDisposable
    {
        private bool disposed = false;

        public CancellationTokenSource CancelationSource { get; private set; }

        /// <summary>
        /// Static, so every instance uses it both as the thread count and as the CountdownEvent's
        /// initial count.
        /// </summary>
        private static int thread_Count = 10;

        private int nextQueue = 0;
        private List<OperatingPair> operatingPairs = new List<OperatingPair>();
        private Dictionary<Thread, CommandQueue> threadDict = new Dictionary<Thread, CommandQueue>();
        private CountdownEvent threadsReady = new CountdownEvent(thread_Count);

        public MediaQueue()
        {
            CancelationSource = new CancellationTokenSource();

            for (var index = 0; index < thread_Count; index++)
            {
                var pair = new OperatingPair
                {
                    queue = new CancelableCommandQueue(CancelationSource.Token),
                    thread = new Thread(new ThreadStart(ThreadHandler))
                };

                // Filled before any thread starts, because each handler finds its own queue by
                // looking up Thread.CurrentThread in this dictionary.
                threadDict.Add(pair.thread, pair.queue);
                operatingPairs.Add(pair);

                // Background threads do not keep the process alive. The UI culture is copied so
                // that commands format text the same way as the creating thread.
                pair.thread.CurrentUICulture = CultureInfo.CurrentUICulture;
                pair.thread.IsBackground = true;
            }

            foreach (var pair in operatingPairs)
            {
                pair.thread.Start();
            }

            // Dispose clears threadDict and disposes the token source, so wait until every handler
            // has taken its queue and token from them.
            threadsReady.Wait();
        }

        private async void ThreadHandler()
        {
            // Looked up before the first await, because the continuation after it can resume on a
            // thread-pool thread. The queue and token are therefore held in locals from the start.
            var queue = threadDict[Thread.CurrentThread];
            try
            {
                var ctoken = CancelationSource.Token;
                threadsReady.Signal();

                // Loops while the wait reports a signal. After a signal,
                // ThrowIfCancellationRequested turns a cancelled token into
                // OperationCanceledException, and the catch then drops any commands still queued.
                while (await WaitHandleEx.WaitOneAsync(queue.NewCommandWaitHandle, ctoken))
                {
                    ctoken.ThrowIfCancellationRequested();
                    queue.Run();
                }
            }
            catch (OperationCanceledException)
            {
                queue.Clear();
            }
        }

        public void AddCommandToQueue(ICommand command)
        {
            if (!disposed)
            {
                operatingPairs[nextQueue].queue.Add(command);
                // Round robin: with ten threads, the eleventh command goes back to queue 0.
                nextQueue++;
                if (nextQueue >= thread_Count)
                {
                    nextQueue = 0;
                }
            }
        }
        public void ClearQueue()
        {
            foreach (var pair in operatingPairs)
            {
                pair.queue.Clear();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Cancelled before it is disposed, so handlers can still observe the cancellation.
                CancelationSource.Cancel();

                CancelationSource?.Dispose();

                operatingPairs.Clear();
                threadDict.Clear();

                disposed = true;
            }
        }

        private struct OperatingPair
        {
            public Thread thread { get; set; }
            public CommandQueue queue { get; set; }
        }


    }
}
