/*
 * Passes only when CPU.Instance.IsHaswell and PchFactory.IsLynxPointPCH() both hold; an exception
 * from either query is logged and reported as false.
 */
using System;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class PlatformChecker2013 : IPlatformChecker
    {
        /// <summary>
        /// The tag is the validator's file name, so these log lines are grouped with
        /// MemoryRegionValidator's own.
        /// </summary>
        private const string THIS_MODULE = "MemoryRegionValidator.cs";

        public bool MeetsPlatformRequirements()
        {
            try
            {
                return (CPU.Instance.IsHaswell && PchFactory.IsLynxPointPCH());
            }
            catch (Exception e)
            {
                Logger.Write("MemoryRegionValidator.PlatformChecker2013.MeetsPlatformRequirements. Error: " + e.Message, THIS_MODULE, (int)Categories.None);
                return false;
            }
        }
    }
}
