/*
 * Returns recorded data for the first and second battery, matched against the description names
 * BatteryInfoHw defines, and asks its own BatteryInfoHw for the live value when no recorded entry
 * carries that description.
 */
using System.Collections.Generic;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    public class BatteryInfoSim : IBatteryInfo
    {
        private readonly List<BatteryInfo> _batteryInfoList;
        private readonly BatteryInfoHw _batteryInfoHw= new BatteryInfoHw();
        
        public BatteryInfoSim(List<BatteryInfo> batteryInfoList)
        {
            _batteryInfoList = batteryInfoList;
        }

        /// <summary>
        /// Only the first matching entry is used when several share the description. A null
        /// BatteryInfoData is replaced with an empty string in the stored entry itself, so callers
        /// never get null there.
        /// </summary>
        public BatteryInfo GetBatteryOneData()
        {
            List<BatteryInfo> info = _batteryInfoList.FindAll(p => p.Description == BatteryInfoHw.BatteryOneDataName);
            if (info.Count == 0)
            {
                return _batteryInfoHw.GetBatteryOneData();
            }
            if (string.IsNullOrEmpty(info[0].BatteryInfoData))
            {
                info[0].BatteryInfoData=string.Empty;
            }
            return (info[0]);
        }

        public BatteryInfo GetBatteryTwoData()
        {
            List<BatteryInfo> info = _batteryInfoList.FindAll(p => p.Description == BatteryInfoHw.BatteryTwoDataName);
            if (info.Count == 0)
            {
                return _batteryInfoHw.GetBatteryTwoData();
            }
            if (string.IsNullOrEmpty(info[0].BatteryInfoData))
            {
                info[0].BatteryInfoData = string.Empty;
            }
            return info[0];
        }
    }
}
