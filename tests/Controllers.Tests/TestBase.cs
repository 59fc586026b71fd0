/*
 * Shared setup for the test classes. xUnit makes a new instance for each test, so each test gets a
 * new temporary settings folder, every slot reset to "[Default]" with no active profile, no
 * connected controllers and the control layer stopped. Parallel runs are turned off for the whole
 * assembly because Global and DS4Devices are static state that every test shares.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DS4Control;
using DS4Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Controllers.Tests
{
    /// <summary>
    /// Each test gets its own settings folder, the default profile in every slot and no connected
    /// controllers.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "controllers-tests-" + Guid.NewGuid().ToString("N"));

        protected TestBase()
        {
            Directory.CreateDirectory(folder);
            Global.appdatapath = folder;
            // The four slots, 0 to 3, are the slot indexes the tests use.
            for (int slot = 0; slot < 4; slot++)
            {
                Global.profilePath[slot] = "[Default]";
                Global.setActiveProfile(slot, null);
            }
            Global.setDefaultProfile("[Default]");
            DS4Devices.DisconnectAll();
            // Stop runs after DisconnectAll, so slots filled by an earlier test's Start are
            // emptied.
            Global.getControlRef().Stop();
        }

        public virtual void Dispose()
        {
            DS4Devices.DisconnectAll();
            Directory.Delete(folder, true);
        }

        protected static int FreePort()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the caller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
