/*
 * Reads each firmware flash chip's JEDEC ID, its SFDP parameter tables and sections of the flash
 * descriptor by driving the PCH's SPI flash controller registers. Every public entry point first
 * calls Initialize, which caches the PCH object that all the private helpers go through. JEDEC ID
 * and SFDP reads take one of two paths. On the five PCH families tested in the dispatch methods
 * they use hardware sequencing; on all others they use software sequencing. Both paths validate
 * the request, clear status, set FADDR, start a cycle, poll for completion and copy the bytes out
 * of the FDATA registers. Descriptor data is read by selecting a section and dword index in FDOC,
 * then reading FDOD. The second component's base address is derived from component 0's density.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;


namespace Intel.PVT.Detection.Platform.PlatformLib.SPI
{
    /// <summary>
    /// Holds one cached PCH object. Its register read-modify-write sequences are not synchronized,
    /// so two cycles must not run on one instance at the same time.
    /// </summary>
    public class SpiHardwareAccessor
    {        
        /// <summary>
        /// Maps the component 0 density field, as decoded by FlCompRegister, to the flash address
        /// where component 1 starts. Each step doubles the address: code 0 gives 0x80000 and code 3
        /// gives 0x400000.
        /// </summary>
        public static readonly Dictionary<byte, UInt32> Comp0SizeToComp1StartAddr = new Dictionary<byte, UInt32>() 
        { 
            {0, 0x80000}, 
            {1, 0x100000}, 
            {2, 0x200000},
            {3, 0x400000}, 
            {4, 0x800000}, 
            {5, 0x1000000}, 
            {6, 0x2000000}, 
            {7, 0x4000000}
        };

        /// <summary>
        /// Compared with the first four bytes of the SFDP header, read as a UInt32 by
        /// BitConverter.ToUInt32.
        /// </summary>
        public const UInt32 SFDP_SIGNATURE = 1346651731;
        /// <summary>
        /// FCYCLE values written into the hardware-sequencing control register. They are used in
        /// place of the raw SPI opcodes below.
        /// </summary>
        public const byte SFDP_OPCODE_HW_SEQ = 0x05;
        public const byte JEDEC_ID_OPCODE_HW_SEQ = 0x06;
        public const byte SFDP_OPCODE = 0x5A;
        public const byte JEDEC_ID_OPCODE = 0x9F;
        /// <summary>
        /// Each OPTYPE value must match the entry stored at the same OPMENU index, or the software
        /// sequencing path rejects the opcode.
        /// </summary>
        public const byte SFDP_OPCODE_TYPE = 0x2;
        public const byte JEDEC_ID_OPCODE_TYPE = 0x0;
        /// <summary>
        /// Dword indices within descriptor section 0 (FDSS = 0), selected through FDSI before FDOD
        /// is read.
        /// </summary>
        private const byte DW_OFFSET_FLMAP0 = 0x1;
        private const byte DW_OFFSET_FLMAP1 = 0x2;
        /// <summary>
        /// The limit per cycle is 64 bytes, which is the capacity of FDATA registers 0-15 (16
        /// dwords × 4 bytes). Larger reads are split by ReadSfdp.
        /// </summary>
        private const UInt32 MAX_SPI_READ_SIZE_IN_BYTES = 64;
        private const UInt32 MIN_SPI_READ_SIZE_IN_BYTES = 1;
        private const UInt32 SPI_POLLING_TIME_LIMIT_IN_SECONDS = 10;
        public const int INVALID_OPCODE_INDEX = -1;
        public const byte JEDEC_ID_OPCODE_RESPONSE_SIZE_BYTES = 3;
        
        /// <summary>
        /// _pch and _spibar are filled once by Initialize and then reused by every later call.
        /// </summary>
        private IDriverLibAPI _driverLib;
        private IPch _pch;
        private UInt32 _spibar;
        /// <summary>
        /// Once this is set, Initialize ignores any IPch passed by later calls, so the first PCH
        /// supplied stays in use for the life of the instance.
        /// </summary>
        private bool _isInitialzied = false;


        public SpiHardwareAccessor(IDriverLibAPI driverLib)
        {
            this._driverLib = driverLib;
        }


        /// <summary>
        /// Builds the PCH object only when none is cached and reads the SPI base only while it is
        /// still zero, so calling this again is harmless. Every public method calls it before any
        /// private helper touches _pch.
        /// </summary>
        private void Initialize(IPch currentPch)
        {
            if (!this._isInitialzied)
            {
                if (null == _pch)
                {                    
                    this._pch = currentPch.GetNewPchInstance((IMmio)_driverLib);                        
                }
                
                if(_spibar == 0)
                {
                    this._spibar = _pch.GetSpibarAddress();                    
                }

                this._isInitialzied = true;
            }  
        }


        /// <summary>
        /// The FDOC write selects section 1, dword 0, and must come before the FDOD read, because
        /// FDOD returns whichever dword FDOC currently selects. The density code is then looked up
        /// in Comp0SizeToComp1StartAddr. For example, code 4 gives 0x800000.
        /// </summary>
        private UInt32 GetBaseAddressOfSecondFlashComponent()
        {                      
            FdocRegister fdocReg = _pch.GetFdocRegister();            
            fdocReg.FDSS = 1;
            fdocReg.FDSI = 0;
            _pch.WriteFdocRegister(fdocReg);

            UInt64 Comp0Size = new FlCompRegister(_pch.GetFdodRegister().RegisterValue).Component0Density;
            UInt32 comp1StartAddr = 0;
            // If the code is not in the table, TryGetValue leaves comp1StartAddr at 0, which is
            // the same address as component 0.
            Comp0SizeToComp1StartAddr.TryGetValue((byte)Comp0Size, out comp1StartAddr);
            Logger.Write(string.Format("component 0 Size: {0} Component 1 start address: {1}", Comp0Size, comp1StartAddr), "SPI", 3);

            return comp1StartAddr;
        }


        /// <summary>
        /// Busy-polls the software-sequencing status until its cycle-in-progress bit reads 0, with
        /// no delay between reads. It throws DetectionException once the elapsed-time check goes
        /// over the limit.
        /// </summary>
        private void WaitForSpiFlashControllerIdle(UInt32 spiPollingTimeLimitInSeconds)
        {
            bool isSpiFlashControllerReady = false;
            DateTime startTime = DateTime.Now;
            while (!isSpiFlashControllerReady)
            {
                if (this._pch.GetSsfsRegister().SpiCycleInProgress == 0)
                {
                    isSpiFlashControllerReady = true;
                }
                else if ((DateTime.Now - startTime).Seconds > spiPollingTimeLimitInSeconds)
                {
                    Logger.Write("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.", "SPI", 3);
                    throw new DetectionException("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.");
                }
            }            
        }

        /// <summary>
        /// Does the same wait as the method above, but checks the SCIP bit of the
        /// hardware-sequencing status/control register.
        /// </summary>
        private void WaitForSpiFlashControllerIdleHardwareSeq(UInt32 spiPollingTimeLimitInSeconds)
        {
            bool isSpiFlashControllerReady = false;
            DateTime startTime = DateTime.Now;
            while (!isSpiFlashControllerReady)
            {
                if (this._pch.GetHsfstsCtrlRegister().SCIP == 0)
                {
                    isSpiFlashControllerReady = true;
                }
                else if ((DateTime.Now - startTime).Seconds > spiPollingTimeLimitInSeconds)
                {
                    Logger.Write("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.", "SPI", 3);
                    throw new DetectionException("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.");
                }
            }
        }

        /// <summary>
        /// Stops polling as soon as the cycle reports done, an access error or a flash cycle error.
        /// Any of these ends the wait, so the caller must still inspect the returned register to
        /// tell success from failure.
        /// </summary>
        private SsfsRegister GetSpiFlashCycleResult(UInt32 spiPollingTimeLimitInSeconds)
        {
            SsfsRegister ssfsReg = null;
            bool isPolling = true;
            DateTime startTime = DateTime.Now;
            Logger.Write("Polling the SSFS until the SPI cycle completes ", "SPI", 3);
            while (isPolling)
            {
                ssfsReg = this._pch.GetSsfsRegister();

                if (ssfsReg.CycleDoneStatus != 0 || ssfsReg.AccessErrorLog != 0 || ssfsReg.FlashCycleError != 0)
                {
                    isPolling = false;
                }
                else if ((DateTime.Now - startTime).Seconds > spiPollingTimeLimitInSeconds)
                {
                    Logger.Write("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.", "SPI", 3);
                    throw new DetectionException("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.");
                }
            }
            return ssfsReg;
        }

        /// <summary>
        /// Hardware-sequencing version of the poll above. It stops on FDONE, AEL or FCERR and
        /// returns the last register read so the caller can judge the outcome.
        /// </summary>
        private HsfstsCtrlRegister GetSpiFlashCycleResultHardwareSeq(UInt32 spiPollingTimeLimitInSeconds)
        {
            HsfstsCtrlRegister hsfsReg = null;
            bool isPolling = true;
            DateTime startTime = DateTime.Now;
            Logger.Write("Polling the HsfstsCtrlRegister until the SPI cycle completes ", "SPI", 3);
            while (isPolling)
            {
                hsfsReg = this._pch.GetHsfstsCtrlRegister();

                if (hsfsReg.FDONE != 0 || hsfsReg.AEL != 0 || hsfsReg.FCERR != 0)
                {
                    isPolling = false;
                }
                else if ((DateTime.Now - startTime).Seconds > spiPollingTimeLimitInSeconds)
                {
                    Logger.Write("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.", "SPI", 3);
                    throw new DetectionException("Flash opcode failed: Timed out. The SPI cycle started but took too long to complete.");
                }
            }
            return hsfsReg;
        }

        /// <summary>
        /// Reads each status register and writes the same value back. The log lines describe this
        /// as the way to clear the set status bits before and after a cycle. The HSFSTS_CTL
        /// register exists only on the five newer families, so it is touched only there. The BIOS
        /// HSFS and SSFS registers are always rewritten.
        /// </summary>
        private void ResetSpiCycleStatusRegisters()
        {            
            if(_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
            {
                HsfstsCtrlRegister hsfs_Ctrl_Reg = _pch.GetHsfstsCtrlRegister();
                _pch.WriteHsfstsCtrlRegister(hsfs_Ctrl_Reg);
            }
            HsfsRegister hsfsReg = this._pch.GetBiosHsfs();            
            _pch.WriteBiosHsfs(hsfsReg);

            SsfsRegister ssfsReg = this._pch.GetSsfsRegister();            
            _pch.WriteSsfsRegister(ssfsReg);
        }

        /// <summary>
        /// A cycle that set neither error bit counts as a success here, even if the done bit is
        /// also clear.
        /// </summary>
        private bool IsSpiCycleFailure(SsfsRegister ssfsReg)
        {
            return ssfsReg.AccessErrorLog == 1 || ssfsReg.FlashCycleError == 1;
        }
        
        /// <summary>
        /// This is a read-modify-write, so the opcode pointer and byte count written earlier into
        /// SSFC stay in place when the go bit is set.
        /// </summary>
        private void StartSpiCycle()
        {
            SsfcLowRegister ssfcLowReg = this._pch.GetssfcLowRegister();
            ssfcLowReg.SpiCycleGo = 1;
            _pch.WriteSsfcLowRegister(ssfcLowReg);
        }
        
        /// <summary>
        /// Accepts 1 to 64 bytes. A value of 0 or 65 is rejected before any register is touched.
        /// </summary>
        private bool IsSpiCycleDataRequestSizeInvalid(byte numOfBytesToRead)
        {
            return numOfBytesToRead > SpiHardwareAccessor.MAX_SPI_READ_SIZE_IN_BYTES || numOfBytesToRead < SpiHardwareAccessor.MIN_SPI_READ_SIZE_IN_BYTES;
        }

        /// <summary>
        /// Shifting left then right by 8 clears the top byte, so the value is unchanged only if the
        /// address fits in 24 bits. For example, 0x00FFFFFF passes, while 0x01000000 becomes 0 and
        /// is rejected.
        /// </summary>
        private bool IsFlashLinearAddressInvalid(UInt32 flashLinearAddress)
        {
            return !(flashLinearAddress == ((flashLinearAddress << 8) >> 8));
        }

        /// <summary>
        /// Used only to choose the wording of error messages. When FLOCKDN is set, the OPMENU and
        /// OPTYPE registers can no longer be changed.
        /// </summary>
        private bool IsFLockDnSet()
        {
            return _pch.GetBiosHsfs().FLOCKDN == 1;
        }
        
        /// <summary>
        /// Puts the SFDP opcode in slot 0 and the JEDEC ID opcode in slot 1, each with its matching
        /// type. This way GetOpcodeIndex and the OPTYPE check in the software path agree on the
        /// same index.
        /// </summary>
        private void ConfigureOpmenuAndOptypeRegisters()
        {
            Logger.Write("Configuring OPMENU and OPTYPE registers to issue SFDP and JEDEC ID Opcodes", "SPI", 3);       
     
            OpmenuRegister opmenuReg = _pch.GetOpMenuRegister();
            OptypeRegister opTypeReg = this._pch.GetOpTypeRegister();           
            
            opmenuReg.AllowableOpcode0 = SpiHardwareAccessor.SFDP_OPCODE;
            opTypeReg.OpcodeType0 = SpiHardwareAccessor.SFDP_OPCODE_TYPE;

            opmenuReg.AllowableOpcode1 = SpiHardwareAccessor.JEDEC_ID_OPCODE;
            opTypeReg.OpcodeType1 = SpiHardwareAccessor.JEDEC_ID_OPCODE_TYPE;

            _pch.WriteOpMenuRegister(opmenuReg);
            this._pch.WriteOpTypeRegister(opTypeReg);

        }

        private void SetFlashLinearAddress(UInt32 flashLinearAddress)
        {            
            // The object's runtime type depends on the PCH family. The cast below must match the
            // family test, or it throws InvalidCastException.
            Register faddrReg = this._pch.GetFAddrRegister();

            if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
            {
                FaddrSkylakeRegister skylakefaddr = (FaddrSkylakeRegister)faddrReg;
                skylakefaddr.FlashLinearAddress = flashLinearAddress;
                faddrReg = (Register)skylakefaddr;
            }
            else
            {
                FaddrRegister haddrReg = (FaddrRegister)faddrReg;
                haddrReg.FlashLinearAddress = flashLinearAddress;
                faddrReg = haddrReg;
            }

            _pch.WriteFAddrRegister(faddrReg);
        }



        //[Skylake SPI Hardware Sequencing Usage] Refer to "Intel 100 and Intel C230 Series Chipset Family PCH Datasheet June 2016  Document Number: 332689 Rev 001, June 2016" for register details
        private byte[] IssueOpcodeHardwareSequencing(UInt32 readAddress, byte numOfBytesToRead, ushort opcode)
        {
            // Order matters here. First validate, then wait for SCIP to clear, then clear status,
            // then set the address, then the cycle type and byte count, then clear FDATA, and only
            // then raise FGO. Data is read from FDATA only after a clean completion, and status is
            // cleared again so the next cycle starts fresh.
            Logger.Write($"Issuing {opcode} opcode via HW sequencing", "SPI", 3);            
            if (IsFlashLinearAddressInvalid(readAddress))
            {
                string errorMsg = string.Format("Error: Flash read addresses must be 24 bits. The requested address: 0x{0:X} is greater than 24 bits.", readAddress);
                Logger.Write(errorMsg, "SPI", 3);
                throw new Common.Exceptions.DetectionException(errorMsg);
            }

            if (IsSpiCycleDataRequestSizeInvalid(numOfBytesToRead))
            {
                string errorMsg = string.Format("Error: Maximum read size per SPI cycle in 64 bytes. Minimum read size per SPI cycle in 1 byte. The Read size: {0} is invalid.", numOfBytesToRead);
                Logger.Write(errorMsg, "SPI", 3);
                throw new Common.Exceptions.DetectionException(errorMsg);
            }
                       
            // Waiting before the status reset keeps a cycle that is still running from setting
            // status bits again after they have been cleared.
            WaitForSpiFlashControllerIdleHardwareSeq(SPI_POLLING_TIME_LIMIT_IN_SECONDS);
            Logger.Write("Reading SSFS/HSFS register and clearing status bits by writing it back to itself", "SPI", 3);
            ResetSpiCycleStatusRegisters();                             

            Logger.Write("Setting FADDR register with flash linear address ", "SPI", 3);
            SetFlashLinearAddress(readAddress);


            HsfstsCtrlRegister hsfsReg = _pch.GetHsfstsCtrlRegister();
            hsfsReg.FCYCLE = opcode;
            // FDBC holds the byte count minus one. A 3-byte JEDEC ID read writes 2, and a 64-byte
            // read writes 63.
            hsfsReg.FDBC = (ulong)(numOfBytesToRead - 1);
            _pch.WriteHsfstsCtrlRegister(hsfsReg);

            //Clear FDATA registers as needed
            Logger.Write("Clearing FData registers 0-15 ", "SPI", 3);
            _pch.ClearFDataRegisters();
            
            //Set FGO(bit 16) from 0 to 0x1 to begin the SPI flash cycle
            hsfsReg = _pch.GetHsfstsCtrlRegister();
            // The register is read again before FGO is set so that the FCYCLE and FDBC values
            // written just above are carried into this write.
            hsfsReg.FGO = 1;
            _pch.WriteHsfstsCtrlRegister(hsfsReg);

            hsfsReg = GetSpiFlashCycleResultHardwareSeq(SPI_POLLING_TIME_LIMIT_IN_SECONDS);
            // FDONE == 0 is checked here as well, because polling can also end on AEL or FCERR
            // alone.
            if (hsfsReg.AEL == 1 || hsfsReg.FCERR == 1 || hsfsReg.FDONE == 0)
            {
                string errorMsg = string.Format("Operation Failed: There was an error during the SPI cycle. AccessErrorLog: 0x{0:X} ", hsfsReg.AEL)
                                + string.Format("FlashCycleError: 0x{0:X} CycleDoneStatus: 0x{1:X}.", hsfsReg.FCERR, hsfsReg.FDONE);

                Logger.Write(errorMsg, "SPI", 3);
                throw new TestFailureException(errorMsg);
            }


            Logger.Write("No errors occured during flash cycle.", "SPI", 3);
            // Only as many bytes as were requested are copied out of FDATA.
            byte[] retVal = _pch.ReadFDataRegisters(numOfBytesToRead);

            Logger.Write("Resetting SSFS/HSFS status bits", "SPI", 3);
            ResetSpiCycleStatusRegisters();

            Logger.Write("Flash operation successful", "SPI", 3);
            return retVal;
        }

        /// <summary>
        /// The controller can only issue opcodes that are already in OPMENU, with the matching type
        /// in OPTYPE. The index found there becomes the SSFC cycle opcode pointer. After these
        /// checks, the sequence is: clear status, wait for idle, program SSFC, clear FDATA, set
        /// FADDR, set the go bit, poll, then copy out FDATA.
        /// </summary>
        private byte[] IssueOpcodeSoftwareSequencing(UInt32 readAddress, byte numOfBytesToRead, byte opcode, byte opcodeType)
        {
            if (IsFlashLinearAddressInvalid(readAddress))
            {
                string errorMsg = string.Format("Error: Flash read addresses must be 24 bits. The requested address: 0x{0:X} is greater than 24 bits.", readAddress);
                Logger.Write(errorMsg, "SPI", 3);
                throw new Common.Exceptions.DetectionException(errorMsg);
            }
            
            if (IsSpiCycleDataRequestSizeInvalid(numOfBytesToRead))
            {
                string errorMsg = string.Format("Error: Maximum read size per SPI cycle in 64 bytes. Minimum read size per SPI cycle in 1 byte. The Read size: {0} is invalid.", numOfBytesToRead);
                Logger.Write(errorMsg, "SPI", 3);
                throw new Common.Exceptions.DetectionException(errorMsg);
            }

            Logger.Write("Checking HSFS register", "SPI", 3);
            // Read once up front so that both error paths below can report whether OPMENU and
            // OPTYPE could still be reprogrammed.
            bool IsFlockDnSet = IsFLockDnSet();
            
                        
            Logger.Write("Reading OPMENU register and searching for opcode " + opcode, "SPI", 3);
            OpmenuRegister opmenuReg = _pch.GetOpMenuRegister();
            // The same index is used for the OPTYPE lookup and for CycleOpcodePointer. If the
            // opcode appears more than once, GetOpcodeIndex returns the last slot.
            int jedecOpcodeIndex = SpiHardwareAccessor.GetOpcodeIndex(opmenuReg, opcode);
            if(SpiHardwareAccessor.INVALID_OPCODE_INDEX == jedecOpcodeIndex)
            {
                string errorMsg;
                if (IsFlockDnSet)
                {
                    errorMsg = "Error: OPMENU register does not contain target op-code. The OPMENU/OPTYPE registers cannot be modified because the FLOCKDN bit is set.";
                }
                else
                {
                    errorMsg = "Error: OPMENU register does not contain the target op-code. The OPMENU/OPTYPE registers may be modified to correct this issue.";
                }

                Logger.Write(errorMsg, "SPI", 3);               
                throw new TestFailureException(errorMsg);
            }

            Logger.Write(string.Format("Located target opcode at index: {0} in OPMENU register. Checking OPTYPE register for consistency with OPMENU register", jedecOpcodeIndex), "SPI", 3);
            OptypeRegister opTypeReg = _pch.GetOpTypeRegister();

            if (opTypeReg.GetOpCodeTypeAtIndex((byte)jedecOpcodeIndex) != opcodeType)
            {
                string errorMsg;
                if (IsFlockDnSet)
                {
                    errorMsg = "Error: OPTYPE register is not properly configured, unexpected OPCODE type. The OPMENU/OPTYPE registers cannot be modified because the FLOCKDN bit is set.";
                }
                else
                {
                    errorMsg = "Error: OPTYPE register is not properly configured, unexpected OPCODE type. The OPMENU/OPTYPE registers may be modified to correct this issue.";
                }

                Logger.Write(errorMsg, "SPI", 3);                
                throw new TestFailureException(errorMsg);
            }

            Logger.Write(string.Format("OPTYPE register at index: 0x{0:X} had value: 0x{1:X}. ", (byte)jedecOpcodeIndex, opTypeReg.GetOpCodeTypeAtIndex((byte)jedecOpcodeIndex))
                        + string.Format("Expected: 0x{0:X}", opcodeType), "SPI", 3);

            Logger.Write("Reading SSFS register and clearing status bits by writing it back to itself", "SPI", 3);
            ResetSpiCycleStatusRegisters();


            Logger.Write("Waiting for SPI flash controller to become idle", "SPI", 3);
            this.WaitForSpiFlashControllerIdle(SPI_POLLING_TIME_LIMIT_IN_SECONDS);
            
            
            Logger.Write("SPI flash controller ready. Reading SSFC and settings readsize, opmenu index bits, and other parameters. ", "SPI", 3);
            SsfcLowRegister ssfcLowReg = _pch.GetssfcLowRegister();
            SsfcHighRegister ssfcHighReg  = _pch.GetssfcHighRegister();                        
            // DataByteCount holds the byte count minus one, the same rule as FDBC in the hardware
            // path.
            ssfcHighReg.DataCycle = 0x1;
            ssfcHighReg.DataByteCount = (uint)(numOfBytesToRead - 1);         
            // Zeroing the low register before setting the pointer makes sure no leftover go bit or
            // old field value is written along with the new pointer.
            ssfcLowReg.RegisterValue = 0;
            ssfcLowReg.CycleOpcodePointer = (uint)jedecOpcodeIndex;

            _pch.WriteSsfcLowRegister(ssfcLowReg);
            _pch.WriteSsfcHighRegister(ssfcHighReg);
            
            
            Logger.Write("Clearing FData registers 0-15 ", "SPI", 3);
            _pch.ClearFDataRegisters();
           

            Logger.Write("Setting FADDR register with flash linear address ", "SPI", 3);
            SetFlashLinearAddress(readAddress);


            Logger.Write("Setting SPI cycle go bit to start SPI cycle ", "SPI", 3); 
            // Go is raised only after FADDR and FDATA are ready, because the controller starts the
            // cycle as soon as this bit is written.
            StartSpiCycle();
            SsfsRegister ssfsReg = GetSpiFlashCycleResult(SPI_POLLING_TIME_LIMIT_IN_SECONDS);
              
            if(IsSpiCycleFailure(ssfsReg))
            {
                string errorMsg = "Error: There was an error during the SPI cycle. The SPI flash device may not support target opcode. "
                                + string.Format("AccessErrorLog: 0x{0:X} FlashCycleError: 0x{1:X} CycleDoneStatus: 0x{2:X}.", ssfsReg.AccessErrorLog, ssfsReg.FlashCycleError, ssfsReg.CycleDoneStatus);

                Logger.Write(errorMsg, "SPI", 3);                               
                throw new TestFailureException(errorMsg);
            }


            Logger.Write("No errors occured during flash cycle.", "SPI", 3);
            byte[] retVal = _pch.ReadFDataRegisters(numOfBytesToRead);

            Logger.Write("Resetting SSFS status bits", "SPI", 3); 
            ResetSpiCycleStatusRegisters();

            Logger.Write("Opcode issued successfully successful", "SPI", 3);            
            return retVal;
        }
        
       
        /// <summary>
        /// Picks the sequencing path by PCH family and always asks for the 3-byte ID. readAddress
        /// selects which flash component answers: 0 for component 0, or the base from
        /// GetBaseAddressOfSecondFlashComponent for component 1.
        /// </summary>
        private byte[] IssueJedecIdOpcode(UInt32 readAddress)
        {            
            if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
            {                
                return this.IssueOpcodeHardwareSequencing(readAddress, SpiHardwareAccessor.JEDEC_ID_OPCODE_RESPONSE_SIZE_BYTES, JEDEC_ID_OPCODE_HW_SEQ);                
            }
            else
            {                        
                return this.IssueOpcodeSoftwareSequencing(readAddress, SpiHardwareAccessor.JEDEC_ID_OPCODE_RESPONSE_SIZE_BYTES, JEDEC_ID_OPCODE, JEDEC_ID_OPCODE_TYPE);
            }
        }

        /// <summary>
        /// Dispatches the same way as IssueJedecIdOpcode. numOfBytesToRead must be between 1 and
        /// 64, since larger reads are split up by ReadSfdp.
        /// </summary>
        private byte[] IssueReadSfdpOpcode(UInt32 sfdpReadAddress, byte numOfBytesToRead)
        {            
            if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
            {               
                return this.IssueOpcodeHardwareSequencing(sfdpReadAddress, numOfBytesToRead, SpiHardwareAccessor.SFDP_OPCODE_HW_SEQ);                
            }
            else
            {                        
                return this.IssueOpcodeSoftwareSequencing(sfdpReadAddress, numOfBytesToRead, SFDP_OPCODE, SFDP_OPCODE_TYPE);
            }            
        }

        /// <summary>
        /// Splits a request into 64-byte cycles plus one shorter cycle for the remainder, moving
        /// the address forward 64 bytes after each full read. For example, 200 bytes gives three
        /// 64-byte reads at offsets 0, 64 and 128, then 8 bytes at offset 192. A request of 0
        /// issues no cycles and returns an empty array.
        /// </summary>
        private byte[] ReadSfdp(UInt32 sfdpReadAddress, UInt32 numOfBytesToRead)
        {            
            List<byte> retVal = new List<byte>();
            UInt32 readAddr = sfdpReadAddress;            
            UInt32 numFullReads = (UInt32)Math.Floor((double)(numOfBytesToRead / SpiHardwareAccessor.MAX_SPI_READ_SIZE_IN_BYTES ));
            
            Logger.Write(string.Format("Read Addr:{0} Bytes to read:{1} 64 byte reads:{2}", sfdpReadAddress, numOfBytesToRead, numFullReads), "SPI", 3);
            for (int i = 0; i < numFullReads; i++)
            {
                byte[] data = this.IssueReadSfdpOpcode(readAddr, (byte)SpiHardwareAccessor.MAX_SPI_READ_SIZE_IN_BYTES);
                retVal.AddRange(data);
                readAddr += SpiHardwareAccessor.MAX_SPI_READ_SIZE_IN_BYTES;
            }

            // The remainder is always below 64, so the byte cast cannot overflow.
            byte bytesLeftToRead = (byte)(numOfBytesToRead % SpiHardwareAccessor.MAX_SPI_READ_SIZE_IN_BYTES);
            Logger.Write(string.Format("Remaining bytes to read {0}", bytesLeftToRead), "SPI", 3);
            if (bytesLeftToRead != 0)
            {                
                byte[] data = this.IssueReadSfdpOpcode(readAddr, bytesLeftToRead);
                retVal.AddRange(data);
            }
           
            return retVal.ToArray();
        }

        /// <summary>
        /// Takes three passes. The first reads the 16-byte header block to check the signature and
        /// get the header count. The second re-reads the block with every 8-byte parameter header
        /// included. The third reads from the start address to the end of the table with the
        /// highest pointer.
        /// </summary>
        private byte[] GetSfdpRegion(UInt32 sfdpStartAddr)
        {
            //Read SFDP revision data
            byte[] sfdp_Table = ReadSfdp(sfdpStartAddr, 16);

            // BitConverter needs at least 4 bytes, which the 16-byte read above always supplies.
            if (!SpiHardwareAccessor.IsValidSfdpTable(sfdp_Table))
            {
                throw new DetectionException("Invalid SFDP Table Signature.");
            }

            //Byte 6 Number of Bytes Per Parameter Header:  Contains n where n + 1 equals the number of Parameter
            //Headers present in the SFDP.
            byte numParamHeaders = sfdp_Table[6];
            
            //Every 8 bytes past the first header are reserved for additional parameter headers
            if (numParamHeaders > 0)
            {
                // With n stored at byte 6, there are n + 1 headers. For example, n = 2 gives 16 +
                // 16 = 32 bytes: the 8-byte SFDP header plus three 8-byte parameter headers.
                UInt32 numBytesToRead = 16 + (8 * (uint)numParamHeaders);
                sfdp_Table = ReadSfdp(sfdpStartAddr, numBytesToRead);                
            }

            //Loop through all parameter header tables and store into a collection
            //Key: 0xXXXX16 Parameter Table Pointer is contained in this parameter header. It is a byte address in the mapped serial flash device.
            //Value: 0xXXXX16 Parameter Length: This field indicates the length of the Parameter Table, in 4-byte words.
            Dictionary<UInt32, UInt32> parameterHeaders = new Dictionary<UInt32, UInt32>();
            // The first parameter header starts at byte 8. Its length in dwords is at byte 11, and
            // its 24-bit table pointer is at bytes 12-14. Each later header sits 8 bytes further
            // on.
            uint paramAddressIndex = 12;
            uint paramLengthIndex = 11;            
            // A zero byte is appended as the top byte, so on a little-endian host byte 12 ends up
            // as the lowest byte of the pointer.
            UInt32 tablePointer = BitConverter.ToUInt32(new byte[] { sfdp_Table[paramAddressIndex], sfdp_Table[paramAddressIndex + 1], sfdp_Table[paramAddressIndex + 2], 0 }, 0);
            byte paramLength = sfdp_Table[paramLengthIndex];
            // Dictionary.Add throws ArgumentException if two headers give the same table pointer.
            parameterHeaders.Add(tablePointer, paramLength);
            for (int i = 0; i < numParamHeaders; i++)
            {                
                paramAddressIndex += 8;
                paramLengthIndex += 8;
                tablePointer = BitConverter.ToUInt32(new byte[] { sfdp_Table[paramAddressIndex], sfdp_Table[paramAddressIndex + 1], sfdp_Table[paramAddressIndex + 2], 0 }, 0);
                paramLength = sfdp_Table[paramLengthIndex];
                // The loop runs n more times. Together with the first header above, that covers
                // all n + 1 headers.
                parameterHeaders.Add(tablePointer, paramLength);
            }
                        
            //Get Highest address
            UInt32 largestOffset = parameterHeaders.Keys.Max();

            //Get the Parameter Table Length associated with the highest address and converts it to Bytes
            UInt32 largestOffsetTableLength = parameterHeaders[largestOffset] * 4;

            //Add the Parameterblock pointer (in bytes) with the Parameter Table Length (in bytes) to get end of file
            UInt32 fileByteLength = largestOffset + largestOffsetTableLength;

            //Read the entire sfdp region
            sfdp_Table = ReadSfdp(sfdpStartAddr, fileByteLength);

            // The end offset is the highest pointer plus that table's length × 4. For example,
            // pointer 0x30 with length 9 gives 0x30 + 36 = 84 bytes, all read relative to
            // sfdpStartAddr.
            return sfdp_Table.ToArray();           
        }

        
        /// <summary>
        /// Selects section 0, dword 1, through FDOC, then returns the raw FDOD value. The write
        /// must come before the read.
        /// </summary>
        private UInt32 GetFlMap0Register()
        {          
        FdocRegister fdocReg = _pch.GetFdocRegister();
            fdocReg.FDSS = 0;
            fdocReg.FDSI = DW_OFFSET_FLMAP0;
            _pch.WriteFdocRegister(fdocReg);
   
            return _pch.GetFdodRegister().RegisterValue;
        }

        /// <summary>
        /// Same as GetFlMap0Register, but selects dword 2 of section 0.
        /// </summary>
        private UInt32 GetFlMap1Register()
        {
            FdocRegister fdocReg = _pch.GetFdocRegister();
            fdocReg.FDSS = 0;
            fdocReg.FDSI = DW_OFFSET_FLMAP1;
            _pch.WriteFdocRegister(fdocReg);
                     
            return _pch.GetFdodRegister().RegisterValue;
        }

        /// <summary>
        /// The base fields count in 16-byte units. A field of 0x03 gives byte offset 0x30. The
        /// UInt16 result is used only for size differences in the dump methods.
        /// </summary>
        private UInt16 GetFlashComponentBaseAddress()
        {                   
            return (UInt16)(new FlMap0Register(this.GetFlMap0Register()).FlashComponentBaseAddress * 0x10);
        }

        private UInt16 GetFlashMasterBaseAddress()
        {
            return (UInt16)(new FlMap1Register(this.GetFlMap1Register()).FlashMasterBaseAddress * 0x10);
        }

        private UInt16 GetFlashPCHStrapBaseAddress()
        {
            return (UInt16)(new FlMap1Register(this.GetFlMap1Register()).FlashPCHStrapBaseAddress * 0x10);
        }

        private UInt16 GetFlashRegionBaseAddress()
        {           
            return (UInt16)(new FlMap0Register(this.GetFlMap0Register()).FlashRegionBaseAddress * 0x10);
        }
        
        /// <summary>
        /// Selects section Fdss once, then for each dword index writes FDSI and reads FDOD. Each
        /// 32-bit value is appended in BitConverter byte order, and the list is cut down to
        /// bytesToRead. A size of zero or less, including a negative difference of base addresses
        /// from a caller, throws DetectionException.
        /// </summary>
        private byte[] ReadFlashDescriptor(byte Fdss, int bytesToRead)
        {
            if (bytesToRead <= 0)
            {
                string errorMsg = string.Format("Flash descriptor read amount must be greater than 0 bytes");
                Logger.Write(errorMsg, "SPI", 3);
                throw new Common.Exceptions.DetectionException(errorMsg);                
            }

            //Reading from flash desc
            double numFdodReadsRequired = Math.Ceiling((double)(bytesToRead / 4));
            
            FdocRegister fdocReg = _pch.GetFdocRegister();
            fdocReg.FDSS = Fdss;
            this._pch.WriteFdocRegister(fdocReg);

            List<byte> flashDescriptor = new List<byte>();
            for (uint i = 0; i < numFdodReadsRequired; i++)
            {
                fdocReg = _pch.GetFdocRegister();
                // FDSI is set again on each pass because FDOD returns only the currently selected
                // dword.
                fdocReg.FDSI = i;
                _pch.WriteFdocRegister(fdocReg);                                
                UInt32 flashDescData = _pch.GetFdodRegister().RegisterValue;
                Logger.Write("SpiHardwareAccessor.cs file,Descriptor Map data:  " + flashDescData);
                flashDescriptor.AddRange(BitConverter.GetBytes(flashDescData));
            }

            flashDescriptor = flashDescriptor.GetRange(0, bytesToRead);
            return flashDescriptor.ToArray();              
     }

        /// <summary>
        /// Component 0's SFDP region always starts at flash address 0. A second region is added
        /// only when FLMAP0 reports more than one component; that field counts components minus
        /// one. Each base address is then parsed by GetSfdpRegion.
        /// </summary>
        public List<byte[]> GetAllSfdpRegions(IPch currentPch)
        {                        
            Initialize(currentPch);

            //Add SFDP region base addresses to list. Component 0 base address is always 0
            List<byte[]> sfdpRegions = new List<byte[]>();
            List<UInt32> sfdpRegionBaseAddrs = new List<UInt32>() { 0 };

            //Flash Map 0 register is required to get number of flash components
            FdocRegister fdocReg = _pch.GetFdocRegister();
            fdocReg.FDSS = 0;
            fdocReg.FDSI = DW_OFFSET_FLMAP0;
            _pch.WriteFdocRegister(fdocReg);
            FlMap0Register flmap0Reg = new FlMap0Register(this.GetFlMap0Register());
            
            Logger.Write(string.Format("FLMAP0 Number of components:{0}", flmap0Reg.NumberOfComponents), "SPI", 3);
            if (flmap0Reg.NumberOfComponents > 0)
            {                
                sfdpRegionBaseAddrs.Add(this.GetBaseAddressOfSecondFlashComponent());
            }
            
            Logger.Write(string.Format("Total SFDP region addresses located: {0}", sfdpRegionBaseAddrs.Count()), "SPI", 3);
            foreach(UInt32 addr in sfdpRegionBaseAddrs)
            {
                sfdpRegions.Add(GetSfdpRegion(addr));
            }

            return sfdpRegions;
        }

        /// <summary>
        /// Section size is the distance from the component base to the next section, the region
        /// base. For example, 0x30 and 0x40 give 16 bytes, read from descriptor section 1.
        /// </summary>
        public byte[] DumpFlashComponentSection(IPch currentPch) {            
            Initialize(currentPch);

            UInt16 Fla_Comp_BaseAdd = this.GetFlashComponentBaseAddress();
            int bytesInComponentSection = this.GetFlashRegionBaseAddress() - Fla_Comp_BaseAdd;

            Logger.Write("DumpFlashComponentSection  :" );                       
            return ReadFlashDescriptor(0x1, bytesInComponentSection);
        }

        /// <summary>
        /// The master section runs up to the PCH strap base and is read from descriptor section 3.
        /// </summary>
        public byte[] DumpFlashMasterSection(IPch currentPch) {            
            Initialize(currentPch);

            UInt16 Fla_Mstr_BaseAdd = this.GetFlashMasterBaseAddress();
            int bytestInMasterSection = this.GetFlashPCHStrapBaseAddress() - Fla_Mstr_BaseAdd;

            Logger.Write("DumpFlashMasterSection  :");
            return ReadFlashDescriptor(0x3, bytestInMasterSection);
        }

        /// <summary>
        /// The region section runs up to the master base and is read from descriptor section 2.
        /// </summary>
        public byte[] DumpFlashRegionSection(IPch currentPch) {            
            Initialize(currentPch);

            UInt16 Fla_Mstr_BaseAdd = this.GetFlashMasterBaseAddress();            
            UInt16 Fla_Reg_BaseAdd = this.GetFlashRegionBaseAddress();
            int bytesInRegionSection = Fla_Mstr_BaseAdd - Fla_Reg_BaseAdd;

            Logger.Write("DumpFlashRegionSection  :");
            return ReadFlashDescriptor(0x2, bytesInRegionSection);
        }
       
        /// <summary>
        /// For example, a component base of 0x30 gives 0x20 = 32 bytes, read from section 0.
        /// </summary>
        public byte[] DumpDescriptorMapSection(IPch currentPch) {
            Initialize(currentPch);

            int bytesInSpiDescriptorMap = this.GetFlashComponentBaseAddress() - 0x10; //16 bytes of length and the start of flash component          
            
            Logger.Write("DumpDescriptorMapSection  :" );
            return ReadFlashDescriptor(0x00, bytesInSpiDescriptorMap);
        }

        /// <summary>
        /// FLMAP0 stores the count minus one, so a field of 0 means one component and 1 means two.
        /// </summary>
        public byte GetNumberOfFlashComponents(IPch currentPch) {
            Initialize(currentPch);
            return (byte)(new FlMap0Register(this.GetFlMap0Register()).NumberOfComponents + 1);
        }

        /// <summary>
        /// Scans every OPMENU slot without stopping at the first match, so the last matching index
        /// is returned. It returns INVALID_OPCODE_INDEX (-1) if the opcode is absent.
        /// </summary>
        public static int GetOpcodeIndex(OpmenuRegister opmenuReg, byte opcode)
        {     
            byte[] opcodes = opmenuReg.GetAllOpCodes();

            int opcodeIndex = SpiHardwareAccessor.INVALID_OPCODE_INDEX;
            for(int i = 0; i < opcodes.Length; i++)
            {
                if(opcodes[i] == opcode)
                {
                    opcodeIndex = i;
                }
            }

            return opcodeIndex;
        }
        
        /// <summary>
        /// Throws if the array is shorter than 4 bytes. Any other signature mismatch is logged and
        /// returns false rather than throwing.
        /// </summary>
        public static bool IsValidSfdpTable(byte[] sfdpTable)
        {
            UInt32 sfdpTableSignature = BitConverter.ToUInt32(sfdpTable, 0);            
            if (sfdpTableSignature != SFDP_SIGNATURE)
            {
                Logger.Write(string.Format("Invalid SFDP table signature detected. Detected Value:0x{0:X} Expected:0x{1:X}",
                                            sfdpTableSignature, SpiHardwareAccessor.SFDP_SIGNATURE), "SPI", 3);
                return false;
            }

            Logger.Write("SFDP table signature is valid", "SPI", 3);
            return true;
        }
        
        /// <summary>
        /// Returns one 3-byte ID per component, in order. Component 0 is always queried at address
        /// 0. Component 1 is queried only when there are two components, at the base address
        /// derived from component 0's density. GetNumberOfFlashComponents calls Initialize again,
        /// which does nothing here because the instance is already initialized.
        /// </summary>
        public List<byte[]> IssueJedecIdOpcodeAllDevices(IPch currentPch)
        {
            Initialize(currentPch);

            List<byte[]> jedecIds = new List<byte[]>();
            byte numComponents = this.GetNumberOfFlashComponents(currentPch);

            //Get JEDEC ID of first device           
            jedecIds.Add(this.IssueJedecIdOpcode(0x0));
            
            //Check if there is a second device
            if (numComponents > 1)
            {
                UInt32 comp1_Base_Add = this.GetBaseAddressOfSecondFlashComponent();
                jedecIds.Add(this.IssueJedecIdOpcode(comp1_Base_Add));
            }
            
            return jedecIds;
        }        
    }
}
