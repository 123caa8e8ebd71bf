/*
 * Declares a Thunderbolt controller information query, a power command that takes an option string
 * and returns a string, and a read/write switch for skipping force power.
 */
using Intel.PVT.Common.CommonTools;
using Intel.PVT.Common.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;


namespace Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData
{
    public interface ITbApi
    {
        TbControllerInfo GetThunderboltInfo();
        string ExecutePowerCommand(string powerOption);
        bool IsThunderboltForcePowerSetToSkip { get; set; }
    }
}
