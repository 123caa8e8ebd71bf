/*
 * Hands out one shared device query object for USB checks. The first overload called after Reset
 * decides whether it reads hardware through PnPInfoHw or replays a list through PnPInfoSim. Later
 * calls of either overload return that object unchanged. Each path logs once, when it creates the
 * object.
 */
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class PnPInfoApiFactory
    {
        private static IPnPApi _pnpApi;

        public static void Reset()
        {
            _pnpApi = null;
        }

        public static IPnPApi MakePnPApi()
        {
            if (_pnpApi != null)
                return _pnpApi;

            _pnpApi = new PnPInfoHw();

            Logger.Write("usb calls set to read from hardware", "Simulator", (int)Priority.Information);

            return _pnpApi;
        }

        public static IPnPApi MakePnPApi(List<PnPInfo> usbList)
        {
            if (_pnpApi != null)
                return _pnpApi;

            _pnpApi = new USB.PnPInfoSim(usbList);

            Logger.Write(
                string.Format(
                    "Simulating USB calls: Sim input contains {0} regions.",
                    usbList.Count), "Simulator", (int)Priority.Information);

            return _pnpApi;
        }
    }
}
