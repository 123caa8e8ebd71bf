/*
 * Widest platform gate, and the one MemoryRegionValidator uses. Any of eight CPU generation flags
 * combined with any of six PCH checks passes, and any exception from these queries is logged and
 * counted as not meeting the requirements.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class GeneralPlatformChecker : IPlatformChecker
    {
        private const string THIS_MODULE = "MemoryRegionValidator.cs";

        public bool MeetsPlatformRequirements()
        {
            try
            {
                // The CPU and PCH lists are independent, so any listed CPU paired with any listed
                // PCH passes. The PCH list is wider than the four types MemRangeCreatorSbReg
                // accepts, so passing here does not mean the SBREG region exists.
                return ((CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell || CPU.Instance.IsSkylake
                    || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake 
                    || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake) &&
                        (PchFactory.IsLynxPointPCH() || PchFactory.IsWildcatPointPCH() ||
                        PchFactory.IsSunrisePointPCH() || PchFactory.IsKabyPointPCH() || PchFactory.IsCannonPointPch() || PchFactory.IsCometPointPch()));
            }
            catch (Exception e)
            {
                Logger.Write("MemoryRegionValidator.GeneralPlatformChecker.MeetsPlatformRequirements. Error: " + e.Message, THIS_MODULE, (int)Categories.None);
                return false;
            }
        }
    }
}
