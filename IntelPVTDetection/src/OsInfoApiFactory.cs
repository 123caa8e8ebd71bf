/*
 * Hands out one shared IOsApi for the whole process. The first call to either MakeOsInfoApi
 * overload decides whether OS data comes from the live OsHW reader or from an OsInfoSim built on a
 * recorded OsInfo. Every later call returns that same object until Reset clears it.
 */
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.OsData;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class OsInfoApiFactory
    {
        private static IOsApi _iOsInfoApi;

        public static void Reset()
        {
            _iOsInfoApi = null;
        }

        public static IOsApi MakeOsInfoApi()
        {
            // A cached source is returned even when the caller asked for the other kind, so Reset
            // must run before switching between live and simulated.
            if (_iOsInfoApi != null)
                return _iOsInfoApi;
            _iOsInfoApi = new OsHW();
            Logger.Write("OS info reading from hardware", "Simulator", 3);
            return _iOsInfoApi;
        }

        public static IOsApi MakeOsInfoApi(OsInfo OsInfo)
        {
            if (_iOsInfoApi != null)
                return _iOsInfoApi;
            _iOsInfoApi = new OsInfoSim(OsInfo);
            return _iOsInfoApi;
        }
    }
}
