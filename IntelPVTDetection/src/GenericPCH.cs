/*
 * Finds the flash controller's register block and reads and writes its registers through
 * memory-mapped I/O. It reads a base from chipset configuration space, checks its enable bit,
 * masks it, adds an offset supplied by the subclass, and caches the sum for each instance. Each
 * register accessor adds a virtual offset to that base and goes through the Mmio source,
 * rethrowing driver failures as DetectionException. Registers smaller than a dword are reached
 * through the aligned 32-bit word that holds them, and writes to them are read-modify-write so the
 * neighbouring bytes go back as read. Family checks and BIOS control reads go through PchFactory
 * and PCI configuration reads, not the memory map.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Subclasses supply the family-specific device numbers, the SPIBAR offset and any register
    /// offsets that differ; the access logic is shared here.
    /// </summary>
    public abstract class GenericPch : IPch
    {
        /// <summary>
        /// Cached SPIBAR address; zero means not yet computed, so GetSpibarAddress keeps
        /// recomputing until it gets a nonzero value. Each instance has its own cache, so a new
        /// instance from GetNewPchInstance starts empty.
        /// </summary>
        private uint _spibar;
        // memory map for the rcba (southbridge registers etc.)
        public const uint REGOFFSET_RCBA = 0xF0;
        // DWORD = 4 bytes
        private const int BYTES_PER_DATA_REGISTER = 4;
        // FDATAn 0x10 - 0x4F FLASH DATA N 16 DWORDS
        private const uint NUMBER_OF_F_DATA_REGISTERS = 16;

        /// <summary>
        /// Thrown by accessors for registers this base class does not handle; a subclass that has
        /// the register overrides the method.
        /// </summary>
        protected const string UNSUPPORTED_TEST_MESSAGE = "This test is not supported on this platform";

        /// <summary>
        /// Every MMIO read and write in this class goes through this source; the constructor takes
        /// DetectionEngine.Mmio, and GetNewPchInstance(mmioSource) can replace it on a new
        /// instance.
        /// </summary>
        protected Common.IMmio Mmio;

        /// <summary>
        /// GetSpibarAddress adds this to the masked RCRB base to get the SPIBAR address.
        /// </summary>
        public abstract uint SPIBAROffset { get; }

        public abstract uint MEIDevice { get; }

        public abstract uint GbEDevice { get; }

        public abstract uint FunctionNumber { get; }

        public abstract ushort FlashProtectionValue { get; }

        public abstract uint MbarbRegisterOffset { get; }

        #region Static registers
        /// <summary>
        /// Offsets in this region are relative to the SPIBAR address, except GCS, which is added to
        /// the RCRB base. They are virtual so a subclass can move any single register.
        /// </summary>
        public virtual uint REGOFFSET_FDOC { get { return 0xB0; } }
        public virtual uint REGOFFSET_FDOD { get { return 0xB4; } }
        /// <summary>
        /// OPTYPE is a 16-bit register at an offset that is not dword aligned, so its reader
        /// fetches the dword two bytes lower.
        /// </summary>
        public virtual uint REGOFFSET_OPTYPE { get { return 0x96; } }
        public virtual uint REGOFFSET_OPMENU { get { return 0x98; } }
        /// <summary>
        /// SSFS, SSFC low and SSFC high share the dword at 0x90 as byte 0, byte 1 and the upper 16
        /// bits, which is why their accessors subtract 0, 1 or 2 from their offsets.
        /// </summary>
        public virtual uint REGOFFSET_SSFS { get { return 0x90; } }
        public virtual uint REGOFFSET_SSFC_LOW { get { return 0x91; } }
        public virtual uint REGOFFSET_SSFC_HIGH { get { return 0x92; } }
        /// <summary>
        /// First of 16 consecutive FDATA dwords, spanning 0x10 through 0x4F.
        /// </summary>
        public virtual uint REGOFFSET_FDATA0 { get { return 0x10; } }
        public virtual uint REGOFFSET_FADDR { get { return 0x08; } }
        public virtual uint REGOFFSET_HSFS { get { return 0x04; } }
        public virtual uint REGOFFSET_FRAP { get { return 0x50; } }
        public virtual uint REGOFFSET_FREG1 { get { return 0x58; }  }
        public virtual uint REGOFFSET_FREG2 { get { return 0x5C; }  }
        public virtual uint REGOFFSET_FREG3 { get { return 0x60; }  }
        public virtual uint REGOFFSET_FREG4 { get { return 0x64; }  }
        public virtual uint REGOFFSET_FREG5 { get { return 0x68; }  }
        public virtual uint REGOFFSET_FREG6 { get { return 0x6C; } }
        public virtual uint REGOFFSET_FREG7 { get { return 0x70; } }
        public virtual uint REGOFFSET_VSCC0 { get { return 0xC4; } }
        public virtual uint REGOFFSET_VSCC1 { get { return 0xC8; } }
        public virtual uint REGOFFSET_GCS { get { return 0x3410; } }
        /// <summary>
        /// Uses the RCBA config offset value; GetSoftResetDataLockRegister adds it to the SPIBAR
        /// address.
        /// </summary>
        public virtual uint REGOFFSET_SRDL { get { return REGOFFSET_RCBA; } }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        protected GenericPch(ushort deviceID, BdfEx bdf)
        {
            DeviceID = deviceID;
            Bdf = bdf;
            // Every accessor uses this source unless GetNewPchInstance(mmioSource) replaces it on
            // a new instance.
            Mmio = DetectionEngine.Mmio;
        }

        /// <summary>
        /// Get a new PCH instance using the given MMIO source
        /// </summary>
        /// <param name="mmioSource"></param>
        public Common.IPch GetNewPchInstance(Common.IMmio mmioSource)
        {
            // The factory builds the instance for the current chipset. Its Mmio is then replaced,
            // so its reads and writes go through mmioSource while this instance keeps its own
            // source.
            var pch = PchFactory.GetPch(Chipset.Instance);
            pch.Mmio = mmioSource;
            return pch;
        }

        public Common.IPch GetNewPchInstance()
        {
            // The new instance keeps the MMIO source its constructor assigned.
            return PchFactory.GetPch(Chipset.Instance);
        }

        /// <summary>
        /// PCH name
        /// </summary>
        public string PchName { get { return GetType().ToString(); } }

        /// <summary>
        /// PCH Device Id
        /// </summary>
        public ushort DeviceID { get; private set; }

        /// <summary>
        /// PCH Bdf
        /// </summary>
        public BdfEx Bdf { get; private set; }

        /// <summary>
        /// The family checks delegate to PchFactory and do not read this instance's DeviceID, so
        /// every instance gives the same answer on a given platform.
        /// </summary>
        public bool IsCougarPointPch { get { return PchFactory.IsCougarPointPCH(); } }

        public bool IsLynxPointPch { get { return PchFactory.IsLynxPointPCH(); } }

        public bool IsWildcatPointPch { get { return PchFactory.IsWildcatPointPCH(); } }

        public bool IsPatsburgPch { get { return PchFactory.IsPatsburgPCH(); } }

        public bool IsLewisburgPch { get { return PchFactory.IsLewisburgPCH(); } }

        public bool IsPantherPointPch { get { return PchFactory.IsPantherPointPCH(); } }

        public bool IsWellsburgPch { get { return PchFactory.IsWellsburgPCH(); } }

        public bool IsSunrisePointPch { get { return PchFactory.IsSunrisePointPCH(); } }

        public bool IsKabyPointPch { get { return PchFactory.IsKabyPointPCH(); } }

        public bool IsCannonPointPch { get { return PchFactory.IsCannonPointPch(); } }

        public bool IsCannonPointHPch { get { return PchFactory.IsCannonPointHPch(); } }

        public bool IsCannonPointLpPch { get { return PchFactory.IsCannonPointLpPch(); } }

        public bool IsCometPointPch { get { return PchFactory.IsCometPointPch(); } }

        public bool IsCometPointHPch { get { return PchFactory.IsCometPointHPch(); } }

        public bool IsCometPointLpPch { get { return PchFactory.IsCometPointLpPch(); } }

        /// <summary>
        /// Get SPI BAR address
        /// </summary>
        /// <returns></returns>
        public virtual uint GetSpibarAddress()
        {
            // A cached value is returned without touching hardware; only a nonzero result is ever
            // stored.
            if (_spibar != 0)
            {
                return _spibar;
            }
            // Example: an RCRB of 0x0001C000 plus an SPIBAROffset of 0x3800 gives 0x0001F800.
            // GetRcrb throws when the RCBA enable bit is clear, so that failure comes out of this
            // method too.
            var spibar = GetRcrb() + SPIBAROffset;
            // A zero sum is rejected so that zero in _spibar keeps meaning not cached.
            if (spibar == 0)
            {
                throw new DetectionException("GetSpibarAddress, Error: failed to calculate SPIBAR.");
            }
            _spibar = spibar;
            return _spibar;
        }

        /// <summary>
        /// GetRCRB: get RCBA MMIO address
        /// Get an MMIO address to the RCRB data stream
        /// First, check RCBA enable bit (bit 0).
        /// Clear bits [13:0]
        /// return it to the caller.
        /// </summary>
        /// <returns>4 bytes starting at the returned address</returns>
        public virtual uint GetRcrb()
        {
            // Reads the 32-bit value at configuration offset REGOFFSET_RCBA of the current chipset
            // device.
            var reg = Chipset.Instance.GetCurrentChipset().GetRegVal32(REGOFFSET_RCBA);
            // Bit 0 is the enable bit; when it is clear the method throws rather than return an
            // address.
            if ((reg & 0x00000001) != 0x00000001)
            {
                throw new DetectionException("GetRCRB, RCBA enable (bit 0) not set, can't use RCRB.");
            }

            // Clears bits 13:0, leaving a 16 KB aligned base; for example, 0x0001C001 becomes
            // 0x0001C000.
            return reg & 0xFFFFC000;
        }

        /// <summary>
        /// Get the Flash Descriptor and Observation Control (FDOC) register object
        /// </summary>
        /// <returns></returns>
        public FdocRegister GetFdocRegister()
        {
            try
            {
                // The SPIBAR base plus the FDOC offset, widened to ulong for the MMIO call.
                return new FdocRegister(Mmio.MMIoRead_32((ulong)GetSpibarAddress() + REGOFFSET_FDOC));
            }
            catch (DriverLibException ex)
            {
                // The driver exception is rethrown as DetectionException with the original as the
                // inner exception; the other accessors wrap failures the same way.
                throw new DetectionException("GetFdocRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write to the Flash Descriptor and Observation Control (FDOC) register object
        /// </summary>
        /// <param name="fdocReg"></param>
        public void WriteFdocRegister(FdocRegister fdocReg)
        {
            try
            {
                // The whole 32-bit value is written, and no bits of the current register contents
                // are kept.
                Mmio.MMIoWrite_32((ulong)GetSpibarAddress() + REGOFFSET_FDOC, fdocReg.RegisterValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteFdocRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get the Flash Descriptor and Observation Data (FDOD) register object
        /// </summary>
        /// <returns></returns>
        public FdodRegister GetFdodRegister()
        {
            try
            {
                return new FdodRegister(Mmio.MMIoRead_32((ulong)GetSpibarAddress() + REGOFFSET_FDOD));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFdodRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write to the Flash Descriptor and Observation Data (FDOD) register object
        /// </summary>
        public void WriteFdodRegister(FdodRegister fdodReg)
        {
            try
            {
                Mmio.MMIoWrite_32((ulong)GetSpibarAddress() + REGOFFSET_FDOD, fdodReg.RegisterValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteFdodRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get Programmable OpType register
        /// </summary>
        /// <returns></returns>
        public OptypeRegister GetOpTypeRegister()
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_OPTYPE;
                // Reads the aligned dword at SPIBAR + 0x94 and keeps its upper 16 bits, which hold
                // OPTYPE at 0x96; for example, tmp 0xAABB1122 gives 0xAABB.
                var tmp = Mmio.MMIoRead_32((addr - 2));
                return new OptypeRegister((ushort)((tmp & 0xFFFF0000) >> 16));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetOpTypeRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write the Program Optype register with given data
        /// </summary>
        public void WriteOpTypeRegister(OptypeRegister optypeReg)
        {
            var addr = GetSpibarAddress() + REGOFFSET_OPTYPE;
            // A single 16-bit write at OPTYPE's own offset, so the neighbouring bytes are not
            // touched.
            Mmio.MMIoWrite_16(addr, optypeReg.RegisterValue);
        }

        /// <summary>
        /// Get Program Opcode Menu register
        /// </summary>
        /// <returns></returns>
        public OpmenuRegister GetOpMenuRegister()
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_OPMENU;
                // OPMENU spans two dwords, read as two separate accesses: the low dword at the
                // offset first, then the high dword four bytes later.
                var low = Mmio.MMIoRead_32(addr);
                var high = Mmio.MMIoRead_32(addr + 4);
                // Example: low 0x11223344 and high 0x55667788 combine to 0x5566778811223344.
                return new OpmenuRegister(((ulong)(high)) << 32 | low);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetOpMenuRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write the Program Opcode Menu register with given data
        /// </summary>
        public void WriteOpMenuRegister(OpmenuRegister opmenuReg)
        {
            var tmp = opmenuReg.RegisterValue;
            var addr = GetSpibarAddress() + REGOFFSET_OPMENU;
            var high = (uint)(tmp >> 32);
            // Shifting left and then right by 32 clears the upper half, leaving the bottom 32
            // bits.
            var low = (uint)((tmp << 32) >> 32);
            // The low dword is written before the high dword, each as its own 32-bit access.
            Mmio.MMIoWrite_32(addr, (low));
            Mmio.MMIoWrite_32(addr + 4, (high));
        }

        /// <summary>
        /// Get Program Opcode Menu register
        /// </summary>
        /// <returns></returns>
        public OpmenuRegister GetOpMenuRegister(ulong baseAddress)
        {
            try
            {
                // Works like the parameterless overload, but relative to a base the caller
                // supplies, so no RCRB lookup or SPIBAR caching takes place.
                var addr = baseAddress + REGOFFSET_OPMENU;
                var low = Mmio.MMIoRead_32(addr);
                var high = Mmio.MMIoRead_32(addr + 4);
                return new OpmenuRegister(((ulong)(high)) << 32 | low);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetOpMenuRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get SPI Software Flash Status register
        /// </summary>
        /// <returns></returns>
        public SsfsRegister GetSsfsRegister()
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_SSFS;
                // SSFS is byte 0 of the dword at 0x90, so only the low 8 bits are kept.
                return new SsfsRegister((byte)(Mmio.MMIoRead_32(addr) & 0xFF));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetSsfsRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write the SPI Software Flash Status register with given data
        /// </summary>
        /// <param name="ssfsReg"></param>
        public void WriteSsfsRegister(SsfsRegister ssfsReg)
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_SSFS;
                //Read 32 bit register
                var prevValue32 = Mmio.MMIoRead_32(addr);
                // The upper 24 bits, which hold the SSFC bytes, are written back as read, and only
                // the low byte is replaced; for example, prev 0x12345678 with value 0x9A gives
                // 0x1234569A.
                var newValue32 = prevValue32 & 0xFFFFFF00 | ssfsReg.RegisterValue;
                Mmio.MMIoWrite_32(addr, newValue32);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteSsfsRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get SPI Software Flash Control register low byte
        /// </summary>
        /// <returns></returns>
        public SsfcLowRegister GetssfcLowRegister()
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_SSFC_LOW;
                // SSFC low is byte 1 of the dword at 0x90. The dword is read at addr - 1 and
                // shifted right by 8, and the byte cast drops the higher bits.
                return new SsfcLowRegister((byte)(Mmio.MMIoRead_32(addr - 1) >> 8));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetssfcLowRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write the SPI Software Flash Control register with given data
        /// </summary>
        /// <param name="ssfcLowReg"></param>
        public void WriteSsfcLowRegister(SsfcLowRegister ssfcLowReg)
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_SSFC_LOW;
                //Read 32 bit register
                var prevValue32 = Mmio.MMIoRead_32(addr - 1);
                // Only bits 15:8 change, while SSFS in the low byte and SSFC high in the upper
                // half are written back as read; for example, prev 0x12345678 with value 0xAB
                // gives 0x1234AB78.
                var newValue32 = prevValue32 & 0xFFFF00FF | ((uint)ssfcLowReg.RegisterValue) << 8;
                Mmio.MMIoWrite_32(addr - 1, newValue32);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteSsfcLowRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get SPI Software Flash Control register high word
        /// </summary>
        /// <returns></returns>
        public SsfcHighRegister GetssfcHighRegister()
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_SSFC_HIGH;
                // SSFC high is the upper 16 bits of the dword at 0x90, read at addr - 2.
                var temp = Mmio.MMIoRead_32(addr - 2);
                return new SsfcHighRegister((ushort)(temp >> 16));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetssfcHighRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Write the SPI Software Flash Control register with given data
        /// </summary>
        /// <param name="ssfcHighReg"></param>
        public void WriteSsfcHighRegister(SsfcHighRegister ssfcHighReg)
        {
            try
            {
                var addr = GetSpibarAddress() + REGOFFSET_SSFC_HIGH;
                //Read 32 bit register
                var prevValue32 = Mmio.MMIoRead_32(addr - 2);
                // Keeps the low 16 bits, which hold SSFS and SSFC low, and replaces the upper 16;
                // for example, prev 0x12345678 with value 0xABCD gives 0xABCD5678.
                var newValue32 = prevValue32 & 0x0000FFFF | ((uint)ssfcHighReg.RegisterValue) << 16;
                Mmio.MMIoWrite_32(addr - 2, newValue32);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteSsfcHighRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Read F Data register values
        /// </summary>
        /// <returns>Bytes array of F Data register values</returns>
        public byte[] ReadFDataRegisters(byte numOfBytesToRead)
        {
            try
            {
                // Number of F Data registers to read
                var numberOfDataRegisters = Math.Ceiling((double)numOfBytesToRead / BYTES_PER_DATA_REGISTER);

                // The bytes are collected dword by dword and trimmed afterwards.
                var returnValues = new List<byte>();

                Logger.Write(string.Format("Reading FData N register(s). Number of data registers to read: {0}", numberOfDataRegisters), "SPI", 3);

                // The ceiling is a whole number, so the loop runs exactly that many times; for
                // example, 6 bytes gives 2 reads, or 8 bytes. A request for zero bytes makes no
                // reads and returns an empty array.
                for (var i = 0; i < numberOfDataRegisters; i++)
                {
                    // Register i is at FDATA0 + 4 * i; after the first call, GetSpibarAddress
                    // returns the cached base.
                    var addr = GetSpibarAddress() + REGOFFSET_FDATA0 + (ulong)(BYTES_PER_DATA_REGISTER * i);
                    var data = Mmio.MMIoRead_32(addr);
                    // BitConverter.GetBytes orders the bytes by machine endianness, which is
                    // little-endian on x86, so the lowest-addressed byte comes first.
                    returnValues.AddRange(BitConverter.GetBytes(data));
                }

                // Drops the padding from the last dword so exactly numOfBytesToRead bytes are
                // returned; for example, 8 bytes read for a 6-byte request are cut to 6.
                returnValues = returnValues.GetRange(0, numOfBytesToRead);

                return returnValues.ToArray();
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("ReadFDataRegisters error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Clear all FDATAn Registers
        /// </summary>
        public void ClearFDataRegisters()
        {
            try
            {
                // Writes zero to all 16 data registers, 64 bytes in all, however many were used.
                for (var i = 0; i < NUMBER_OF_F_DATA_REGISTERS; i++)
                {
                    var addr = GetSpibarAddress() + REGOFFSET_FDATA0 + (ulong)(BYTES_PER_DATA_REGISTER * i);
                    Mmio.MMIoWrite_32(addr, 0x00000000);
                }
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("ClearFDataRegisters error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the F address register object
        /// SPIBAR + 0x08
        /// </summary>
        /// <returns>A Register object</returns>
        public virtual Register GetFAddrRegister()
        {
            // The address is computed outside the try, and a DetectionException from the SPIBAR
            // lookup would pass through unchanged anyway, since only DriverLibException is caught.
            var addr = GetSpibarAddress() + REGOFFSET_FADDR;
            try
            {
                return new FaddrRegister(Mmio.MMIoRead_32(addr));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFAddrRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the given Faddr register
        /// SPIBAR + 0x08
        /// </summary>
        /// <param name="faddrRegister">FADDR Register</param>
        public void WriteFAddrRegister(Register faddrRegister)
        {
            var addr = GetSpibarAddress() + REGOFFSET_FADDR;
            try
            {
                // The value is written as one full 32-bit word.
                Mmio.MMIoWrite_32(addr, (uint)faddrRegister.RegisterValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteFAddrRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the BIOS Hardware Sequencing Flash Status (HSFS) register
        /// SPIBAR + 0x04, 16 bits
        /// </summary>
        public HsfsRegister GetBiosHsfs()
        {
            try
            {
                // Passes the cached SPIBAR to GetsHsfs so both methods share one read path.
                return GetsHsfs(GetSpibarAddress());
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetBiosHsfs error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// GET sHSFS
        /// </summary>
        /// <param name="baseAddress">Base Address</param>
        public HsfsRegister GetsHsfs(ulong baseAddress)
        {
            try
            {
                var addr = baseAddress + REGOFFSET_HSFS;
                // HSFS is read with a single 16-bit access at base + 0x04.
                return new HsfsRegister(Mmio.MMIoRead_16(addr));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetBiosHsfs error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// No-Errata way to write the low word while not overwriting the high word.
        /// </summary>
        public void WriteBiosHsfs(HsfsRegister hsfsReg)
        {
            var addr = GetSpibarAddress() + REGOFFSET_HSFS;
            var prevValue32 = Mmio.MMIoRead_32(addr);
            // HSFS is the low word of the dword at 0x04, and the upper word is written back as
            // read; for example, prev 0xABCD1234 with value 0x0005 gives 0xABCD0005.
            var newValue32 = (prevValue32 & 0xFFFF0000) | hsfsReg.RegisterValue;

            try
            {
                Mmio.MMIoWrite_32(addr, newValue32);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("WriteBiosHsfs error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the Hardware Sequence Flash Control register object (HSFSTS_CTL)
        /// Not supported by the generic PCH.
        /// </summary>
        /// <returns>A HsfstsCtrl Register object</returns>
        public virtual HsfstsCtrlRegister GetHsfstsCtrlRegister()
        {
            // Always throws here; a subclass that has this register overrides the method.
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        /// <summary>
        /// Writes the given HsfstsCtrl register
        /// </summary>
        /// <param name="hsfstsctrlReg">HSFTSCTRL Register</param>
        public virtual void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsctrlReg)
        {
            throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
        }

        /// <summary>
        /// Gets the Flash Region Access Permissions register (0x50) object
        /// </summary>
        public Register GetBiosFrapRegister()
        {
            try
            {
                // Passes the cached SPIBAR to GetFrapRegister.
                return GetFrapRegister(GetSpibarAddress());
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetBiosFrapRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the Flash Region Access Permissions register (0x50) object
        /// </summary>
        /// <param name="baseAddress">MMIO Base Address</param>
        public Register GetFrapRegister(ulong baseAddress)
        {
            try
            {
                var addr = baseAddress + REGOFFSET_FRAP;
                // Returned as a plain Register rather than a FRAP-specific type.
                return new Register(Mmio.MMIoRead_32(addr));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFrapRegister error: " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Get Flash Region 4 (FREG4) Register - (0x64) object
        /// </summary>
        public virtual Register GetFreg4Register()
        {
            try
            {
                var offset = GetSpibarAddress() + REGOFFSET_FREG4;
                // FREG4 gets its own Freg4Register wrapper, unlike the registers read through
                // GetFregRegister.
                return new Freg4Register(Mmio.MMIoRead_32(offset));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFreg4Register error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get Flash Region (FREG1...FREG7) Register object
        /// </summary>
        public virtual Register GetFregRegister(uint REGOFFSET_FREG)
        {
            try
            {
                // The caller passes one of the REGOFFSET_FREG offsets, and the value is wrapped as
                // FregSunrisePointRegister whichever offset it is.
                var offset = GetSpibarAddress() + REGOFFSET_FREG;
                return new FregSunrisePointRegister(Mmio.MMIoRead_32(offset));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetFregRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get VSCCn Register (VSCC0 / VSCC1) object
        /// </summary>
        public virtual Register GetVscc0Register()
        {
            try
            {
                var offset = GetSpibarAddress() + REGOFFSET_VSCC0;
                // VSCC0 and VSCC1 share the VSCCNRegister wrapper and differ only in offset.
                return new VSCCNRegister(Mmio.MMIoRead_32(offset));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetVscc0Register error: " + ex.Message, ex);
            }
        }

        public virtual Register GetVscc1Register()
        {
            try
            {
                var offset = GetSpibarAddress() + REGOFFSET_VSCC1;
                return new VSCCNRegister(Mmio.MMIoRead_32(offset));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetVscc1Register error: " + ex.Message, ex);
            }
        }


        public virtual Register GetGeneralControlAndStatusRegister()
        {
            try
            {
                // GCS is addressed from the RCRB base, not from SPIBAR, so it needs RCBA to be
                // enabled but does not use SPIBAROffset or the SPIBAR cache.
                var offset = GetRcrb() + REGOFFSET_GCS;
                return new Register(Mmio.MMIoRead_32(offset));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetGeneralControlAndStatusRegister error: " + ex.Message, ex);
            }
        }

        public virtual SoftResetDataLockRegister GetSoftResetDataLockRegister()
        {
            try
            {
                // The 32-bit value at SPIBAR plus REGOFFSET_SRDL is passed whole to
                // SoftResetDataLockRegister.
                var offset = GetSpibarAddress() + REGOFFSET_SRDL;
                return new SoftResetDataLockRegister(Mmio.MMIoRead_32(offset));
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetSoftResetDataLockRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get Bios Control Register
        /// </summary>
        /// <returns></returns>
        public virtual BiosControlRegister GetBiosLpcControlRegister()
        {
            try
            {
                // get the LPC device values
                var bus = PchFactory.GetPch().Bdf.Bus;
                // The bus comes from the PCH that PchFactory.GetPch returns, not from this
                // instance's Bdf, while the device and function come from BiosControlRegister.
                var pciDevice = new BdfEx((ushort)bus, BiosControlRegister.Device, BiosControlRegister.Function);

                // Reads one byte of PCI configuration space through DetectionEngine.PciExpressCfg
                // rather than Mmio, so replacing Mmio does not affect this read.
                var regValue = DetectionEngine.PciExpressCfg.GetPciRegVal08(pciDevice, (uint)BiosControlRegister.Offset);
                return new BiosControlRegister(regValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("GetBiosLpcControlRegister error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get Bios Control Register
        /// </summary>
        /// <returns></returns>
        public virtual BiosControlRegister GetBiosSpiControlRegister()
        {
            try
            {
                // get the SPI device values
                var bus = PchFactory.GetPch().Bdf.Bus;
                // Builds the same bus, device and function address as GetBiosLpcControlRegister;
                // each method is virtual, so a subclass can override either one.
                var pciDevice = new BdfEx((ushort)bus, BiosControlRegister.Device, BiosControlRegister.Function);

                var regValue = DetectionEngine.PciExpressCfg.GetPciRegVal08(pciDevice, (uint)BiosControlRegister.Offset);
                return new BiosControlRegister(regValue);
            }
            catch (DriverLibException ex)
            {
                throw new DetectionException("Generic PCH: GetBiosSpiControlRegister error: " + ex.Message, ex);
            }
        }
    }
}
