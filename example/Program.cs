/*
 * Runs a media sync round trip from the command line. It queues an upload command for each file,
 * then waits until the callback given to MediaManager has run once per file. It then queues a
 * download into the folder for each record the manager reports as uploaded, and waits again. The
 * semaphore links the queued work to the main thread: the callback releases it and
 * WaitForFinalized takes its permits. Finally it prints every record it created, uploads first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Stubs;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Services;
using VELBELIO.Shared;
using VELBELIO.Sync.Media;
using VELBELIO.Sync.Shared;

namespace Example
{
    /// <summary>
    /// Uploads the given files to the media server stand-in, downloads the uploaded ones back into
    /// the download folder, and prints every record.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Needs the folder plus at least one file, so at least two arguments.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe <download folder> <file> [<file> ...]");
                return 1;
            }
            // MediaSyncLog writes through Trace, so this listener shows its entries on the
            // console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            Directory.CreateDirectory(args[0]);
            var serverUrl = ConfigurationManager.AppSettings["MediaServerUrl"];

            using (var server = new MediaServer(serverUrl))
            {
                // The caller's part: signed in, with a valid sync setup.
                VELBELIOSecurity.IsLoggedIn = true;
                Settings.Default.SyncIsValid = true;

                // Starts with no permits, so each Wait blocks until the callback has run once
                // more.
                var finalized = new SemaphoreSlim(0);
                var dataProvider = new DataProvider { SyncMediaProvider = new SyncMediaProvider() };
                var manager = new MediaManager(dataProvider, (media, message) => finalized.Release());
                var worker = new MediaWorker(server, null, () => true, dataProvider);
                var queue = new MediaQueue();
                var records = new List<long>();

                // Starts at 1 because args[0] is the download folder.
                for (var index = 1; index < args.Length; index++)
                {
                    var media = manager.InsertMediaToUpload(Path.GetFullPath(args[index]), null, index);
                    records.Add(media.Id);
                    queue.AddCommandToQueue(new UploadMediaCommand(worker, media, manager, null));
                }
                // One permit per file, e.g. three arguments give two files and two waits.
                WaitForFinalized(finalized, args.Length - 1);

                // Only records reported as uploaded get a download, so the second wait can be
                // shorter than the first.
                var uploaded = manager.GetMediaItemsThatAreUploaded();
                foreach (var media in uploaded)
                {
                    // The server answers GET /{FileID} on its prefix, so the AMTId is appended to
                    // the prefix URL.
                    var url = serverUrl + media.AMTId;
                    var path = Path.GetFullPath(Path.Combine(args[0], Path.GetFileName(media.Path)));
                    var download = manager.InsertMediaToDownload(url, path, media.AMTId, media.VelbelioMediaId, null);
                    records.Add(download.Id);
                    queue.AddCommandToQueue(new DownloadMediaCommand(worker, download, manager, url, path, queue.CancelationSource.Token));
                }
                WaitForFinalized(finalized, uploaded.Count);

                // Re-reads each record by Id so the final status and attempt count are printed.
                foreach (var id in records)
                {
                    var media = manager.GetMediaById(id);
                    Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", media.Id, media.Status, media.Attempts, media.AMTId, media.Path);
                }
                queue.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Returns only after count releases; if fewer callbacks come, it blocks for good.
        /// </summary>
        private static void WaitForFinalized(SemaphoreSlim finalized, int count)
        {
            for (var index = 0; index < count; index++)
            {
                finalized.Wait();
            }
        }
    }
}
