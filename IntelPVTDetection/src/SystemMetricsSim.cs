/*
 * Returns the recorded metrics unchanged, one getter per value. Each getter reads from the
 * SystemMetricsInfo held since construction, so later edits to that object show up in the next
 * calls.
 */
namespace Intel.PVT.Detection
{
    using Intel.PVT.Detection.Platform.PlatformLib.SystemMetrics;

    public class SystemMetricsSim : ISystemMetricsApi
    {
        private readonly SystemMetricsInfo _systemMetricsInfo;

        public SystemMetricsSim(SystemMetricsInfo systemMetricsInfo)
        {
            _systemMetricsInfo = systemMetricsInfo;
        }

        public byte GetDigitizerCapabilities()
        {
            // Returns the numeric bit field, not its hex text.
            return _systemMetricsInfo.DigitizerCapabilitiesBitField;
        }

        public int GetMaxDigitizerTouchPoints()
        {
            return _systemMetricsInfo.MaxDigitizerTouchPoints;
        }

        public int GetSlateClamshellStatus()
        {
            return _systemMetricsInfo.SlateClamshellStatusVal;
        }

        public int GetSystemDockStatus()
        {
            return _systemMetricsInfo.SystemDockStatusVal;
        }
    }
}
