/*
 * Starts in this order: adds the log listener, loads settings, fills the controller slots, starts
 * the web remote on WebServerPort, and may launch a custom shell. Exit disconnects Bluetooth DS4
 * controllers when that setting is on, then stops the controllers and the web server.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DS4Control;
using DS4Library;
using HybridDSP.Net.HTTP;

namespace InputMapper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The port of the web remote.
        /// </summary>
        public const int WebServerPort = 8080;

        private HTTPServer webServer;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The listener is added first so that Trace messages from Load and Start reach the
            // log.
            Trace.Listeners.Add(new LogListener());
            // Load runs before Start because Start reads useExclusiveMode and loads each slot's
            // profile from profilePath.
            Global.Load();
            Global.getControlRef().Start();
            webServer = new HTTPServer(new RequestHandlerFactory(), WebServerPort);
            webServer.Start();

            // "Use as shell" in Settings registers the program with -shell.
            if (e.Args.Contains("-shell") && !string.IsNullOrEmpty(Global.CustomShellExec))
                Process.Start(Global.CustomShellExec, Global.CustomShellParams);

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Global.ShuttingDown = true;
            if (Global.DisconnectControllersOnExit)
            {
                for (int slot = 0; slot < 4; slot++)
                {
                    DS4Device device = Global.getDeviceRef(slot) as DS4Device;
                    // Only Bluetooth DS4 devices are disconnected. USB and DS3 devices are left as
                    // they are.
                    if (device != null && device.ConnectionType == ConnectionType.BT)
                        device.DisconnectBT();
                }
            }
            // Stop runs after the loop because it clears Devices, after which getDeviceRef would
            // return null.
            Global.getControlRef().Stop();
            webServer.Stop();
            base.OnExit(e);
        }
    }
}
