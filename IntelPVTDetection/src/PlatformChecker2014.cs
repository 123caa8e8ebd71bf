/*
 * Passes when IsHaswell or IsBroadwell holds on the CPU and IsLynxPointPCH or IsWildcatPointPCH
 * holds on the PCH, so any of the four pairings qualifies.
 */
using System;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class PlatformChecker2014 : IPlatformChecker
    {
        private const string THIS_MODULE = "MemoryRegionValidator.cs";

        public bool MeetsPlatformRequirements()
        {
            try
            {
                return ((CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell) &&
                        (PchFactory.IsLynxPointPCH() || PchFactory.IsWildcatPointPCH()));
            }
            catch (Exception e)
            {
                // The exception is swallowed and shows up only in the log. Callers see false, the
                // same result as an unsupported platform.
                Logger.Write("MemoryRegionValidator.PlatformChecker2014.MeetsPlatformRequirements. Error: " + e.Message, THIS_MODULE, (int)Categories.None);
                return false;
            }
        }
    }
}
