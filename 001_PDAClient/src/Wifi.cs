using System;
using System.Runtime.InteropServices;

namespace PDAClient
{
    /// <summary>
    /// Powers the wireless adapter named WLP1: up or down through the power manager.
    /// </summary>
    public class Wifi
    {
        public static bool EnableWifi()
        {
            // A return value of 0 means the power request succeeded.
            return (DevicePowerNotify("WLP1:", CEDEVICE_POWER_STATE.D0, 1) == 0);
        }

        public static bool DisableWifi()
        {
            return (DevicePowerNotify("WLP1:", CEDEVICE_POWER_STATE.D4, 1) == 0);
        }

        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = false)]
        static extern Int32 DevicePowerNotify(string name, CEDEVICE_POWER_STATE state, Int32 flags);

        /// <summary>
        /// These values must match the native device power states, D0 = 0 through D4 = 4.
        /// </summary>
        enum CEDEVICE_POWER_STATE
        {
            PwrDeviceUnspecified = -1,
            D0 = 0,  // Full On: full power, full functionality
            D1,      // Low Power On: fully functional at low power/performance
            D2,      // Standby: partially powered with automatic wake
            D3,      // Sleep: partially powered with device initiated wake
            D4,      // Off: unpowered
            PwrDeviceMaximum
        }
    }
}
