/*
 * Declares physical-memory MMIO access at true widths: reads of 8, 16, 32 and 64 bits and writes
 * of 8, 16 and 32 bits. Implemented by MmioHw (through the driver library), MmioSim (from the
 * simulation input) and, through IDriverLibAPI, by the driver library itself.
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// Reads and writes memory-mapped registers at a physical address
    /// </summary>
    public interface IMmio
    {
        ulong MMIoRead_64(ulong physAddress);

        uint MMIoRead_32(ulong physAddress);

        ushort MMIoRead_16(ulong physAddress);

        byte MMIoRead_8(ulong physAddress);

        void MMIoWrite_32(ulong physAddress, uint value);

        void MMIoWrite_16(ulong physAddress, ushort value);

        void MMIoWrite_8(ulong physAddress, byte value);
    }
}
