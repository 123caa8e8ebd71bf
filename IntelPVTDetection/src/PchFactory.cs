/*
 * Maps the controller hub's device ID to a chipset model object, and for one model reads and
 * writes its flash-controller registers. PchFactory.GetPch asks Chipset.Instance for the current
 * hub and switches on its device ID. It builds the matching GenericPch subclass from that ID and
 * the hub's bus/device/function, then caches it in a static field for all later calls. Each model
 * class supplies fixed per-chipset values by overriding GenericPch properties. Lewisburg also
 * overrides register offsets and the methods that find the SPI base address through PCI config
 * space, then access registers at that base plus an offset. The Is…PCH helpers all use the cached
 * object, so whichever runs first performs the detection.
 */
using System;
using System.Linq.Expressions;
using System.ServiceProcess;
using Microsoft.Win32;


using System.Management;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Patsburg, Wellsburg, CougarPoint, PantherPoint, WildcatPoint, LynxPoint and IbexPeak all
    /// return the same set of values (0x3800, 0x16, 0x19, function 0, protection value 0x5, offset
    /// 0x14), so a change meant for one of them has to be made in each class separately.
    /// </summary>
    class Patsburg : GenericPch
    {
        /// <summary>
        /// Only forwards the device ID and hub location to GenericPch; every model constructor here
        /// does the same and keeps no state of its own.
        /// </summary>
        public Patsburg(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

    }

    /// <summary>
    /// Same values as Patsburg; it is a separate type so that PchFactory.IsWellsburgPCH can tell it
    /// apart by exact runtime type.
    /// </summary>
    class Wellsburg : GenericPch
    {
        public Wellsburg(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }
    }

    /// <summary>
    /// Unlike the other models here, this class replaces the register offsets and the way the SPI
    /// base is found. The base is read from a PCI config register of device 31, function 5 on the
    /// hub's bus, and registers are then accessed as memory at base plus offset.
    /// </summary>
    class Lewisburg : GenericPch
    {
        public Lewisburg(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        /// <summary>
        /// Still returns 0x3800 like the other models, although this class's own register methods
        /// locate registers through GetSpibarAddress instead of this offset.
        /// </summary>
        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        /// <summary>
        /// Register offsets relative to the SPI base address, overriding the GenericPch values for
        /// this model; each Get…Register method below adds one of them to the result of
        /// GetSpibarAddress.
        /// </summary>
        public override uint REGOFFSET_FDOC
        {
            get { return 0xB4; }
        }
        public override uint REGOFFSET_FDOD
        {
            get { return 0xB8; }
        }
        public override uint REGOFFSET_OPTYPE
        {
            get { return 0xA6; }
        }
        public override uint REGOFFSET_OPMENU
        {
            get { return 0xA8; }
        }
        public override uint REGOFFSET_SSFS
        {
            get { return 0xA0; }
        }
        public override uint REGOFFSET_SSFC_LOW
        {
            get { return 0xA1; }
        }
        public override uint REGOFFSET_SSFC_HIGH
        {
            get { return 0xA2; }
        }
        /// <summary>
        /// Declared without override, so inside Lewisburg the name REGOFFSET_HSFSTS_CTRL resolves
        /// to this property (0x04), which is what GetHsfstsCtrlRegister and WriteHsfstsCtrlRegister
        /// use.
        /// </summary>
        public uint REGOFFSET_HSFSTS_CTRL
        {
            get { return 0x04; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        /// <summary>
        /// MBARB register offset
        /// </summary>
        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

       /// <summary>
        /// This method gets the SPIBAR address.
        /// </summary>
        public override uint GetSpibarAddress()
        {
            try
            {
                // Reads the raw 32-bit SPIBAR0 value, then clears its Memsize, Prefetch, Type and
                // Memspace fields so that RegisterValue no longer carries them and can be added to
                // a register offset as a memory address.
                Spibar0MmioRegister spibar0MmioRegister = GetSpibar0MmioRegister();
                spibar0MmioRegister.Memsize = 0;
                spibar0MmioRegister.Prefetch = 0;
                spibar0MmioRegister.Type = 0;
                spibar0MmioRegister.Memspace = 0;
                return spibar0MmioRegister.RegisterValue;
            }
            catch (Exception)
            {
                // Every failure, driver errors included, becomes a DetectionException without the
                // original exception attached, so callers only see this fixed message.
                throw new DetectionException(@"GetSpibarSkylake, Error: couldn't get SPIBAR.");
            }
        }
        /// <summary>
        /// Uses the bus from this object's own Bdf with device 31, function 5, reads the 32-bit PCI
        /// config register at Spibar0MmioRegister.Offset and returns it with all fields intact;
        /// GetSpibarAddress is the caller that clears the fields.
        /// </summary>
        public Spibar0MmioRegister GetSpibar0MmioRegister()
        {
            //325382 sunrisepoint_pch_datasheet_vol1, 3.1.30, spi device & function 5.
            byte bus = Bdf.Bus;
            BdfEx spiBdf = new BdfEx(bus, 31, 5);
            return new Spibar0MmioRegister(
                DetectionEngine.PciExpressCfg.GetPciRegVal32(spiBdf,
                    (uint)Spibar0MmioRegister.Offset));
        }

        public override uint GetRcrb()
        {
            // Asking this model for the RCRB raises NotImplementedException rather than
            // DetectionException, so a handler that only catches DetectionException will not stop
            // it.
            throw new NotImplementedException("RCRB not supported for Lewisburg PCH");
        }

        /// <summary>
        /// Get the BIOS SPI Control Register.
        /// </summary>
        public override BiosControlRegister GetBiosSpiControlRegister()
        {
            try
            {
                // The bus comes from the factory's cached PCH rather than from this object's Bdf,
                // so this call starts detection if nothing is cached yet; when this object is the
                // cached instance both give the same bus.
                byte bus = PchFactory.GetPch().Bdf.Bus;
                BdfEx spibar =
                        new BdfEx((ushort)bus, BiosControlRegister.Device,
                            BiosControlRegister.SunrisePointFunction);

                // An 8-bit config read at BiosControlRegister.Offset of the device and function
                // that BiosControlRegister names.
                uint registerValue = DetectionEngine.PciExpressCfg.GetPciRegVal08(spibar, (uint)BiosControlRegister.Offset);
                return new BiosControlRegister(registerValue);
            }
            catch (DriverLibException ex)
            {
                // Only driver errors are wrapped; other exceptions, such as a DetectionException
                // from an unknown device ID in PchFactory.GetPch, pass through unchanged.
                throw new DetectionException("Lewisburg PCH: GetBiosSpiControlRegister error: " + ex.Message, ex);
            }
        }

        public override Register GetGeneralControlAndStatusRegister()
        {
            // This test is reported as unsupported through DetectionException with the shared
            // message, unlike GetRcrb, which uses NotImplementedException.
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        public override Register GetVscc0Register()
        {
            try
            {
                // A DetectionException from GetSpibarAddress is not caught here because only
                // DriverLibException is handled; the VSCC0, VSCC1, FREG4 and SRDL reads all follow
                // the same pattern of base plus offset, one 32-bit memory read and a typed
                // register wrapper.
                uint spibarAddress = GetSpibarAddress();
                // This sum is uint arithmetic, so in the default unchecked context a base near the
                // top of the 32-bit range wraps around instead of throwing.
                uint addr = spibarAddress + REGOFFSET_VSCC0; // memory mapped
                uint registerValue = Mmio.MMIoRead_32(addr);
                return new BiosSfdpnVSCCNRegister(registerValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetVscc0Register error: " + ex.Message, ex);
            }
        }

        public override Register GetVscc1Register()
        {
            try
            {
                uint spibarAddress = GetSpibarAddress();
                // Identical to GetVscc0Register except for the REGOFFSET_VSCC1 offset; both
                // results use the BiosSfdpnVSCCNRegister layout.
                uint addr = spibarAddress + REGOFFSET_VSCC1; // memory mapped
                uint registerValue = Mmio.MMIoRead_32(addr);
                return new BiosSfdpnVSCCNRegister(registerValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetVscc1Register error: " + ex.Message, ex);
            }
        }

        public override Register GetFreg4Register()
        {
            try
            {
                uint spibarAddress = GetSpibarAddress();
                uint addr = spibarAddress + REGOFFSET_FREG4; // memory mapped
                uint registerValue = Mmio.MMIoRead_32(addr);
                // The FREG4 value is wrapped in FregSunrisePointRegister, so this model shares
                // that register layout type.
                return new FregSunrisePointRegister(registerValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFreg4Register error: " + ex.Message, ex);
            }
        }

        public override Register GetFAddrRegister()
        {
            // GetSpibarAddress runs before the try block, so its DetectionException reaches the
            // caller directly and only the memory read is guarded; the address is computed as
            // ulong, so the sum of two 32-bit values cannot wrap.
            ulong spibarAddress = GetSpibarAddress();
            ulong addr = spibarAddress + REGOFFSET_FADDR; // memory mapped
            try
            {
                uint data = Mmio.MMIoRead_32(addr);
                return new FaddrSkylakeRegister(data);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFAddrRegister error: " + ex.Message, ex);
            }
        }

        public override HsfstsCtrlRegister GetHsfstsCtrlRegister()
        {
            ulong spibarAddress = GetSpibarAddress();
            // Uses this class's REGOFFSET_HSFSTS_CTRL of 0x04; as in GetFAddrRegister, the base
            // lookup sits outside the try.
            ulong addr = spibarAddress + REGOFFSET_HSFSTS_CTRL; // memory mapped
            try
            {
                uint data = Mmio.MMIoRead_32(addr);
                return new HsfstsCtrlRegister(data);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetHsfstsCtrlRegister error: " + ex.Message, ex);
            }
      }
        public override void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsctrlReg)
        {
            try
            {
                // Looks up the base again on every call and writes the full 32-bit value held by
                // the given object at base plus 0x04, so every field of the register receives
                // whatever that object contains, including fields the caller did not mean to
                // change.
                Mmio.MMIoWrite_32(GetSpibarAddress() + REGOFFSET_HSFSTS_CTRL, hsfstsctrlReg.RegisterValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteHsfstsCtrlRegister error: " + ex.Message, ex);
            }
        }

        public override SoftResetDataLockRegister GetSoftResetDataLockRegister()
        {
            try
            {
                // Same base-plus-offset read for the soft reset data lock register; here the base
                // lookup is inside the try, but only DriverLibException is wrapped.
                ulong spibarAddress = GetSpibarAddress();
                ulong addr = spibarAddress + REGOFFSET_SRDL; // memory mapped
                uint data = Mmio.MMIoRead_32(addr);
                return new SoftResetDataLockRegister(data);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetSoftResetDataLockRegister error: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Same fixed values as Patsburg; only the type differs, which IsCougarPointPCH relies on.
    /// </summary>
    class CougarPoint : GenericPch
    {
        public CougarPoint(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

    }

    /// <summary>
    /// Same fixed values as Patsburg; IsPantherPointPCH identifies it by exact type.
    /// </summary>
    class PantherPoint : GenericPch
    {
        public PantherPoint(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

    }

    /// <summary>
    /// Same fixed values as Patsburg; IsWildcatPointPCH identifies it by exact type.
    /// </summary>
    class WildcatPoint : GenericPch
    {
        public WildcatPoint(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

    }

    /// <summary>
    /// Same fixed values as Patsburg; IsLynxPointPCH identifies it by exact type.
    /// </summary>
    class LynxPoint : GenericPch
    {
        public LynxPoint(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }
    }

    /// <summary>
    /// Same fixed values as Patsburg; no Is… helper in PchFactory checks for this type.
    /// </summary>
    class IbexPeak : GenericPch
    {
        public IbexPeak(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x16; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0x5; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }
        
    }

    /// <summary>
    /// ICH10 and ICH9 keep the 0x3800 offset but return 0x3 for MEIDevice and 0xa for
    /// FlashProtectionValue instead of 0x16 and 0x5.
    /// </summary>
    class ICH10 : GenericPch
    {
        public ICH10(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x3; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0xa; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }
    }

    class ICH9 : GenericPch
    {
        public ICH9(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3800; }
        }

        public override uint MEIDevice
        {
            get { return 0x3; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0xa; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

    }
   
    /// <summary>
    /// ICH8 and ICH7 additionally use 0x3020 for SPIBAROffset; all other properties match ICH9.
    /// </summary>
    class ICH8 : GenericPch
    {
        public ICH8(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3020; }
        }

        public override uint MEIDevice
        {
            get { return 0x3; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }


        public override ushort FlashProtectionValue
        {
            get { return 0xa; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }
    }

    /// <summary>
    /// Identical values to ICH8; only the type differs.
    /// </summary>
    class ICH7 : GenericPch
    {
        public ICH7(ushort deviceId, BdfEx bdf)
           : base(deviceId, bdf)
        {
        }

        public override uint SPIBAROffset
        {
            get { return 0x3020; }
        }

        public override uint MEIDevice
        {
            get { return 0x3; }
        }

        public override uint GbEDevice
        {
            get { return 0x19; }
        }

        public override uint FunctionNumber
        {
            get { return 0x0; }
        }

        public override ushort FlashProtectionValue
        {
            get { return 0xa; }
        }

        public override uint MbarbRegisterOffset
        {
            get { return 0x14; }
        }

    }

    /// <summary>
    /// Chooses the model class from the hub's device ID and keeps one instance for the whole
    /// process; it holds no other state.
    /// </summary>
    public class PchFactory
    {
        private const uint REGOFFSET_PCIDID = 0x2;

        // cache the PCH object since it does not need to get updated
        // when the chipset changes.
        private static GenericPch _currentPch = null;

        /// <summary>
        /// Get the PCH object that matches the current chipset.
        /// </summary>
        /// <returns>PCH object</returns>
        public static GenericPch GetPch()
        {
            // Filled on the first successful detection and never cleared, so every later call
            // returns the same object; if detection throws, the field stays null and the next call
            // tries again.
            if (_currentPch == null)
            {
                _currentPch = GetPch(Chipset.Instance);
            }
            return _currentPch;
        }

        /// <summary>
        /// Get the PCH object that matches the chipset
        /// </summary>
        /// <param name="chipset">Chipset identifier </param>
        /// <returns>PCH object</returns>
        public static GenericPch GetPch(Chipset chipset)
        {
            // Retrieve PCH device ID
            ControllerHub ch = chipset.GetCurrentChipset();
            // Only the device ID chooses the class. This overload builds a new object on every
            // call and never touches the cache, so calling it does not change what GetPch()
            // returns.
            ushort lpcDevId = ch.DeviceID;
            Logger.Write(String.Format("GetPch: lpcDevId= 0x{0:X}", lpcDevId),
                         "SPI", (int)SeverityType.Debug);

            // Each case group returns a new object of one model class, e.g. 0x1C41 builds a
            // CougarPoint and 0x8D44 a Wellsburg. Neighbouring IDs can belong to different
            // classes: 0xA2C8 gives KabyPointPch while 0xA2C9 gives CannonPointPchH, so each ID
            // has to be listed explicitly.
            switch (lpcDevId)
            {
                case 0x1C41:
                case 0x1C42:
                case 0x1C43:
                case 0x1C44:
                case 0x1C46:
                case 0x1C4A:
                case 0x1C4C:
                case 0x1C4D:
                case 0x1C4E:
                case 0x1C4F:
                case 0x1C50:
                case 0x1C52:
                case 0x1C54:
                case 0x1C56:
                    return new CougarPoint(lpcDevId, ch.Bdf);

                case 0x1E41:
                case 0x1E42:
                case 0x1E43:
                case 0x1E44:
                case 0x1E46:
                case 0x1E47:
                case 0x1E48:
                case 0x1E49:
                case 0x1E4A:
                case 0x1E53:
                case 0x1E55:
                case 0x1E56:
                case 0x1E57:
                case 0x1E58:
                case 0x1E59:
                case 0x1E5D:
                    return new PantherPoint(lpcDevId, ch.Bdf);

                case 0x3B00:
                case 0x3B01:
                case 0x3B02:
                case 0x3B03:
                case 0x3B04:
                case 0x3B05:
                case 0x3B06:
                case 0x3B07:
                case 0x3B08:
                case 0x3B09:
                case 0x3B0A:
                case 0x3B0B:
                case 0x3B0D:
                case 0x3B0F:
                case 0x3B12:
                case 0x3B14:
                case 0x3B16:
                    return new IbexPeak(lpcDevId, ch.Bdf);

                case 0x2A1E:
                case 0x3A10:
                case 0x3A14:
                case 0x3A16:
                case 0x3A18:
                case 0x3A1A:
                    return new ICH10(lpcDevId, ch.Bdf);

                case 0x2910:
                case 0x2911:
                case 0x2912:
                case 0x2914:
                case 0x2916:
                case 0x2917:
                    return new ICH9(lpcDevId, ch.Bdf);
                case 0x2811:
                case 0x2812:
                case 0x2814:
                case 0x2815:
                    return new ICH8(lpcDevId, ch.Bdf);
                case 0x27B0:
                case 0x27B9:
                case 0x27BD:
                    return new ICH7(lpcDevId, ch.Bdf);
                // Both of these IDs build a Patsburg object.
                case 0x1D40:
                    return new Patsburg(lpcDevId, ch.Bdf);
                case 0x1D41:
                    return new Patsburg(lpcDevId,ch.Bdf);
				// This group also takes 0x8CC1–0x8CC6 and 0x9C41, 0x9C43 and 0x9C45, all handled
				// as LynxPoint.
				case 0x8C41:
                case 0x8C42:
                case 0x8C44:
                case 0x8C46:
                case 0x8C49:
                case 0x8C4A:
                case 0x8C4B:
                case 0x8C4C:
                case 0x8C4E:
                case 0x8C4F:
                case 0x8C50:
                case 0x8C52:
                case 0x8C54:
                case 0x8C56:
                case 0x8C5C:
                case 0x8CC1:
                case 0x8CC2:
                case 0x8CC3:
                case 0x8CC4:
                case 0x8CC5:
                case 0x8CC6:
                case 0x9C41:
                case 0x9C43:
                case 0x9C45:
                    return new LynxPoint(lpcDevId, ch.Bdf);

                case 0x8D40:
                case 0x8D44:
                case 0x8D47:
                    return new Wellsburg(lpcDevId, ch.Bdf);

                case 0x9CC1:
                case 0x9CC2:
                case 0x9CC3:
                case 0x9CC5:
                case 0x9CC6:
                case 0x9CC7:
                case 0x9CC9:
                case 0x9CCB:
                    return new WildcatPoint(lpcDevId, ch.Bdf);
                case 0x9D41:
                case 0x9D42:
                case 0x9D43:
                case 0x9D44:
                case 0x9D45:
                case 0x9D46:
                case 0x9D47:
                case 0x9D48:
                case 0x9D4B:
                case 0x9D4E:
                case 0x9D50:
                case 0x9D51:
                case 0x9D53:
                case 0x9D56:
                case 0x9D58:
                    // The Sunrise Point, Kaby Point, Cannon Point and Comet Point classes used
                    // from here on are built the same way, from the device ID and the hub's Bdf.
                    return new SunrisePointPchLp(lpcDevId, ch.Bdf);
                case 0xA141:
                case 0xA142:
                case 0xA143:
                case 0xA144:
                case 0xA145:
                case 0xA146:
                case 0xA147:
                case 0xA148:
                case 0xA149:
                case 0xA14A:
                case 0xA14B:
                case 0xA14C:
                case 0xA14D:
                case 0xA14E:
                case 0xA150:
                case 0xA152:
                case 0xA153:
                case 0xA154:
                    return new SunrisePointPchH(lpcDevId, ch.Bdf);
                case 0xA2C0:
                case 0xA2C1:
                case 0xA2C4:
                case 0xA2C5:
                case 0xA2C6:
                case 0xA2C7:
                case 0xA2C8:
                case 0xA2CE:
                case 0xA2D2:
                case 0xA2D3:
                    return new KabyPointPch(lpcDevId, ch.Bdf);
                // Lewisburg covers two separate ID series, 0xA1C1–0xA1C7 and 0xA241–0xA244.
                case 0xA1C1:
                case 0xA1C2:
                case 0xA1C3:
                case 0xA1C4:
                case 0xA1C5:
                case 0xA1C6:
                case 0xA1C7:
				case 0xA241:
				case 0xA242:
				case 0xA243:
				case 0xA244:
                    return new Lewisburg(lpcDevId, ch.Bdf);
                case 0x9D81:
                case 0x9D83:
                case 0x9D84:
                case 0x9D85:
                case 0x9D86:
                    return new CannonPointPchLp(lpcDevId, ch.Bdf);
                case 0xA2C9:
                case 0xA301:
                case 0xA303:
                case 0xA304:
                case 0xA305:
                case 0xA306:
                case 0xA307:
                case 0xA308:
                case 0xA309:
                case 0xA30A:
                case 0xA30C:
                case 0xA30D:
                case 0xA30E:
                case 0xA310:
                    return new CannonPointPchH(lpcDevId, ch.Bdf);
                case 0x0281:
                case 0x0284:
                case 0x0285:
                    return new CometPointPchLp(lpcDevId, ch.Bdf);
                case 0x0681:
                case 0x0684:
                case 0x0685:
                case 0x0687:
                case 0x0688:
                case 0x0689:
                case 0x068A:
                case 0x068C:
                case 0x068D:
                case 0x068E:
                case 0x0690:
                case 0x0695:
                case 0x0697:
                    return new CometPointPchH(lpcDevId, ch.Bdf);
                default:
                    // An unlisted ID is logged at critical severity and thrown. The X8 format pads
                    // to eight hex digits, so 0x1234 appears as 0x00001234. Nothing is cached, so
                    // GetPch() detects again on its next call.
                    string msg = string.Format("GetPch failure, unknown DeviceID = 0x{0:X8}",
                        lpcDevId);
                    Logger.Write(msg, "SPI", (int)SeverityType.Critical);
                    throw new DetectionException(msg);
            }
        }

        public static bool IsCougarPointPCH()
        {
            // Each check calls GetPch(), so it may start detection or throw DetectionException for
            // an unknown ID, and it compares exact runtime types: a subclass of CougarPoint would
            // not count.
            return (GetPch().GetType() == typeof(CougarPoint));
        }

        public static bool IsLynxPointPCH()
        {
            return (GetPch().GetType() == typeof(LynxPoint));
        }

        public static bool IsWildcatPointPCH()
        {
            return (GetPch().GetType() == typeof(WildcatPoint));
        }

        public static bool IsPatsburgPCH()
        {
            return (GetPch().GetType() == typeof(Patsburg));
        }

        public static bool IsPantherPointPCH()
        {
            return (GetPch().GetType() == typeof(PantherPoint));
        }

        public static bool IsWellsburgPCH()
        {
            return (GetPch().GetType() == typeof(Wellsburg));
        }

        public static bool IsLewisburgPCH()
        {
            return (GetPch().GetType() == typeof(Lewisburg));
        }

        public static bool IsSunrisePointPCH()
        {
            // Either Sunrise Point class counts; a KabyPointPch object gives false here whatever
            // its base class, because only exact types are compared.
            return (GetPch().GetType() == typeof(SunrisePointPchH)) ||
                (GetPch().GetType() == typeof(SunrisePointPchLp));
        }

        public static bool IsKabyPointPCH()
        {
            return (GetPch().GetType() == typeof(KabyPointPch));
        }

        public static bool IsCannonPointPch()
        {
            // True for either Cannon Point class; IsCannonPointHPch and IsCannonPointLpPch narrow
            // the check to one of them.
            return (GetPch().GetType() == typeof(CannonPointPchH))
                || (GetPch().GetType() == typeof(CannonPointPchLp));
        }

        public static bool IsCannonPointHPch()
        {
            return (GetPch().GetType() == typeof(CannonPointPchH));
        }

        public static bool IsCannonPointLpPch()
        {
            return (GetPch().GetType() == typeof(CannonPointPchLp));
        }

        public static bool IsCometPointPch()
        {
            // True for either Comet Point class; the two helpers below narrow the check to H or
            // LP.
            return (GetPch().GetType() == typeof(CometPointPchH))
                || (GetPch().GetType() == typeof(CometPointPchLp));
        }

        public static bool IsCometPointHPch()
        {
            return (GetPch().GetType() == typeof(CometPointPchH));
        }

        public static bool IsCometPointLpPch()
        {
            return (GetPch().GetType() == typeof(CometPointPchLp));
        }
    }
}
