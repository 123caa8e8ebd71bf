/*
 * Reads and writes SPI flash controller registers for four chipset families. Each class supplies
 * the register offsets and device numbers that GenericPch leaves to be overridden. Every register
 * access starts with GetSpibarAddress, which reads the 32-bit value at config offset 0x10 of
 * device 0x1F function 5 on the instance's bus, clears its flag fields and returns the base
 * address that remains. A register's address is that base plus a REGOFFSET_ value, read or written
 * as 32 bits through Mmio. The base is fetched again on every call rather than stored, and driver
 * failures surface as DetectionException.
 */
using System;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

namespace Intel.PVT.Detection
{
    #region PCH Sunrise Point

    /// <summary>
    ///   Implementation of Pch class for PCH named SunrisePoint
    /// </summary>
    public class SunrisePointPch : GenericPch
    {
        /// <summary>
        /// These properties fix the SPI register offsets for SunrisePointPch; each is a byte offset
        /// added to the address from GetSpibarAddress, so with a base of 0xFE010000 FDOC would be
        /// at 0xFE0100B4.
        /// </summary>
        public override uint REGOFFSET_FDOC
        {
            get { return 0x00b4; }
        }

        public override uint REGOFFSET_FDOD
        {
            get { return 0x00b8; }
        }

        public override uint REGOFFSET_OPTYPE
        {
            get { return 0x00a6; }
        }

        public override uint REGOFFSET_OPMENU
        {
            get { return 0x00a8; }
        }

        public override uint REGOFFSET_SSFS
        {
            get { return 0x00a0; }
        }

        /// <summary>
        /// SSFC_LOW and SSFC_HIGH sit one byte apart at 0xa1 and 0xa2, right after SSFS at 0xa0, so
        /// all three lie in the same 32-bit word at SPIBAR + 0xa0; none of the 32-bit reads in this
        /// class uses them.
        /// </summary>
        public override uint REGOFFSET_SSFC_LOW
        {
            get { return 0x00a1; }
        }
        
        public override uint REGOFFSET_SSFC_HIGH
        {
            get { return 0x00a2; }
        }

        /// <summary>
        /// Declared without override, so it belongs to this class alone. Only code referring to
        /// SunrisePointPch or its subclasses sees 0x4, and the methods below reach it through this.
        /// </summary>
        public uint REGOFFSET_HSFSTS_CTRL
        {
            get
            {
                return 0x4;
            }
        }

        /// <summary>
        /// Passes the device id and bdf unchanged to GenericPch and adds no state of its own.
        /// </summary>
        public SunrisePointPch(ushort deviceId, BdfEx bdf) 
            : base(deviceId, bdf)
        {
        }

        /// <summary>
        /// SPIBAROffset and MbarbRegisterOffset are 0 here, and GetSpibarAddress reads neither; the
        /// base comes straight from config offset 0x10 instead.
        /// </summary>
        public override uint SPIBAROffset { get { return 0; } }

        public override uint MEIDevice { get { return 22; } } // 0x16

        /// <summary>
        /// GbEDevice, FunctionNumber and FlashProtectionValue are fixed constants returned as they
        /// are; nothing in this class reads them.
        /// </summary>
        public override uint GbEDevice { get { return 0x1F; } }

        public override uint FunctionNumber { get { return 0x06; } }

        public override ushort FlashProtectionValue { get { return 0x005; } }

        /// <summary>
        /// MBARB Register Offset is 0 for Skylake Processor
        /// </summary>
        public override uint MbarbRegisterOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// Read BDF: 0/31/5 offset  0x10. 
        ///   see specs: [BWG2Rel0.8NDA_SKL-UDekstop-PCH-LP_48_4.pdf] BWG2Rel0.8NDA_SKL-UDekstop‐PCH‐LP_48_4, page 1492
        /// </summary>
        /// <returns>The 32bit UInt of SPIBAR address</returns>
        public override uint GetSpibarAddress()
        {
            try
            {
                // GetSpibar0MmioRegister does the PCI config read; anything it throws is caught
                // below.
                var reg = GetSpibar0MmioRegister();
                // Zeroing Memsize, Prefetch, Type and Memspace removes the flag fields from the
                // raw config value, so RegisterValue afterwards holds only address bits. The
                // changes stay in reg, and no write to config space follows.
                reg.Memsize = 0x000;
                reg.Prefetch = 0x0;
                reg.Type = 0x0;
                reg.Memspace = 0x000;
                // This masked value is the base that every Get*Register method and
                // WriteHsfstsCtrlRegister adds its offset to.
                return reg.RegisterValue;
            }
            catch (Exception)
            {
                // catch (Exception) turns any failure, including a DriverLibException from the
                // config read, into a DetectionException with a fixed message and no inner
                // exception, so the original cause is not passed on.
                throw new DetectionException("GetSpibarSkylake, Error: couldn't get SPIBAR.");
            }
        }

