/*
 * Hands out one shared network adapter query object. Whichever overload runs first after Reset
 * creates it, hardware-backed or simulated. Every later call of either overload returns that same
 * object and ignores its argument. The simulated path logs the input's adapter count only when it
 * creates the object.
 */
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class NicApiFactory
    {
        private static INic _NicApi;

        public static void Reset()
        {
            _NicApi = null;
        }

        public static INic MakeNicInfoApi()
        {
            if (_NicApi != null) 
                return _NicApi;

            _NicApi = new NicInfoHW();
            return _NicApi;
        }

        public static INic MakeNicInfoApi(List<NICAdapter> adapter)
        {
            if (_NicApi != null) 
                return _NicApi;

            _NicApi = new NicInfoSim(adapter);

            Logger.Write(
                string.Format(
                    "Simulating NIC calls: Sim input contains {0} wireless/wired LAN devices.",
                    adapter.Count), "Simulator", (int)Priority.Information);
            return _NicApi;
        }
    }
}
