/*
 * Keeps one shared source of digitizer and docking metrics. The first call picks hardware or
 * recorded values and caches that object. Every later call returns it, whatever is passed, until
 * Reset clears the cache.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    using Intel.PVT.Detection.Platform.PlatformLib.SystemMetrics;

    public class SystemMetricsApiFactory
    {
        private static ISystemMetricsApi _iSystemMetricsApi;

        public static void Reset()
        {
            _iSystemMetricsApi = null;    
        }
        
        public static ISystemMetricsApi MakeSystemMetricsApi()
        {
            if (_iSystemMetricsApi != null)
                return _iSystemMetricsApi;

            _iSystemMetricsApi = new SystemMetricsHw();
            Logger.Write("Digitizer info reading from hardware", "Simulator", 3);
            return _iSystemMetricsApi;    
        }

        /// <summary>
        /// A recording passed after the cache is filled is ignored, and nothing is logged.
        /// </summary>
        public static ISystemMetricsApi MakeSystemMetricsApi(SystemMetricsInfo systemMetricsInfo)
        {
            if (_iSystemMetricsApi != null)
                return _iSystemMetricsApi;

            _iSystemMetricsApi = new SystemMetricsSim(systemMetricsInfo);
            Logger.Write("Digitizer info reading from simulation input", "Simulator", 3);
            return _iSystemMetricsApi;
        }
    }
}