        /// <summary>
        /// Gets Spibar0 MMIO Register value
        /// </summary>
        /// <returns>Spibar0 MMIO Register</returns>
        public Spibar0MmioRegister GetSpibar0MmioRegister()
        {
            // Only the bus number comes from Bdf; the device and function are fixed at 0x1F and
            // 0x05 whatever Bdf holds.
            var bus = Bdf.Bus;
            var bdf = new BdfEx(bus,
                (byte)0x1F,
                (byte)0x05);
            // The 32-bit config read at offset 0x10 has no try around it, so a direct caller of
            // this public method receives driver exceptions unwrapped.
            var fPdfMmioRegister = DetectionEngine.PciExpressCfg.GetPciRegVal32(bdf, 0x10);
            return new Spibar0MmioRegister(fPdfMmioRegister);
        }
        
        public override uint GetRcrb()
        { 
            // Throws NotImplementedException rather than DetectionException, so a caller that
            // catches only DetectionException will not stop it.
            throw new System.NotImplementedException("RCRB not supported for Skylake PCH");
        }

        public override Register GetVscc0Register()
        {
            try
            {
                // The base is read from config space again on each call. Only DriverLibException
                // is caught, so a DetectionException from GetSpibarAddress passes through
                // unchanged.
                uint vscc0RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC0;
                // The sum is widened to ulong for the 32-bit MMIO read, and the value is wrapped
                // as a BiosSfdpnVSCCNRegister, the same type GetVscc1Register uses.
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc0RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                // Driver failures are rethrown as DetectionException with the driver exception
                // kept as inner, unlike the SPIBAR lookup.
                throw new DetectionException("GetVscc0Register error: " + exception.Message, exception);
            }
        }

