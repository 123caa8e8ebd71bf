/*
 * Works out the size and address mask of the GMADR region, which sits on the PCI function at bus
 * 0, device 2, function 0, with its base register at offset 0x18. The constructor first hands the
 * name, function and offset to the base creator. It then picks a size decoder by CPU family, and
 * that decoder sets RegionLength and AddressMask from the MSAC byte at offset 0x62. An MSAC value
 * that the decoder does not accept clears IsRegionValid and writes a log entry. The region is
 * reported on every platform, and whether it is enabled follows the PCI command register of the
 * same function.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection;
using System;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    #region InteroperabilityDecorators
    /// <summary>
    /// Creator of the GMADR memory range based on supplied bdf.  We're using a class
    /// because there may be one of these for each processor.  IGD, iTPM, software ME,
    /// etc.
    /// </summary>
    public class MemRegionCreatorGmAdr : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        #region Public methods

        public MemRegionCreatorGmAdr()
            : base(RegionName, RegionName, RegionBdf, PciOffset)
        {
            // This runs after the base constructor has stored the name, function and offset, so
            // the RegionLength and AddressMask set here are not overwritten by it.
            CalcRegionLengthAndMask(this);
        }

        #endregion Public methods

        #region Private methods
        private static void CalcRegionLengthAndMask(MemRegionCreatorGmAdr self)
        {
            // At most one decoder runs. On a CPU family that falls in neither branch, RegionLength
            // and AddressMask keep whatever values the base constructor left.
            if (CPU.Instance.IsHaswell)
            {
                CalcRegionLengthAndMaskHaswell(self);
            }
            else if (CPU.Instance.IsBroadwell || CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake ||
                CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
            {
                CalcRegionLengthAndMaskBroadWell_Skylake(self);
            }

            return;
        }

        private static void CalcRegionLengthAndMaskBroadWell_Skylake(MemRegionCreatorGmAdr self)
        {
            // Only the low five bits count, giving a value from 0 to 31. Each higher set bit
            // doubles the size, so the length is 128 MB shifted left by one more than the index of
            // the highest set bit, and stays unshifted for 0. Example: a raw MSAC of 0x2B keeps
            // 0x0B, whose highest set bit is bit 3, so the 8 to 15 arm gives 2048 MB (0x80000000)
            // with Bits38To31.
            uint msac = GetPciExRegOffsetVal08(self, RegionBdf, 0x62, "MSAC");
            msac = (byte)(msac & 0x1F);

            // 0 = 128MB
            // 1-1 = 256MB
            // 2-3 = 512MB
            // 4-7 = 1024MB
            // 8-15 = 2048MB
            // 16-31 = 4096MB
            switch (msac)
            {
                case 0: // 128MB
                    self.RegionLength = Mb128;
                    self.AddressMask = Bits38To27;
                    break;
                case 1: // 256MB
                    self.RegionLength = Mb256;
                    self.AddressMask = Bits38To28;
                    break;
                case 2:
                case 3:
                    self.RegionLength = Mb512;
                    self.AddressMask = Bits38To29;
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    self.RegionLength = Mb1024;
                    self.AddressMask = Bits38To30;
                    break;
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    self.RegionLength = Mb2048;
                    self.AddressMask = Bits38To31;
                    break;
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                    // Values 16 to 31 all select the largest window, 4096 MB, whose length needs
                    // 33 bits.
                    self.RegionLength = Mb4096;
                    self.AddressMask = Bits38To32;
                    break;
                default:
                    self.IsRegionValid = false;
                    Logger.Write("MemRangeGmAdrCreator.MSAC invalid value: " + msac, THIS_MODULE, 1);
                    break;
            }

            return;
        }

        private static void CalcRegionLengthAndMaskHaswell(MemRegionCreatorGmAdr self)
        {
            // On this family only bits 2 and 1 of MSAC select the size. The mask and the shift
            // turn them into a value from 0 to 3, so a raw 0x06 becomes 3 and selects 512 MB with
            // Bits38To29.
            byte msac = GetPciExRegOffsetVal08(self, RegionBdf, 0x62, "MSAC");
            msac &= 0x6;
            msac >>= 1;

            switch (msac)
            {
                // 0 = 128MB
                // 1 = 256MB
                // 2 - undefined
                // 3 = 512MB
                case 0: // 128MB
                    self.RegionLength = Mb128;
                    self.AddressMask = Bits38To27;
                    break;
                case 1: // 256MB
                    self.RegionLength = Mb256;
                    self.AddressMask = Bits38To28;
                    break;
                case 3: // 512MB
                    self.RegionLength = Mb512;
                    self.AddressMask = Bits38To29;
                    break;

                default:
                    // The pattern 2 reaches this arm. The region is marked invalid, and
                    // RegionLength and AddressMask keep their earlier values.
                    self.IsRegionValid = false;
                    Logger.Write("MemRangeGmAdrCreator.MSAC invalid value: " + msac, THIS_MODULE, 1);
                    break;
            }

            return;
        }

        #endregion Private methods

        #region IMemoryRegionCreator Members
        /// <summary>
        /// Checks Pci Memory Bus Enable Bit
        /// </summary>
        public bool GetIsRegionEnabled()
        {
            // Enablement depends only on the PCI command register of bus 0, device 2, function 0,
            // not on the decoded size.
            return this.IsRegionPciCmdEnabled(RegionBdf);
        }

        public bool GetRegionExistsForPlatform()
        {
            // GMADR is listed on every platform. A size that cannot be decoded shows up through
            // IsRegionValid instead.
            return true;
        }

        #endregion Constants, Types
        #region Fields

        private const UInt32 PciOffset = 0x18;
        /// <summary>
        /// This is static so that it can be passed in the base constructor call, where instance
        /// fields cannot be used yet.
        /// </summary>
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 2, 0);
        private const string RegionName = "GMADR";
        private const string RegisterName = RegionName;

        // For some of the regions we know the lengths at compile time.
        private const UInt64 Mb128 = 0x8000000;
        /// <summary>
        /// Together with Mb128 above, each length is twice the one before it. Mb4096 is
        /// 0x100000000, which does not fit in 32 bits, so all of them are UInt64.
        /// </summary>
        private const UInt64 Mb256 = 0x10000000;
        private const UInt64 Mb512 = 0x20000000;
        private const UInt64 Mb1024 = 0x40000000;
        private const UInt64 Mb2048 = 0x80000000;
        private const UInt64 Mb4096 = 0x100000000;

        #endregion Fields
    }
    #endregion
}
