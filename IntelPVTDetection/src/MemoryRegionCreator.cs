/*
 * Base class for creators that derive a region's address from hardware. It holds the PCI
 * configuration source and a validity flag, and offers 8-, 16-, 32- and 64-bit PCI register
 * readers plus a 64-bit MCHBAR reader. Every reader logs any failure and rethrows it as a
 * DetectionException naming the register, which is the one type MemoryRegion.MakeRegion catches to
 * build its fallback region. The PCI readers take the creator as an explicit argument so they can
 * be called statically. GetPci then uses that creator's PciExCfg, or DetectionEngine.PciExpressCfg
 * when either is null. The mask and size constants let subclasses turn raw register values into
 * aligned base addresses and region lengths.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// The abstract superclass for the creator of a MemoryRegion object.
    /// Every Memory Region is uniquely defined and should implement as its own subclass.
    /// </summary>
    public abstract class MemoryRegionCreator
    {
        #region OtherConsts
        /// <summary>
        /// Common module name
        /// </summary>
        protected const string THIS_MODULE = "MemoryRegionCreator";
        /// <summary>
        /// Number of bytes in a Kilo Byte
        /// </summary>
        public const UInt32 KBytes = 1024;
        /// <summary>
        /// Number of bytes in a Mega Byte
        /// </summary>
        public const UInt32 MBytes = 1024 * 1024;
        /// <summary>
        /// Number of bytes in a Giga Byte
        /// </summary>
        public const UInt64 GBytes = 1024 * 1024 * 1024;
        /// <summary>
        /// Mask for bit 11
        /// </summary>
        public const UInt32 Bit11Mask = 0x800;
        /// <summary>
        /// Mask for bits 1
        /// </summary>
        public const UInt32 Bit01Mask = 0x2;
        /// <summary>
        /// Mask for bits 15 through 04
        /// </summary>
        public const UInt32 Bits15To04 = 0xfff0;
        /// <summary>
        /// Mask for bits 30 through 12
        /// </summary>
        public const UInt32 Bits30To12 = 0x7ffff000;
        /// <summary>
        /// Mask for bits 31 through 11
        /// </summary>
        public const UInt32 Bits31To11 = 0xfffff800;
        /// <summary>
        /// Mask for bits 31 through 12
        /// </summary>
        public const UInt32 Bits31To12 = 0xfffff000;
        /// <summary>
        /// Mask for bits 31 through 13
        /// </summary>
        public const UInt32 Bits31To13 = 0xffffe000;
        /// <summary>
        /// Mask for bits 31 through 14
        /// </summary>
        public const UInt32 Bits31To14 = 0xffffc000;
        /// <summary>
        /// Mask for bits 31 through 24
        /// </summary>
        public const UInt32 Bits31To24 = 0xff000000;

        /// <summary>
        /// Mask for bits 38 through 12
        /// </summary>
        public const UInt64 Bits38To12 = 0x0000007ffffff000;
        /// <summary>
        /// Mask for bits 38 through 14
        /// </summary>
        public const UInt64 Bits38To14 = 0x0000007fffffc000;
        /// <summary>
        /// Mask for bits 38 through 15
        /// </summary>
        public const UInt64 Bits38To15 = 0x0000007fffff8000;
        /// <summary>
        /// Mask for bits 38 through 20
        /// </summary>
        public const UInt64 Bits38To20 = 0x0000007ffff00000;
        /// <summary>
        /// Mask for bits 38 through 22
        /// </summary>
        public const UInt64 Bits38To22 = 0x0000007fffc00000;
        /// <summary>
        /// Mask for bits 38 through 24
        /// </summary>
        public const UInt64 Bits38To24 = 0x0000007fff000000;
        /// <summary>
        /// Mask for bits 38 through 27
        /// </summary>
        public const UInt64 Bits38To27 = 0x0000007ff8000000;
        /// <summary>
        /// Mask for bits 38 through 28
        /// </summary>
        public const UInt64 Bits38To28 = 0x0000007ff0000000;
        /// <summary>
        /// Mask for bits 38 through 29
        /// </summary>
        public const UInt64 Bits38To29 = 0x0000007fe0000000;
        /// <summary>
        /// Mask for bits 38 through 30
        /// </summary>
        public const UInt64 Bits38To30 = 0x0000007fc0000000;
        /// <summary>
        /// Mask for bits 38 through 31
        /// </summary>
        public const UInt64 Bits38To31 = 0x0000007f80000000;
        /// <summary>
        /// Mask for bits 38 through 32
        /// </summary>
        public const UInt64 Bits38To32 = 0x0000007f00000000;
        /// <summary>
        /// Mask for bits 45 through 12
        /// </summary>
        public const UInt64 Bits45To12 = 0x00003ffffffff000;

        /// <summary>
        /// Mask for bits 38 thru 0
        /// </summary>
        public const UInt64 Bits38To00 = 0x7FFFFFFFFF;
        #endregion

        #region Public Properties

        /// <summary>
        /// True if regions are valid
        /// </summary>
        public bool IsRegionValid { get; protected set; }

        /// <summary>
        /// Pci express used for obtaining offset values based on the OS. 
        /// </summary>
        public IPciExpressCfg PciExCfg { private get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Takes the engine-wide PCI configuration at construction, so reads go through
        /// DetectionEngine.PciExpressCfg unless PciExCfg is reassigned before the first read.
        /// </summary>
        protected MemoryRegionCreator()
        {
            // Regions start as valid in both constructors; nothing in this class ever clears the
            // flag.
            IsRegionValid = true;
            PciExCfg = DetectionEngine.PciExpressCfg;
        }

        /// <summary>
        /// A null configuration is tolerated here, because GetPci falls back to the engine default
        /// on every read.
        /// </summary>
        protected MemoryRegionCreator(IPciExpressCfg pci)
        {
            IsRegionValid = true;
            PciExCfg = pci;
        }

        #endregion

        #region Protected static methods

        /// <summary>
        ///  Helper function that returns a pci offset value, at the given address.
        /// </summary>
        /// <param name="self">instance to use when getting Pci. If null, Detection default will be used</param>
        /// <param name="bdf">BDF where offset should be gathered from</param>
        /// <param name="offset">offset that should be retrieved</param>
        /// <param name="regName">register name of address</param>
        /// <returns>UInt64 read from offset</returns>
        public static UInt64 GetPciExRegOffsetVal64(MemoryRegionCreator self, BdfEx bdf, UInt32 offset, string regName)
        {
            try
            {
                // GetPci resolves the configuration on each call, so setting PciExCfg after
                // construction changes the source of later reads.
                return GetPci(self).GetPciRegVal64(bdf, offset);

            }
            catch (Exception ex)
            {
                // Re-throw an DetectionException;
                string msg = string.Format("MemoryRegion.GetPciExRegOffset64 error getting register {0} at BDF({1},{2},{3},{4}), Exception: {5}, Msg: {6}.",
                    regName, bdf.Segment, bdf.Bus, bdf.Device, bdf.Function, ex.GetType().Name, ex.Message);
                Logger.Write(msg, THIS_MODULE, (int)LogLevels.loglevelError);
                // Any exception type is wrapped, with the original as the inner exception, so
                // callers only need to catch DetectionException.
                throw new DetectionException(msg, ex);
            }
        }

        /// <summary>
        ///  Helper function that returns a pci offset value, at the given address.
        /// </summary>
        /// <param name="self">instance to use when getting Pci. If null, Detection default will be used</param>
        /// <param name="bdf">BDF where offset should be gathered from</param>
        /// <param name="offset">offset that should be retrieved</param>
        /// <param name="regName">register name of address</param>
        /// <returns>UInt32 read from offset</returns>
        public static UInt32 GetPciExRegOffsetVal32(MemoryRegionCreator self, BdfEx bdf, UInt32 offset, string regName)
        {
            try
            {
                // 32-bit variant with the same log-and-wrap rule; the LowDRAM creator uses it for
                // its one-dword register.
                return GetPci(self).GetPciRegVal32(bdf, offset);

            }
            catch (Exception ex)
            {
                // Re-throw an DetectionException;
                string msg = string.Format("MemoryRegion.GetPciExRegOffset32 error getting register {0}at BDF({1},{2},{3},{4}), Exception: {5}, Msg: {6}.",
                    regName, bdf.Segment, bdf.Bus, bdf.Device, bdf.Function, ex.GetType().Name, ex.Message);
                Logger.Write(msg, THIS_MODULE, (int)LogLevels.loglevelError);
                throw new DetectionException(msg, ex);
            }
        }


        /// <summary>
        /// Helper function that returns a pci offset value, at the given address.
        /// </summary>
        /// <param name="self">instance to use when getting Pci. If null, Detection default will be used</param>
        /// <param name="bdf">BDF where offset should be gathered from</param>
        /// <param name="offset">offset that should be retrieved</param>
        /// <param name="regName">register name of address</param>
        /// <returns>UInt16 read from the offset</returns>
        public static UInt16 GetPciExRegOffsetVal16(MemoryRegionCreator self, BdfEx bdf, UInt32 offset, string regName)
        {
            try
            {
                // 16-bit variant; IsRegionPciCmdEnabled uses it to read the command register.
                return GetPci(self).GetPciRegVal16(bdf, offset);

            }
            catch (Exception ex)
            {
                // Re-throw an DetectionException;
                string msg = string.Format("MemoryRegion.GetPciExRegOffset16 error getting register {0} at BDF({1},{2},{3},{4}), Exception: {5}, Msg: {6}.",
                    regName, bdf.Segment, bdf.Bus, bdf.Device, bdf.Function, ex.GetType().Name, ex.Message);
                Logger.Write(msg, THIS_MODULE, (int)LogLevels.loglevelError);
                throw new DetectionException(msg, ex);
            }
        }

        /// <summary>
        ///  Helper function that returns a pci offset value, at the given address.
        /// </summary>
        /// <param name="self">instance to use when getting Pci. If null, Detection default will be used</param>
        /// <param name="bdf">BDF where offset should be gathered from</param>
        /// <param name="offset">offset that should be retrieved</param>
        /// <param name="regName">register name of address</param>
        /// <returns>Byte read from offset</returns>
        public static byte GetPciExRegOffsetVal08(MemoryRegionCreator self, BdfEx bdf, UInt32 offset, string regName)
        {
            try
            {
                // 8-bit variant with the same log-and-wrap rule.
                return GetPci(self).GetPciRegVal08(bdf, offset);

            }
            catch (Exception ex)
            {
                // Re-throw an DetectionException;
                string msg = string.Format("MemoryRegion.GetPciExRegOffset08 error getting register {0} at BDF({1},{2},{3},{4}), Exception: {5}, Msg: {6}.",
                    regName, bdf.Segment, bdf.Bus, bdf.Device, bdf.Function, ex.GetType().Name, ex.Message);
                Logger.Write(msg, THIS_MODULE, (int)LogLevels.loglevelError);
                throw new DetectionException(msg, ex);
            }
        }

        /// <summary>
        ///  Helper function that returns a MCHBAR offset value, given the offset.
        /// </summary>
        /// <param name="offset">Mchbar offset that should be retrieved</param>
        /// <param name="regName">register name of address</param>
        /// <returns>UInt64 read from offset</returns>
        public static UInt64 GetMchbarOffsetRegVal64(UInt64 offset, string regName)
        {
            try
            {
                // The base comes from CPU.Instance.MCHBARAddress and the read goes through
                // DetectionEngine.Mmio instead of PCI configuration space, so PciExCfg has no
                // effect here. Example: base 0x10000000 plus offset 0x40 reads the 64 bits at
                // 0x10000040.
                UInt64 offsetAddress = CPU.Instance.MCHBARAddress + offset;
                return DetectionEngine.Mmio.MMIoRead_64(offsetAddress);

            }
            catch (Exception ex)
            {
                // Re-throw an DetectionException;
                string msg = string.Format("MemoryRegion.GetPciExRegOffset64 error getting {0} address, Exception: {1}, Msg: {2}.",
                    regName, ex.GetType().Name, ex.Message);
                Logger.Write(msg, THIS_MODULE, (int)LogLevels.loglevelError);
                // Rethrown as DetectionException so that a failed MMIO read also ends in
                // MakeRegion's fallback region.
                throw new DetectionException(msg, ex);
            }
        }

        #endregion

        #region Protected Methods

     

        /// <summary>
        /// Helper function that checks the Pci CMD Register for Bus Master and Memory Space bits
        /// </summary>
        /// <param name="regionBdf">BDF of the region's device</param>
        /// <param name="mask">Mask to use to compare pciCmdValue</param>
        /// <returns>true if bits are set, false otherwise</returns>
        public bool IsRegionPciCmdEnabled(BdfEx regionBdf, UInt32 mask)
        {
            UInt32 pciCmdValue;
            //Check to see if bdf exists
            if (DetectionEngine.PciExEnumerator.FindDevice(regionBdf) == null)
            {
                // A device missing from the PCI enumeration is reported as disabled without
                // touching its configuration space.
                return false;
            }
            // Offset 0x04 is the standard PCI command register. A read failure here propagates as
            // DetectionException rather than returning false.
            pciCmdValue = GetPciExRegOffsetVal16(this, regionBdf, 0x04, "PCICMD");

            // Every bit in mask must be set. Example: mask 0x2 with PCICMD 0x0006 gives true, and
            // with 0x0004 gives false; a mask of 0 gives true whenever the device exists.
            return (pciCmdValue & mask) == mask;
        }

        /// <summary>
        /// Helper function that checks the Pci CMD Register for the Memory Space (bit 1) and Bus
        /// Master (bit 2) enable bits. The bridge windows, GMADR and SATA ABAR use it; the
        /// creators that need only Memory Space pass mask 0x2 to the overload above.
        /// </summary>
        /// <param name="regionBdf">BDF of the region's device</param>
        /// <returns>true if both bits are set, false otherwise</returns>
        public bool IsRegionPciCmdEnabled(BdfEx regionBdf)
        {
            return IsRegionPciCmdEnabled(regionBdf, PciCmdMemoryAndBusMasterEnable);
        }

        /// <summary>
        /// Memory Space Enable (bit 1) and Bus Master Enable (bit 2) of the PCI command register.
        /// </summary>
        private const UInt32 PciCmdMemoryAndBusMasterEnable = 0x6;

        #endregion

        #region Private Methods

        private static IPciExpressCfg GetPci(MemoryRegionCreator self)
        {
            IPciExpressCfg pci;
            // A null creator and a creator whose PciExCfg is null both fall back to the engine
            // configuration, which is why the static readers accept null for self.
            if (self == null || self.PciExCfg == null)
            {
                pci = DetectionEngine.PciExpressCfg;
            }
            else
            {
                pci = self.PciExCfg;
            }
            return pci;
        }

        #endregion
    }
}
