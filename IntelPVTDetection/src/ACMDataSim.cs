/*
 * Serves the recorded ACM values from a deserialized simulation input in place of reading them
 * from hardware. Each getter returns a field of the wrapped AcmDataClass; a zero value is treated
 * as not recorded and logged, and for the date it is also raised as a test failure.
 */
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class ACMDataSim : IACMData
    {
        private DeserializedACMData _acmData;
        /// <summary>
        /// Chipset table versions below 6 make GetAcmRevision report 0 instead of the stored
        /// revision.
        /// </summary>
        private const uint ACM_CHIPSET_TABLE_MIN_VERSION = 6;

        public ACMDataSim(DeserializedACMData acmData)
        {
            _acmData = acmData;
        }

        public ulong GetAcmDate()
        {
            Logger.Write(string.Format("Getting acm date from simulation file: value = 0x{0:X}",
                _acmData.AcmDataAccessor.AcmDate));
            // The value is logged before the check, so a missing date still appears in the log as
            // 0x0 before the exception is thrown.
            if (_acmData.AcmDataAccessor.AcmDate == 0)
            {
                Logger.Write("ACM Date NOT found in simulation input", "ACMDateHw", 1);
                throw new Common.Exceptions.TestFailureException("Unable to find ACM Date");
            }
            return _acmData.AcmDataAccessor.AcmDate;
        }

        public ulong GetAcmRevision()
        {
            Logger.Write(string.Format("Getting acm revision from simulation file: value = 0x{0:X}",
                                        _acmData.AcmDataAccessor.AcmRevision));
            // The version check comes before the revision check: with table version 5 and a
            // recorded revision 0x12, the result is 0 and only the unsupported-version message is
            // logged.
            if (_acmData.AcmDataAccessor.AcmChipsetTableVersion < ACM_CHIPSET_TABLE_MIN_VERSION)
            {
                Logger.Write(string.Format("Unsupported chipset ACM table version found. version = 0x{0:X}", _acmData.AcmDataAccessor.AcmChipsetTableVersion),
                                "AcmRevisionSim", 3);
                return 0;
            }
            if (_acmData.AcmDataAccessor.AcmRevision == 0)
            {
                Logger.Write("ACM revision NOT found in simulation input", "ACMDateHw", 1);
            }
            return _acmData.AcmDataAccessor.AcmRevision;
        }

        public ulong GetAcmChipsetTableVersion()
        {
            Logger.Write(string.Format("Getting acm version from simulation file: value = 0x{0:X}",
                _acmData.AcmDataAccessor.AcmChipsetTableVersion));
            if (_acmData.AcmDataAccessor.AcmChipsetTableVersion == 0)
            {
                // Unlike GetAcmDate, a zero version is only logged and then returned.
                Logger.Write("ACM version NOT found in simulation input", "ACMDateHw", 1);
            }
            return _acmData.AcmDataAccessor.AcmChipsetTableVersion;
        }

        public TableData GetAcmHeaderDump()
        {
            return _acmData.AcmDataAccessor.AcmHeaderDump;
        }

        public TableData GetAcmChipsetTableDump()
        {
            return _acmData.AcmDataAccessor.AcmChipsetTableDump;
        }

        public ulong GetAcmStartAddress()
        {
            return _acmData.AcmDataAccessor.AcmStartAddress;
        }
    }
}
