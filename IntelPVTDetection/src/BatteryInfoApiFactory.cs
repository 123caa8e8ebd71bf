/*
 * Caches one static IBatteryInfo, built either as BatteryInfoHw or as BatteryInfoSim over recorded
 * entries. Whichever Make call comes first after Reset fixes the choice; later calls return the
 * cached object and ignore any svData they pass.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    internal class BatteryInfoApiFactory
    {
        private static IBatteryInfo _batteryApi;

        public static void Reset()
        {
            _batteryApi = null;
        }
        public static IBatteryInfo MakeBatteryApi()
        {
            if (_batteryApi != null)
            {
                return _batteryApi;
            }
            _batteryApi = new BatteryInfoHw();
            Logger.Write("Battery calls set to read from hardware", "Simulator", 3);
            return _batteryApi;
        }

        /// <summary>
        /// The simulator still falls back to hardware for any battery that has no recorded entry.
        /// </summary>
        public static IBatteryInfo MakeBatteryApi(List<BatteryInfo> svData)
        {
            if (_batteryApi != null)
            {
                return _batteryApi;
            }
            _batteryApi = new BatteryInfoSim(svData);
            Logger.Write(String.Format("Simulating Battery calls: Sim input contains {0} regions.", svData.Count),
                "Simulator", 3);
            return _batteryApi;
        }
    }
}
