/*
 * Tests MediaQueue with real upload commands against the fixture's server and with gated test
 * commands that count their starts, completions and cancellations. The cases cover running every
 * queued upload, ClearQueue cancelling pending commands while a running one finishes, commands
 * added after Dispose, and Dispose racing queue construction on many threads.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.Practices.SmartClient.Library.Commands;
using VELBELIO.Data.DF.Sync.DataObjects;
using Xunit;

namespace VELBELIO.Sync.Media.Tests
{
    public class MediaQueueTests : MediaSyncFixture
    {
        /// <summary>
        /// Bounds every wait, so a stuck queue fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The queue runs commands on its own threads, so the counters are changed with
        /// Interlocked. The gate starts open, so by default Execute returns at once.
        /// </summary>
        private class GatedCommand : ICommand, ICancelable
        {
            public ManualResetEventSlim Gate = new ManualResetEventSlim(true);
            public int Started;
            public int Executed;
            public int Cancelled;

            public void Execute()
            {
                Interlocked.Increment(ref Started);
                // The result of Wait is ignored: after a timeout, Execute still counts as
                // executed.
                Gate.Wait(timeout);
                Interlocked.Increment(ref Executed);
            }

            public void Cancel()
            {
                Interlocked.Increment(ref Cancelled);
            }
        }

        [Fact]
        public void QueueRunsEveryAddedUpload()
        {
            using (var queue = new MediaQueue())
            {
                for (var index = 0; index < 12; index++)
                {
                    var media = Manager.InsertMediaToUpload(WriteFile(index + ".txt", new byte[] { 1 }), null, index);
                    queue.AddCommandToQueue(new UploadMediaCommand(Worker, media, Manager, null));
                }
                for (var index = 0; index < 12; index++)
                {
                    // The finalize callback releases FinalizeSignal once per item, so twelve
                    // successful waits mean twelve finalized uploads.
                    Assert.True(FinalizeSignal.Wait(timeout));
                }
            }
            Assert.Equal(12, Manager.GetMediaItemsThatAreUploaded().Count);
        }

        [Fact]
        public void ClearQueueDropsAndCancelsPendingCommands()
        {
            // The closed gate makes this command hold a worker until the test opens it.
            var blocking = new GatedCommand { Gate = new ManualResetEventSlim(false) };
            // One instance is queued nine times, so its Executed count reaches 9.
            var others = new GatedCommand();
            var pending = new GatedCommand();
            using (var queue = new MediaQueue())
            {
                queue.AddCommandToQueue(blocking);
                for (var index = 1; index < 10; index++)
                {
                    queue.AddCommandToQueue(others);
                }
                queue.AddCommandToQueue(pending);
                // At this point blocking holds a worker and all nine runs of others are done; the
                // test expects pending to still be waiting in the queue.
                Assert.True(SpinWait.SpinUntil(() => blocking.Started == 1 && others.Executed == 9, timeout));

                // The queue is cleared before the gate opens, so pending is cancelled rather than
                // run, while the running blocking command still completes.
                queue.ClearQueue();
                blocking.Gate.Set();

                Assert.True(SpinWait.SpinUntil(() => blocking.Executed == 1, timeout));
            }
            Assert.Equal(0, pending.Executed);
            Assert.Equal(1, pending.Cancelled);
        }

        [Fact]
        public void CommandsAddedAfterDisposeAreDropped()
        {
            var command = new GatedCommand();
            var queue = new MediaQueue();
            queue.Dispose();

            queue.AddCommandToQueue(command);

            // SpinUntil returns false if the command has not run within 200 ms.
            Assert.False(SpinWait.SpinUntil(() => command.Executed > 0, 200));
        }

        [Fact]
        public void DisposeRightAfterConstructionRunsOrCancelsEveryCommand()
        {
            // Many callers at once delay the workers, so Dispose comes before some of them have
            // looked up their queue; each worker must still find it and clear it.
            var commands = new ConcurrentBag<GatedCommand>();
            // 16 threads each create 100 queues with 10 commands each, which gives 16,000 commands
            // in all.
            var callers = Enumerable.Range(0, 16).Select(caller => new Thread(() =>
            {
                for (var index = 0; index < 100; index++)
                {
                    var queue = new MediaQueue();
                    for (var added = 0; added < 10; added++)
                    {
                        var command = new GatedCommand();
                        commands.Add(command);
                        queue.AddCommandToQueue(command);
                    }
                    queue.Dispose();
                }
            })).ToList();
            callers.ForEach(caller => caller.Start());
            callers.ForEach(caller => caller.Join());

            // Each command must end exactly one way, either executed once or cancelled once, never
            // both and never neither.
            Assert.True(SpinWait.SpinUntil(() => commands.All(command => command.Executed + command.Cancelled == 1), timeout));
        }
    }
}
