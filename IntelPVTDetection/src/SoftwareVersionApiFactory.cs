/*
 * Caches one software version object for the process. The first call of either
 * MakeSofwareVersionApi overload creates a hardware or simulated instance, and every later call
 * returns it until Reset clears the cache.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Platform.PlatformLib;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Class to create Software Version calls depending on the platform
    /// </summary>
    public class SoftwareVersionApiFactory
    {
        private static ISoftwareVersion _sofwareVersionApi;

        public static void Reset()
        {
            _sofwareVersionApi = null;
        }

        /// <summary>
        /// Creates SoftwareVersion API that is connected to the hardware data
        /// </summary>
        /// <returns></returns>
        public static ISoftwareVersion MakeSofwareVersionApi()
        {
            if (_sofwareVersionApi != null)
                return _sofwareVersionApi;

            _sofwareVersionApi = new SoftwareVersionHw();
            Logger.Write("SofwareVersion calls set to reading from hardware", "Simulator", 3);
            return _sofwareVersionApi;
        }

        /// <summary>
        /// Creates SoftwareVersion API that is simulated with the input data
        /// </summary>
        /// <returns></returns>
        public static ISoftwareVersion MakeSofwareVersionApi(List<SoftwareVersion> svData)
        {
            // A hardware object made earlier is returned here and svData goes unused; this is how
            // InitializeSimInterfacesForBattery can end up with hardware versions.
            if (_sofwareVersionApi != null)
                return _sofwareVersionApi;

            _sofwareVersionApi = new SoftwareVersionSim(svData);
            // svData must not be null, because its Count is read for the log line after the object
            // is created.
            Logger.Write(string.Format("Simulating SofwareVersion calls: Sim input contains {0} regions.", svData.Count),
                "Simulator", 3);
            return _sofwareVersionApi;
        }
    }
}
