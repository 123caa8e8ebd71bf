/*
 * Declares touch digitizer queries: a capability byte and the maximum number of simultaneous touch
 * points.
 */
using System;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;
using Intel.PVT.Common;
using Intel.PVT.Common.CommonTools;
namespace Intel.PVT.Detection.Platform.PlatformLib.SystemMetrics
{
    /// <summary>
    /// The capability bits can be tested independently; for example, a reading of 0x90 has both
    /// 0x80 and 0x10 set, meaning integrated input with multiple touch points.
    /// </summary>
    public interface ISystemMetricsApi
    {
        /// <summary>
        /// Gets the digitizer capabilities in the touch only system
        /// </summary>
        /// <returns>
        /// Returns the digitizerCaps two bytes converted as an integer number
        /// If this value is zero, that indicate there's no digitizer enabled
        /// Example Of:
        /// //      0x80       Integrated touch input
        //      0x40       External touch input
        //      0x20       1 touch input
        //      0x10       Multiple touch input
        //      0x08       Pen (stylus) input
        //      0x04       Pen (stylus) input with multiple input
        //      0x02       Not used
        //      0x01       Not used
        /// </returns>
        byte GetDigitizerCapabilities();

        /// <summary>
        /// Gets the maximum number of touch points
        /// </summary>
        /// <returns>
        /// Returns the maximum number of touch points in the touch only system.
        /// Range from 0 - 10
        /// </returns>
        int GetMaxDigitizerTouchPoints();
    }
}
