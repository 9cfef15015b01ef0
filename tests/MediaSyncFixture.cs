/*
 * Provides shared setup for the test classes that derive from it, so xUnit runs the constructor
 * before each test and Dispose after it. The constructor sets the global sign-in and sync-valid
 * flags, and Dispose resets them. Because tests change these flags, parallel test runs are
 * disabled for the whole assembly.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Stubs;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Services;
using VELBELIO.Shared;
using VELBELIO.Sync.Media;
using VELBELIO.Sync.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELBELIO.Sync.Media.Tests
{
    /// <summary>
    /// Joins the library as a caller does: a signed-in, valid sync with a store, a manager whose
    /// finalize callback is recorded, a worker and the stand-in media server on a free loopback port.
    /// </summary>
    public class MediaSyncFixture : IDisposable
    {
        /// <summary>
        /// Each fixture instance gets its own folder under the temp path, and Dispose deletes it
        /// with all its contents.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly string ServerUrl;
        public readonly MediaServer Server;
        public readonly MediaManager Manager;
        public readonly MediaWorker Worker;
        public readonly ConcurrentQueue<MediaEntity> Finalized = new ConcurrentQueue<MediaEntity>();
        /// <summary>
        /// Starts at zero; the finalize callback releases it once for each finalized item.
        /// </summary>
        public readonly SemaphoreSlim FinalizeSignal = new SemaphoreSlim(0);

        public MediaSyncFixture()
        {
            Directory.CreateDirectory(Folder);
            // Binding to port 0 makes the system pick a free loopback port. The listener is
            // stopped at once so the media server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServerUrl = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            Server = new MediaServer(ServerUrl);
            var dataProvider = new DataProvider { SyncMediaProvider = new SyncMediaProvider() };
            // The media is queued before the signal is released, so a waiter that gets the signal
            // finds the entity already in Finalized.
            Manager = new MediaManager(dataProvider, (media, message) => { Finalized.Enqueue(media); FinalizeSignal.Release(); });
            // The worker shares dataProvider, and so the same store, with Manager.
            Worker = new MediaWorker(Server, null, () => true, dataProvider);
            VELBELIOSecurity.IsLoggedIn = true;
            Settings.Default.SyncIsValid = true;
        }

        public string WriteFile(string name, byte[] data)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Resets the global flags before cleanup, so later tests start signed out with an invalid
        /// sync.
        /// </summary>
        public void Dispose()
        {
            VELBELIOSecurity.IsLoggedIn = false;
            Settings.Default.SyncIsValid = false;
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
