/*
 * Prefixes each message with local time to the millisecond and writes it to every Trace listener.
 */
using System;
using System.Diagnostics;

namespace VELBELIO.Sync.Shared
{
    /// <summary>
    /// Media sync log, written through System.Diagnostics.Trace.
    /// </summary>
    public static class MediaSyncLog
    {
        public static void AddLogEntry(string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message));
        }

        public static void AddLogEntry(Exception exception, string message)
        {
            // Puts the exception's ToString text after the message.
            AddLogEntry(string.Format("{0}: {1}", message, exception));
        }
    }
}
