/*
 * Fills the four controller slots with the devices found at start, loads each filled slot's
 * profile and logs it. Stop empties every slot. Both steps end by raising Global's
 * controller-status event.
 */
using System.Diagnostics;
using System.Linq;
using DS4Library;

namespace DS4Control
{
    /// <summary>
    /// Puts the connected controllers in the 4 slots.
    /// </summary>
    public class ControlService
    {
        public object[] Devices { get; private set; } = new object[4];

        public void Start()
        {
            object[] devices = new object[4];
            // Take(4) keeps CopyTo within the four-element array. Slots past the number of devices
            // found stay null.
            DS4Devices.findControllers(Global.getUseExclusiveMode()).Take(4).ToArray().CopyTo(devices, 0);
            // Devices is replaced before the loop, so getDeviceRef already returns the new devices
            // while the profiles load.
            Devices = devices;
            for (int slot = 0; slot < 4; slot++)
            {
                if (devices[slot] == null)
                    continue;
                Global.LoadProfile(slot);
                Trace.TraceInformation("Controller " + (slot + 1) + " connected: " + devices[slot].GetType().Name + ", profile " + Global.LoadedProfile[slot].Name);
            }
            Global.ControllerStatusChanged(this);
        }

        public void Stop()
        {
            Devices = new object[4];
            Trace.TraceInformation("Controllers stopped");
            Global.ControllerStatusChanged(this);
        }
    }
}
