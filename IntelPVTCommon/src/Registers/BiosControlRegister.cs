/*
 * BIOS_CNTL, the BIOS control register at offset DCh of PCI configuration space: device 31,
 * function 0 (LPC/eSPI) on every family, and also function 5 (SPI) from the 100 Series PCH on.
 * The callers read it as one byte, so only bits 7:0 are decoded.
 */
namespace Intel.PVT.Common
{
    public class BiosControlRegister : Register
    {
        /// <summary>
        /// PCI device of the LPC and SPI controllers.
        /// </summary>
        public const byte Device = 0x1F;

        /// <summary>
        /// LPC/eSPI bridge function.
        /// </summary>
        public const byte Function = 0x00;

        /// <summary>
        /// SPI controller function on Sunrise Point and later PCHs.
        /// </summary>
        public const byte SunrisePointFunction = 0x05;

        /// <summary>
        /// Configuration space offset of BIOS_CNTL.
        /// </summary>
        public const byte Offset = 0xDC;

        public BiosControlRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// BIOSWE/WPD, bit 0: 1 allows writes to the BIOS region.
        /// </summary>
        public ulong WriteProtectDisable { get { return GetField(0, 1); } }

        /// <summary>
        /// BLE/LE, bit 1: 1 raises an SMI when WriteProtectDisable goes from 0 to 1.
        /// </summary>
        public ulong LockEnable { get { return GetField(1, 1); } }

        /// <summary>
        /// TSS, bit 4: Top Swap status.
        /// </summary>
        public ulong TopSwap { get { return GetField(4, 1); } }

        /// <summary>
        /// SMM_BWP/EISS, bit 5: 1 allows BIOS writes only while all processors are in SMM.
        /// </summary>
        public ulong EnableInSmmSts { get { return GetField(5, 1); } }

        /// <summary>
        /// BBS, bit 6: boot BIOS strap, 0 SPI and 1 LPC/eSPI.
        /// </summary>
        public ulong BootBiosStrap { get { return GetField(6, 1); } }

        /// <summary>
        /// BILD, bit 7: BIOS interface lock-down.
        /// </summary>
        public ulong BiosInterfaceLockDown { get { return GetField(7, 1); } }
    }
}
