/*
 * Declares what is read from the authenticated code module (ACM): its date, revision, chipset
 * table version and start address, and raw dumps of its header and chipset table. Implemented by
 * ACMDataHw (memory reads) and ACMDataSim (the simulation input).
 */
using Intel.PVT.Detection;

namespace Intel.PVT.Common
{
    public interface IACMData
    {
        ulong GetAcmDate();

        ulong GetAcmRevision();

        ulong GetAcmChipsetTableVersion();

        ulong GetAcmStartAddress();

        TableData GetAcmHeaderDump();

        TableData GetAcmChipsetTableDump();
    }
}