        public override Register GetVscc1Register()
        {
            try
            {
                // Differs from GetVscc0Register only in the offset, REGOFFSET_VSCC1.
                uint vscc1RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC1;
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc1RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc1Register error: " + exception.Message, exception);
            }
        }
        public override Register GetFreg4Register()
        {
            try
            {
                uint fReg4RegisterAddress = GetSpibarAddress() + this.REGOFFSET_FREG4;
                // The FREG4 value is decoded as FregSunrisePointRegister, and every class in this
                // document does the same.
                return new FregSunrisePointRegister(Mmio.MMIoRead_32((ulong)fReg4RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFreg4Register error: " + exception.Message, exception);
            }
        }

        public override Register GetFAddrRegister()
        {
            // Here the address is computed before the try. GetSpibarAddress throws only
            // DetectionException, which the catch would not take anyway, so the result is the same
            // as in the getters above.
            var fAddrRegisterAddress = GetSpibarAddress() + this.REGOFFSET_FADDR;
            try
            {
                return new FaddrSkylakeRegister(Mmio.MMIoRead_32(fAddrRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFAddrRegister error: " + exception.Message, exception);
            }
        }

        public override HsfstsCtrlRegister GetHsfstsCtrlRegister()
        {
            // Uses this class's REGOFFSET_HSFSTS_CTRL of 0x4, so with a base of 0xFE010000 the
            // register is read at 0xFE010004.
            var hsfstsCtrlRegisterAddress = GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL;
            try
            {
                return new HsfstsCtrlRegister(Mmio.MMIoRead_32(hsfstsCtrlRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsctrlReg)
        {
            try
            {
                // All 32 bits of hsfstsctrlReg.RegisterValue are written in one call. Bits the
                // caller means to keep must therefore already be in the value, for example from a
                // prior GetHsfstsCtrlRegister read. The base is looked up again for the write.
                Mmio.MMIoWrite_32(GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL, hsfstsctrlReg.RegisterValue);
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("WriteHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override Register GetGeneralControlAndStatusRegister()
        {
            // Always throws a DetectionException carrying UNSUPPORTED_TEST_MESSAGE, so callers can
            // handle it as a regular detection failure, unlike GetRcrb.
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        public override SoftResetDataLockRegister GetSoftResetDataLockRegister()
        {
            try
            {
                // Same pattern as the other getters: fresh SPIBAR plus REGOFFSET_SRDL, read as 32
                // bits.
                var softwareResetDataLockRegisterAdress = GetSpibarAddress() + this.REGOFFSET_SRDL;
                return new SoftResetDataLockRegister(Mmio.MMIoRead_32(softwareResetDataLockRegisterAdress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetSoftResetDataLockRegister error: " + exception.Message, exception);
            }
        }

        public override BiosControlRegister GetBiosSpiControlRegister()
        {
            try
            {
                // The bus comes from PchFactory.GetPch() and not from this instance's Bdf, so the
                // result follows whichever PCH the factory returns.
                var bus = PchFactory.GetPch().Bdf.Bus;
                // Device and function are the BiosControlRegister constants; SunrisePointFunction
                // is used by all four classes in this document.
                var bdf = new BdfEx((ushort)bus,
                                    BiosControlRegister.Device, 
                                    BiosControlRegister.SunrisePointFunction);
                // Reads a single byte from PCI config space at BiosControlRegister.Offset, not
                // through SPIBAR MMIO like the other getters.
                return new BiosControlRegister(DetectionEngine.PciExpressCfg.GetPciRegVal08(bdf,
                                    (uint)BiosControlRegister.Offset));
            }
            catch (DriverLibException exc)
            {
                // Only DriverLibException is wrapped, so any other exception from
                // PchFactory.GetPch or the config read passes through unchanged.
                throw new DetectionException("Sunrise PCH: GetBiosSpiControlRegister error: " + exc.Message, exc);
            }
        }
    }

    /// <summary>
    /// Adds no members and behaves exactly like SunrisePointPch.
    /// </summary>
    internal class SunrisePointPchLp : SunrisePointPch
    {
        public SunrisePointPchLp(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        {
        }
    }

    /// <summary>
    /// Adds no members and behaves exactly like SunrisePointPch.
    /// </summary>
    internal class SunrisePointPchH : SunrisePointPch
    {
        public SunrisePointPchH(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        {
        }
    }

    #endregion

    #region PCH Kaby Point

    /// <summary>
    ///   Implementation of Pch class for PCH named KabyPoint
    /// </summary>
    public class KabyPointPch : GenericPch
    {
        /// <summary>
        /// KabyPointPch returns the same offset values as SunrisePointPch, so each register sits at
        /// the same place relative to SPIBAR on both.
        /// </summary>
        public override uint REGOFFSET_FDOC
        {
            get { return 0x00b4; }
        }

        public override uint REGOFFSET_FDOD
        {
            get { return 0x00b8; }
        }

        public override uint REGOFFSET_OPTYPE
        {
            get { return 0x00a6; }
        }

        public override uint REGOFFSET_OPMENU
        {
            get { return 0x00a8; }
        }

        public override uint REGOFFSET_SSFS
        {
            get { return 0x00a0; }
        }

        public override uint REGOFFSET_SSFC_LOW
        {
            get { return 0x00a1; }
        }

        public override uint REGOFFSET_SSFC_HIGH
        {
            get { return 0x00a2; }
        }

        /// <summary>
        /// Not an override, so it is only seen through KabyPointPch or code inside it, where it
        /// gives 0x4.
        /// </summary>
        public uint REGOFFSET_HSFSTS_CTRL
        {
            get
            {
                return 0x4;
            }
        }

        public KabyPointPch(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        {
        }

        /// <summary>
        /// SPIBAROffset and MbarbRegisterOffset stay 0 and are not used to find the base in this
        /// class.
        /// </summary>
        public override uint SPIBAROffset { get { return 0; } }

        public override uint MEIDevice { get { return 22; } } // 0x16

        public override uint GbEDevice { get { return 0x1F; } }

        public override uint FunctionNumber { get { return 0x06; } }

        public override ushort FlashProtectionValue { get { return 0x005; } }

        /// <summary>
        /// MBARB Register Offset is 0 for Kaby Point Processor
        /// </summary>
        public override uint MbarbRegisterOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// Read BDF: 0/31/5 offset  0x10. 
        ///   see specs: [BWG2Rel0.8NDA_SKL-UDekstop-PCH-LP_48_4.pdf] BWG2Rel0.8NDA_SKL-UDekstop‐PCH‐LP_48_4, page 1492
        /// </summary>
        /// <returns>The 32bit UInt of SPIBAR address</returns>
        public override uint GetSpibarAddress()
        {
            try
            {
                // Gets the raw config value at 0x10 of device 0x1F function 5 on this instance's
                // bus.
                var reg = GetSpibar0MmioRegister();
                // The four flag fields are cleared in the local object only, leaving the address
                // bits as the MMIO base.
                reg.Memsize = 0x000;
                reg.Prefetch = 0x0;
                reg.Type = 0x0;
                reg.Memspace = 0x000;
                return reg.RegisterValue;
            }
            catch (Exception)
            {
                // Any failure at all, driver or otherwise, ends up as this fixed-message
                // DetectionException with the cause dropped.
                throw new DetectionException("GetSpibarAddress KabyPoint, Error: couldn't get SPIBAR.");
            }
        }

        /// <summary>
        /// Gets Spibar0 MMIO Register value
        /// </summary>
        /// <returns>Spibar0 MMIO Register</returns>
        public Spibar0MmioRegister GetSpibar0MmioRegister()
        {
            // Only the bus comes from Bdf; the device 0x1F and function 0x05 are hard-wired.
            var bus = Bdf.Bus;
            var bdf = new BdfEx(bus,
                (byte)0x1F,
                (byte)0x05);
            // The raw read has no try, so driver exceptions reach direct callers unwrapped.
            var fPdfMmioRegister = DetectionEngine.PciExpressCfg.GetPciRegVal32(bdf, 0x10);
            return new Spibar0MmioRegister(fPdfMmioRegister);
        }

        public override uint GetRcrb()
        { 
            // Throws NotImplementedException, which a catch for DetectionException will not
            // handle.
            throw new System.NotImplementedException("RCRB not supported for Kaby Lake PCH");
        }

        public override Register GetVscc0Register()
        {
            try
            {
                // Recomputes SPIBAR for this single read; the DetectionException from that lookup
                // is not caught here.
                uint vscc0RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC0;
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc0RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc0Register error: " + exception.Message, exception);
            }
        }

        public override Register GetVscc1Register()
        {
            try
            {
                uint vscc1RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC1;
                // Uses the same BiosSfdpnVSCCNRegister wrapper as VSCC0, differing only in
                // REGOFFSET_VSCC1.
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc1RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc1Register error: " + exception.Message, exception);
            }
        }
        public override Register GetFreg4Register()
        {
            try
            {
                uint fReg4RegisterAddress = GetSpibarAddress() + this.REGOFFSET_FREG4;
                // FREG4 is decoded with FregSunrisePointRegister here as well.
                return new FregSunrisePointRegister(Mmio.MMIoRead_32((ulong)fReg4RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFreg4Register error: " + exception.Message, exception);
            }
        }

        public override Register GetFAddrRegister()
        {
            // Address computed outside the try; a SPIBAR failure still reaches the caller as
            // DetectionException.
            var fAddrRegisterAddress = GetSpibarAddress() + this.REGOFFSET_FADDR;
            try
            {
                return new FaddrSkylakeRegister(Mmio.MMIoRead_32(fAddrRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFAddrRegister error: " + exception.Message, exception);
            }
        }

        public override HsfstsCtrlRegister GetHsfstsCtrlRegister()
        {
            // Base plus 0x4 from this class's REGOFFSET_HSFSTS_CTRL.
            var hsfstsCtrlRegisterAddress = GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL;
            try
            {
                return new HsfstsCtrlRegister(Mmio.MMIoRead_32(hsfstsCtrlRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsctrlReg)
        {
            try
            {
                // Writes the full 32-bit value at base plus 0x4, so unchanged bits must already be
                // in hsfstsctrlReg.
                Mmio.MMIoWrite_32(GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL, hsfstsctrlReg.RegisterValue);
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("WriteHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override Register GetGeneralControlAndStatusRegister()
        {
            // Reported as unsupported through DetectionException rather than
            // NotImplementedException.
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        public override SoftResetDataLockRegister GetSoftResetDataLockRegister()
        {
            try
            {
                var softwareResetDataLockRegisterAdress = GetSpibarAddress() + this.REGOFFSET_SRDL;
                return new SoftResetDataLockRegister(Mmio.MMIoRead_32(softwareResetDataLockRegisterAdress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetSoftResetDataLockRegister error: " + exception.Message, exception);
            }
        }

        public override BiosControlRegister GetBiosSpiControlRegister()
        {
            try
            {
                // The bus is taken from the PCH returned by PchFactory.GetPch(), not from this
                // instance.
                var bus = PchFactory.GetPch().Bdf.Bus;
                var bdf = new BdfEx((ushort)bus, BiosControlRegister.Device, BiosControlRegister.SunrisePointFunction);
                return new BiosControlRegister(DetectionEngine.PciExpressCfg.GetPciRegVal08(bdf,
                    (uint)BiosControlRegister.Offset));
            }
            catch (DriverLibException exc)
            {
                // Only driver errors are wrapped with the Kaby Point prefix; others pass through
                // unchanged.
                throw new DetectionException("Kaby Point PCH: GetBiosSpiControlRegister error: " + exc.Message, exc);
            }
        }
    }

    #endregion

    #region Cannon Point

    /// <summary>
    ///   Implementation of PCH class for PCH named CannonPoint
    /// </summary>
    public class CannonPointPch : GenericPch
    {
        /// <summary>
        /// CannonPointPch uses the same offset values as the other classes here; each is added to
        /// the masked base from GetSpibarAddress.
        /// </summary>
        public override uint REGOFFSET_FDOC
        {
            get { return 0x00b4; }
        }

        public override uint REGOFFSET_FDOD
        {
            get { return 0x00b8; }
        }

        public override uint REGOFFSET_OPTYPE
        {
            get { return 0x00a6; }
        }

        public override uint REGOFFSET_OPMENU
        {
            get { return 0x00a8; }
        }

        public override uint REGOFFSET_SSFS
        {
            get { return 0x00a0; }
        }

        public override uint REGOFFSET_SSFC_LOW
        {
            get { return 0x00a1; }
        }

        public override uint REGOFFSET_SSFC_HIGH
        {
            get { return 0x00a2; }
        }

        /// <summary>
        /// Non-virtual 0x4 offset, visible only through CannonPointPch and its subclasses.
        /// </summary>
        public uint REGOFFSET_HSFSTS_CTRL
        {
            get
            {
                return 0x4;
            }
        }

        public CannonPointPch(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        {
        }

        /// <summary>
        /// Zero offsets kept for the GenericPch contract; the base lookup below does not read them.
        /// </summary>
        public override uint SPIBAROffset { get { return 0; } }

        public override uint MEIDevice { get { return 22; } } // 0x16

        public override uint GbEDevice { get { return 0x1F; } }

        public override uint FunctionNumber { get { return 0x06; } }

        public override ushort FlashProtectionValue { get { return 0x005; } }

        /// <summary>
        /// MBARB Register Offset is 0 for Cannon Point Processor
        /// </summary>
        public override uint MbarbRegisterOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// Read BDF: 0/31/5 offset  0x10. 
        ///   see specs: [BWG2Rel0.8NDA_SKL-UDekstop-PCH-LP_48_4.pdf] BWG2Rel0.8NDA_SKL-UDekstop‐PCH‐LP_48_4, page 1492
        /// </summary>
        /// <returns>The 32bit UInt of SPIBAR address</returns>
        public override uint GetSpibarAddress()
        {
            try
            {
                // Fetches the raw config dword from 0/31/5 offset 0x10 on this instance's bus.
                var reg = GetSpibar0MmioRegister();
                // Clearing the four flag fields leaves only the address part in RegisterValue;
                // nothing is written back.
                reg.Memsize = 0x000;
                reg.Prefetch = 0x0;
                reg.Type = 0x0;
                reg.Memspace = 0x000;
                return reg.RegisterValue;
            }
            catch (Exception)
            {
                // Every exception becomes this fixed-message DetectionException, without an inner
                // exception.
                throw new DetectionException("GetSpibar Cannon Point, Error: couldn't get SPIBAR.");
            }
        }

        /// <summary>
        /// Gets Spibar0 MMIO Register value
        /// </summary>
        /// <returns>Spibar0 MMIO Register</returns>
        public Spibar0MmioRegister GetSpibar0MmioRegister()
        {
            // Only the bus comes from Bdf; device and function are fixed here.
            var bus = Bdf.Bus;
            var bdf = new BdfEx(bus,
                (byte)0x1F,
                (byte)0x05);
            var fPdfMmioRegister = DetectionEngine.PciExpressCfg.GetPciRegVal32(bdf, 0x10);
            return new Spibar0MmioRegister(fPdfMmioRegister);
        }

        public override uint GetRcrb()
        { 
            // Throws NotImplementedException, not a DetectionException.
            throw new System.NotImplementedException("RCRB not suppported for Cannon Point PCH");
        }

        public override Register GetVscc0Register()
        {
            try
            {
                // SPIBAR is read from config space again for this access, and only driver errors
                // are wrapped.
                uint vscc0RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC0;
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc0RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc0Register error: " + exception.Message, exception);
            }
        }

        public override Register GetVscc1Register()
        {
            try
            {
                uint vscc1RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC1;
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc1RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc1Register error: " + exception.Message, exception);
            }
        }
        public override Register GetFreg4Register()
        {
            try
            {
                uint fReg4RegisterAddress = GetSpibarAddress() + this.REGOFFSET_FREG4;
                // Decoded with FregSunrisePointRegister, as in the other classes.
                return new FregSunrisePointRegister(Mmio.MMIoRead_32((ulong)fReg4RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFreg4Register error: " + exception.Message, exception);
            }
        }

        public override Register GetFAddrRegister()
        {
            // Address computed before the try; the catch only takes driver errors from the MMIO
            // read.
            var fAddrRegisterAddress = GetSpibarAddress() + this.REGOFFSET_FADDR;
            try
            {
                return new FaddrSkylakeRegister(Mmio.MMIoRead_32(fAddrRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFAddrRegister error: " + exception.Message, exception);
            }
        }

        public override HsfstsCtrlRegister GetHsfstsCtrlRegister()
        {
            // Reads at base plus 0x4.
            var hsfstsCtrlRegisterAddress = GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL;
            try
            {
                return new HsfstsCtrlRegister(Mmio.MMIoRead_32(hsfstsCtrlRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsCtrlReg)
        {
            try
            {
                // Overwrites all 32 bits at base plus 0x4 with hsfstsCtrlReg.RegisterValue.
                Mmio.MMIoWrite_32(GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL, hsfstsCtrlReg.RegisterValue);
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("WriteHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override Register GetGeneralControlAndStatusRegister()
        {
            // Always reports the test as unsupported through DetectionException.
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        public override SoftResetDataLockRegister GetSoftResetDataLockRegister()
        {
            try
            {
                var softwareResetDataLockRegisterAdress = GetSpibarAddress() + this.REGOFFSET_SRDL;
                return new SoftResetDataLockRegister(Mmio.MMIoRead_32(softwareResetDataLockRegisterAdress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetSoftResetDataLockRegister error: " + exception.Message, exception);
            }
        }

        public override BiosControlRegister GetBiosSpiControlRegister()
        {
            try
            {
                // Uses the bus of the PCH from PchFactory.GetPch(), with the BiosControlRegister
                // device and SunrisePointFunction, and reads one byte.
                var bus = PchFactory.GetPch().Bdf.Bus;
                var bdf = new BdfEx((ushort)bus, BiosControlRegister.Device, BiosControlRegister.SunrisePointFunction);
                return new BiosControlRegister(DetectionEngine.PciExpressCfg.GetPciRegVal08(bdf,
                    (uint)BiosControlRegister.Offset));
            }
            catch (DriverLibException exc)
            {
                // Driver errors get the Cannon Point prefix; other exceptions pass through.
                throw new DetectionException("Cannon Point PCH: GetBiosSpiControlRegister error: " + exc.Message, exc);
            }
        }
    }

    /// <summary>
    /// PCH H level default ph implementation used for Cannon Point.
    /// </summary>
    internal class CannonPointPchH : CannonPointPch
    {
        /// <summary>
        /// Adds nothing; it behaves as CannonPointPch.
        /// </summary>
        public CannonPointPchH(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        { }
    }

    /// <summary>
    /// PCH LP level default PCH implementation used for Cannon Point.
    /// </summary>
    internal class CannonPointPchLp : CannonPointPch
    {
        /// <summary>
        /// Adds nothing; it behaves as CannonPointPch.
        /// </summary>
        public CannonPointPchLp(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        { }
    }

    #endregion

    #region Comet Point

    /// <summary>
    ///   Implementation of PCH class for PCH named CometPoint
    /// </summary>
    public class CometPointPch : GenericPch
    {
        /// <summary>
        /// CometPointPch uses the same offsets as the other classes, added to the masked base.
        /// </summary>
        public override uint REGOFFSET_FDOC
        {
            get { return 0x00b4; }
        }

        public override uint REGOFFSET_FDOD
        {
            get { return 0x00b8; }
        }

        public override uint REGOFFSET_OPTYPE
        {
            get { return 0x00a6; }
        }

        public override uint REGOFFSET_OPMENU
        {
            get { return 0x00a8; }
        }

        public override uint REGOFFSET_SSFS
        {
            get { return 0x00a0; }
        }

        public override uint REGOFFSET_SSFC_LOW
        {
            get { return 0x00a1; }
        }

        public override uint REGOFFSET_SSFC_HIGH
        {
            get { return 0x00a2; }
        }

        /// <summary>
        /// Non-virtual 0x4 offset used by the HSFSTS_CTRL read and write below.
        /// </summary>
        public uint REGOFFSET_HSFSTS_CTRL
        {
            get
            {
                return 0x4;
            }
        }

        public CometPointPch(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        {
        }

        /// <summary>
        /// Zero offsets; the base comes from config offset 0x10 instead.
        /// </summary>
        public override uint SPIBAROffset { get { return 0; } }

        public override uint MEIDevice { get { return 22; } } // 0x16

        public override uint GbEDevice { get { return 0x1F; } }

        public override uint FunctionNumber { get { return 0x06; } }

        public override ushort FlashProtectionValue { get { return 0x005; } }

        /// <summary>
        /// MBARB Register Offset is 0 for Comet Point Processor
        /// </summary>
        public override uint MbarbRegisterOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// Read BDF: 0/31/5 offset  0x10. 
        ///   see specs: [BWG2Rel0.8NDA_SKL-UDekstop-PCH-LP_48_4.pdf] BWG2Rel0.8NDA_SKL-UDekstop‐PCH‐LP_48_4, page 1492
        /// </summary>
        /// <returns>The 32bit UInt of SPIBAR address</returns>
        public override uint GetSpibarAddress()
        {
            try
            {
                // Raw config dword from device 0x1F function 5 on this instance's bus.
                var reg = GetSpibar0MmioRegister();
                // Clears the flag fields in the local object so RegisterValue is the MMIO base.
                reg.Memsize = 0x000;
                reg.Prefetch = 0x0;
                reg.Type = 0x0;
                reg.Memspace = 0x000;
                return reg.RegisterValue;
            }
            catch (Exception)
            {
                // Any exception is replaced by this fixed-message DetectionException, and the
                // cause is dropped.
                throw new DetectionException("GetSpibar Comet Point, Error: couldn't get SPIBAR.");
            }
        }

        /// <summary>
        /// Gets Spibar0 MMIO Register value
        /// </summary>
        /// <returns>Spibar0 MMIO Register</returns>
        public Spibar0MmioRegister GetSpibar0MmioRegister()
        {
            // The bus comes from Bdf, while the device and function are hard-wired.
            var bus = Bdf.Bus;
            var bdf = new BdfEx(bus,
                (byte)0x1F,
                (byte)0x05);
            var fPdfMmioRegister = DetectionEngine.PciExpressCfg.GetPciRegVal32(bdf, 0x10);
            return new Spibar0MmioRegister(fPdfMmioRegister);
        }

        public override uint GetRcrb()
        { 
            // Throws NotImplementedException, which DetectionException handlers do not catch.
            throw new System.NotImplementedException("RCRB not suppported for Comet Point PCH");
        }

        public override Register GetVscc0Register()
        {
            try
            {
                // Fresh SPIBAR lookup per read; only driver errors from the read are wrapped.
                uint vscc0RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC0;
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc0RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc0Register error: " + exception.Message, exception);
            }
        }

        public override Register GetVscc1Register()
        {
            try
            {
                uint vscc1RegisterAddress = GetSpibarAddress() + this.REGOFFSET_VSCC1;
                return new BiosSfdpnVSCCNRegister(Mmio.MMIoRead_32((ulong)vscc1RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetVscc1Register error: " + exception.Message, exception);
            }
        }
        public override Register GetFreg4Register()
        {
            try
            {
                uint fReg4RegisterAddress = GetSpibarAddress() + this.REGOFFSET_FREG4;
                // FREG4 is decoded with FregSunrisePointRegister.
                return new FregSunrisePointRegister(Mmio.MMIoRead_32((ulong)fReg4RegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFreg4Register error: " + exception.Message, exception);
            }
        }

        public override Register GetFAddrRegister()
        {
            // Address computed outside the try; SPIBAR failures arrive as DetectionException
            // either way.
            var fAddrRegisterAddress = GetSpibarAddress() + this.REGOFFSET_FADDR;
            try
            {
                return new FaddrSkylakeRegister(Mmio.MMIoRead_32(fAddrRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetFAddrRegister error: " + exception.Message, exception);
            }
        }

        public override HsfstsCtrlRegister GetHsfstsCtrlRegister()
        {
            // Reads at base plus 0x4.
            var hsfstsCtrlRegisterAddress = GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL;
            try
            {
                return new HsfstsCtrlRegister(Mmio.MMIoRead_32(hsfstsCtrlRegisterAddress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsCtrlReg)
        {
            try
            {
                // Writes every bit of hsfstsCtrlReg.RegisterValue at base plus 0x4.
                Mmio.MMIoWrite_32(GetSpibarAddress() + this.REGOFFSET_HSFSTS_CTRL, hsfstsCtrlReg.RegisterValue);
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("WriteHsfstsCtrlRegister error: " + exception.Message, exception);
            }
        }

        public override Register GetGeneralControlAndStatusRegister()
        {
            // Unsupported here, reported through DetectionException.
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        public override SoftResetDataLockRegister GetSoftResetDataLockRegister()
        {
            try
            {
                var softwareResetDataLockRegisterAdress = GetSpibarAddress() + this.REGOFFSET_SRDL;
                return new SoftResetDataLockRegister(Mmio.MMIoRead_32(softwareResetDataLockRegisterAdress));
            }
            catch (DriverLibException exception)
            {
                throw new DetectionException("GetSoftResetDataLockRegister error: " + exception.Message, exception);
            }
        }

        public override BiosControlRegister GetBiosSpiControlRegister()
        {
            try
            {
                // The bus is taken from PchFactory.GetPch(); a single config byte at
                // BiosControlRegister.Offset is returned.
                var bus = PchFactory.GetPch().Bdf.Bus;
                var bdf = new BdfEx((ushort)bus, BiosControlRegister.Device, BiosControlRegister.SunrisePointFunction);
                return new BiosControlRegister(DetectionEngine.PciExpressCfg.GetPciRegVal08(bdf,
                    (uint)BiosControlRegister.Offset));
            }
            catch (DriverLibException exc)
            {
                // Wraps driver errors only, with the Comet Point prefix.
                throw new DetectionException("Comet Point PCH: GetBiosSpiControlRegister error: " + exc.Message, exc);
            }
        }
    }

    /// <summary>
    /// PCH H level default ph implementation used for Comet Point.
    /// </summary>
    internal class CometPointPchH : CometPointPch
    {
        /// <summary>
        /// Adds nothing beyond CometPointPch.
        /// </summary>
        public CometPointPchH(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        { }
    }

    /// <summary>
    /// PCH LP level default PCH implementation used for Comet Point.
    /// </summary>
    internal class CometPointPchLp : CometPointPch
    {
        /// <summary>
        /// Adds nothing beyond CometPointPch.
        /// </summary>
        public CometPointPchLp(ushort deviceId, BdfEx bdf)
            : base(deviceId, bdf)
        { }
    }

    #endregion
}
