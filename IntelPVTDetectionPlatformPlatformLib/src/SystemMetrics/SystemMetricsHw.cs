/*
 * Queries Windows touch-input facts through the user32 GetSystemMetrics call: one method returns
 * the digitizer capability flags and the other the number of simultaneous touch points. Each call
 * goes straight to the system with no caching, so results follow the live system state.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.PVT.Detection.Platform.PlatformLib.SystemMetrics
{
    public class SystemMetricsHw : ISystemMetricsApi
    {
        private const int SM_MAXIMUMTOUCHES = 95;   //Contain the number of simultaneous touches supported by the digitizer; see Remarks.
        private const int SM_DIGITIZER = 94;    //Flags that specify the capabilities of the touch sensor. The value will be a combination of NID_READY, NID_MULTI_INPUT, NID_INTEGRATED_TOUCH, and NID_EXTERNAL_TOUCH.

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary> This method will return the Windows API's digitizer capabilities </summary>
        /// <returns> A byte value NID_READY = 0x00000080, NID_MULTI_INPUT = 0x00000040, NID_INTEGRATED_TOUCH = 0x00000001, NID_EXTERNAL_TOUCH = 0x00000002 </returns>
        public byte GetDigitizerCapabilities()
        {
            // The cast keeps only the low 8 bits of the int, which hold all the listed NID flags.
            // For example, 0xC1 means ready, multi-input and integrated touch.
            return (byte) GetSystemMetrics(SM_DIGITIZER);
        }

        /// <summary> This method will return the Windows API's max touch points capable (at any one time at least) of the system </summary>
        /// <returns> A integer value corresponding to the max touch points capable by the system </returns>
        public int GetMaxDigitizerTouchPoints()
        {
            return GetSystemMetrics(SM_MAXIMUMTOUCHES);
        }
    }
}
