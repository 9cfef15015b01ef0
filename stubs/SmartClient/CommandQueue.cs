// Replacement for the Smart Client library's command queue, which no package registry serves.
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Practices.SmartClient.Library.Commands
{
    /// <summary>
    /// Queue of commands run in the order they were added.
    /// </summary>
    public class CommandQueue
    {
        private readonly Queue<ICommand> _commands = new Queue<ICommand>();
        private readonly AutoResetEvent _newCommandWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Signalled each time a command is added.
        /// </summary>
        public WaitHandle NewCommandWaitHandle
        {
            get { return _newCommandWaitHandle; }
        }

        public void Add(ICommand command)
        {
            lock (_commands)
            {
                _commands.Enqueue(command);
            }
            _newCommandWaitHandle.Set();
        }

        /// <summary>
        /// Executes the queued commands in order until the queue is empty.
        /// </summary>
        public void Run()
        {
            ICommand command;
            while ((command = Next()) != null)
            {
                command.Execute();
            }
        }

        /// <summary>
        /// Drops the queued commands, calling Cancel on each cancelable one.
        /// </summary>
        public void Clear()
        {
            ICommand[] dropped;
            lock (_commands)
            {
                dropped = _commands.ToArray();
                _commands.Clear();
            }
            foreach (var command in dropped)
            {
                (command as ICancelable)?.Cancel();
            }
        }

        /// <summary>
        /// Takes the next command, or null when the queue is empty.
        /// </summary>
        protected virtual ICommand Next()
        {
            lock (_commands)
            {
                return _commands.Count > 0 ? _commands.Dequeue() : null;
            }
        }
    }
}
