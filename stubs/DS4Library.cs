// Stand-in for the controller device layer (namespace DS4Library): the DualShock 4 and
// DualShock 3 devices that these machines don't have. Finding controllers returns only the
// devices that a caller connected itself with DS4Devices.Connect; on this machine, none.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DS4Library
{
    public enum ConnectionType { BT, SONYWA, USB };

    public class DS4State
    {
        public byte oLX = 128, oLY = 128, oRX = 128, oRY = 128;
    }

    public class DS4StateExposed
    {
        public int GyroX, GyroY, GyroZ, AccelX, AccelY, AccelZ;
    }

    public class DS4Device
    {
        private bool alive = true;
        private int signal;

        public ConnectionType ConnectionType { get; set; }
        public int Battery { get; set; }
        public bool Charging { get; set; }
        public double Latency { get; set; }
        public List<double> LatencyHistory { get; } = new List<double>();

        /// <summary>
        /// Bluetooth signal strength in bars, 0 to 4.
        /// </summary>
        public int Signal
        {
            get { return signal; }
            set { signal = Math.Max(0, Math.Min(4, value)); }
        }

        /// <summary>
        /// The sticks as last read from the device.
        /// </summary>
        private readonly DS4State current = new DS4State();

        /// <summary>
        /// The gyro and accelerometer as last read from the device.
        /// </summary>
        private readonly DS4StateExposed motion = new DS4StateExposed();

        public bool IsAlive()
        {
            return alive;
        }

        public DS4State getCurrentState()
        {
            return current;
        }

        public void getExposedState(DS4StateExposed exposed, DS4State state)
        {
            state.oLX = current.oLX;
            state.oLY = current.oLY;
            state.oRX = current.oRX;
            state.oRY = current.oRY;
            exposed.GyroX = motion.GyroX;
            exposed.GyroY = motion.GyroY;
            exposed.GyroZ = motion.GyroZ;
            exposed.AccelX = motion.AccelX;
            exposed.AccelY = motion.AccelY;
            exposed.AccelZ = motion.AccelZ;
        }

        public void DisconnectBT()
        {
            alive = false;
        }
    }

    public class DS3Device
    {
        public int Battery { get; set; }
        public bool Charging { get; set; }
    }

    /// <summary>
    /// Enumerates the connected controllers (DS4Device and DS3Device objects).
    /// </summary>
    public static class DS4Devices
    {
        private static readonly List<object> connected = new List<object>();

        /// <summary>
        /// Whether the last search opened the devices exclusively.
        /// </summary>
        public static bool isExclusiveMode { get; private set; }

        public static void Connect(object device)
        {
            lock (connected)
                connected.Add(device);
        }

        public static void DisconnectAll()
        {
            lock (connected)
                connected.Clear();
        }

        public static IEnumerable<object> findControllers(bool exclusive)
        {
            isExclusiveMode = exclusive;
            lock (connected)
                return connected.Where(d => !(d is DS4Device) || ((DS4Device)d).IsAlive()).ToList();
        }
    }
}
