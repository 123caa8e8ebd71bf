/*
 * Declares separate data queries for the first and second battery, each returning a BatteryInfo.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.CommonTools;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface IBatteryInfo
    {
        BatteryInfo GetBatteryOneData();

        BatteryInfo GetBatteryTwoData();
    }
}
