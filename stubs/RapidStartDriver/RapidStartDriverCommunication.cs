// Stand-in for the Intel Rapid Start Technology driver interface (RapidStartDriverCommunication),
// which reads and writes the Rapid Start settings and S4 transition timer through the Rapid Start
// OS driver. The driver does not exist here: every call throws DetectionException, which the
// S4Resume checks already read as "driver not present" or report as a failed test.
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public static class RapidStartDriverCommunication
    {
        private const string NO_DRIVER = "The Rapid Start driver is not installed on this machine";

        public static uint GetRapidStartSettings()
        {
            throw new DetectionException(NO_DRIVER);
        }

        public static void SetRapidStartSettings(uint settings)
        {
            throw new DetectionException(NO_DRIVER);
        }

        public static uint GetRapidStartTimerValue()
        {
            throw new DetectionException(NO_DRIVER);
        }

        public static void SetRapidStartTimerValue(uint timerValue)
        {
            throw new DetectionException(NO_DRIVER);
        }

        public static bool IsRapidStartEnabledInBios()
        {
            throw new DetectionException(NO_DRIVER);
        }
    }
}
