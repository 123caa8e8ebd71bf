/*
 * Hands out the broadband query object. The parameterless overload caches one hardware-backed
 * container until Reset, while the list overload returns a new, uncached simulated container on
 * each call. BroadbandContainer stores adapters statically, so the list passed here also becomes
 * what any earlier container returns.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class BroadbandApiFactory
    {
        private static IBroadbandApi _broadbandApi;

        public static void Reset()
        {
            _broadbandApi = null;
        }
        public static IBroadbandApi MakeBroadbandApi()
        {
            if (_broadbandApi == null)
            {
                Logger.Write("Creating WirelessBroadbandAdapter HW data", "BroadbandApiFactory",(int)Priority.Information);
                _broadbandApi = new BroadbandContainer();
            }

            return _broadbandApi;
        }

        public static IBroadbandApi MakeBroadbandApi(List<BroadbandAdapter> adapters)
        {
            Logger.Write("Reading from simulation file", "BroadbandApiFactory",(int)Priority.Information);

            return new BroadbandContainer(adapters);
        }
    }
}
