/*
 * Reads and checks PCH private configuration registers (PCR). A PCR sits in the sideband window
 * of the P2SB device (device 31, function 1 on the PCH bus): its address is SBREG_BAR plus the
 * target port ID shifted left by 16 plus the register offset. SBREG_BAR is the 64-bit BAR at P2SB
 * offsets 10h/14h with bits 23:0 cleared. When BIOS has hidden the P2SB device, the BAR is read
 * between an unhide and a re-hide done by PchPcrHw, which writes the hide register on the hardware.
 * Each PCRDeviceType names one register and one lock bit:
 *   DMI: GCS, PCR[DMI] + 274Ch, bit 0 BILD (BIOS Interface Lock-Down), passes when set;
 *        the DMI port is EFh on Sunrise Point, Kaby Point and Lewisburg and 88h from Cannon Point;
 *   RTC: RC, PCR[RTC] + 3400h, bit 31 BILD, passes when set;
 *   SPI: PCR[eSPI/SPI] + C004h, bit 0, software sequencing enable, passes when clear.
 * Reads go through DetectionEngine, so a simulation file answers them; the hide writes only
 * reach the hardware.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.PchPcrEntry;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Reads PCH private configuration registers through the P2SB sideband window
    /// </summary>
    public class PchPcrValidator
    {
        private const string THIS_MODULE = "PchPcrValidator";

        private const byte P2SB_DEVICE = 0x1F;
        private const byte P2SB_FUNCTION = 0x01;
        private const uint REGOFFSET_SBREG_BAR_LOW = 0x10;
        private const uint REGOFFSET_SBREG_BAR_HIGH = 0x14;
        private const uint SBREG_BAR_MASK = 0xFF000000;

        private const byte PID_DMI = 0xEF;
        private const byte PID_DMI_CANNON_POINT = 0x88;
        private const byte PID_RTC = 0xC3;
        private const byte PID_ESPISPI = 0x72;

        private const uint PCR_DMI_GCS = 0x274C;
        private const int PCR_DMI_GCS_BILD = 0;
        private const uint PCR_RTC_RC = 0x3400;
        private const int PCR_RTC_RC_BILD = 31;
        private const uint PCR_SPI_SSEQ = 0xC004;
        private const int PCR_SPI_SSEQ_ENABLE = 0;

        private readonly GenericPch _pch;
        private readonly BdfEx _p2sbBdf;

        public PchPcrValidator()
        {
            _pch = PchFactory.GetPch();
            _p2sbBdf = new BdfEx(_pch.Bdf.Segment, _pch.Bdf.Bus, P2SB_DEVICE, P2SB_FUNCTION);
        }

        /// <summary>
        /// The PCR address that the last GetPchPcrValue read
        /// </summary>
        public ulong P2SbRegAddress { get; private set; }

        /// <summary>
        /// The register offset within its port that the last GetPchPcrValue read
        /// </summary>
        public uint TargetRegister { get; private set; }

        /// <summary>
        /// True when the P2SB device's vendor ID reads 0xFFFF
        /// </summary>
        public bool isP2SBDeviceHidden()
        {
            ushort vendorId = DetectionEngine.PciExpressCfg.GetPciRegVal16(_p2sbBdf, 0x00);
            Logger.Write(string.Format("P2SB vendor ID = 0x{0:X}", vendorId), THIS_MODULE, (int)LogLevel.DBG);
            return vendorId == PciExDevice.INVALID_PCI_VENDOR_ID;
        }

        /// <summary>
        /// Writes the P2SB hide register through PchPcrHw; false when the write did not take
        /// effect or the hardware could not be reached.
        /// </summary>
        public bool SetP2SBDevicesHideBit(HideAction hideAction)
        {
            return new PchPcrHw(_pch.Bdf).SetP2SBDevicesHideBit(hideAction);
        }

        /// <summary>
        /// Reads the register of the given target and sets P2SbRegAddress and TargetRegister.
        /// </summary>
        /// <exception cref="DetectionException">the PCH has no PCR space, or P2SB stays hidden</exception>
        public uint GetPchPcrValue(PCRDeviceType deviceType)
        {
            return ReadPcr(GetTarget(deviceType));
        }

        /// <summary>
        /// True when the target's lock bit is in its secure state: BILD set for DMI and RTC,
        /// software sequencing enable clear for SPI.
        /// </summary>
        public bool CheckPchPrivateConfigRegisterBit(PCRDeviceType deviceType)
        {
            PcrTarget target = GetTarget(deviceType);
            bool isSet = ((ReadPcr(target) >> target.Bit) & 0x1) == 0x1;
            return isSet == target.PassWhenSet;
        }

        /// <summary>
        /// One PCR lock bit: where it is and which state passes
        /// </summary>
        private sealed class PcrTarget
        {
            public PCRDeviceType Type;
            public byte PortId;
            public uint Register;
            public int Bit;
            public bool PassWhenSet;
        }

        /// <summary>
        /// The target's register and lock bit on the current PCH
        /// </summary>
        private PcrTarget GetTarget(PCRDeviceType deviceType)
        {
            bool cannonOrLater = _pch.IsCannonPointPch || _pch.IsCometPointPch;
            if (!cannonOrLater && !_pch.IsSunrisePointPch && !_pch.IsKabyPointPch && !_pch.IsLewisburgPch)
            {
                throw new DetectionException(string.Format("PCH private configuration registers are not available on PCH 0x{0:X}.", _pch.DeviceID));
            }

            switch (deviceType)
            {
                case PCRDeviceType.DMI:
                    return new PcrTarget { Type = deviceType, PortId = cannonOrLater ? PID_DMI_CANNON_POINT : PID_DMI, Register = PCR_DMI_GCS, Bit = PCR_DMI_GCS_BILD, PassWhenSet = true };
                case PCRDeviceType.RTC:
                    return new PcrTarget { Type = deviceType, PortId = PID_RTC, Register = PCR_RTC_RC, Bit = PCR_RTC_RC_BILD, PassWhenSet = true };
                default:
                    return new PcrTarget { Type = deviceType, PortId = PID_ESPISPI, Register = PCR_SPI_SSEQ, Bit = PCR_SPI_SSEQ_ENABLE, PassWhenSet = false };
            }
        }

        /// <summary>
        /// Reads the target's register and records its address and offset.
        /// </summary>
        private uint ReadPcr(PcrTarget target)
        {
            using (new Tracer(THIS_MODULE))
            {
                TargetRegister = target.Register;
                P2SbRegAddress = GetSbregBar() | ((ulong)target.PortId << 16) | target.Register;
                uint value = DetectionEngine.Mmio.MMIoRead_32(P2SbRegAddress);
                Logger.Write(string.Format("PCR[{0}] + 0x{1:X} at 0x{2:X} = 0x{3:X}", target.Type, target.Register, P2SbRegAddress, value), THIS_MODULE, (int)LogLevel.DBG);
                return value;
            }
        }

        /// <summary>
        /// SBREG_BAR, unhiding P2SB for the read when it is hidden and hiding it again after.
        /// </summary>
        private ulong GetSbregBar()
        {
            bool unhidden = false;
            if (isP2SBDeviceHidden())
            {
                if (!SetP2SBDevicesHideBit(HideAction.UNHIDE_ALL))
                {
                    throw new DetectionException("The P2SB device is hidden and could not be unhidden.");
                }
                unhidden = true;
            }
            try
            {
                ulong low = DetectionEngine.PciExpressCfg.GetPciRegVal32(_p2sbBdf, REGOFFSET_SBREG_BAR_LOW) & SBREG_BAR_MASK;
                ulong high = DetectionEngine.PciExpressCfg.GetPciRegVal32(_p2sbBdf, REGOFFSET_SBREG_BAR_HIGH);
                return (high << 32) | low;
            }
            finally
            {
                if (unhidden)
                {
                    SetP2SBDevicesHideBit(HideAction.HIDE_BITS);
                }
            }
        }
    }
}
