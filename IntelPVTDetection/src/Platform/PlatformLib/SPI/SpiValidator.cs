/*
 * Checks the SPI flash controller's opcode settings against fixed opcode lists and against opcodes
 * read from the flash's SFDP tables. GetDeviceSpecificHssOpCodesViaSfdp is the shared parser: it
 * pulls opcodes from the basic parameter table of each SFDP table into a dictionary keyed by the
 * tag strings. GetOpcodeFromSfdp and IsOpmenuRegisterSafelyConfigured both read SFDP data through
 * DetectionEngine.SpiFlashApi.GetSfdpData and feed it to that parser. When parsing fails they fall
 * back to FourkSubsectorEraseOpcode or to DeviceSpecificHssDefaultOpcodes. The OPMENU register is
 * read through PchFactory.GetPch() on every check, and most failed checks are logged and thrown as
 * TestFailureException rather than returned as false.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver;
using Intel.PVT.Detection.Driver.Interface;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intel.PVT.Detection.Platform.PlatformLib.SPI
{
    /// <summary>
    /// This class is used to check the SPI security requirements
    /// </summary>
    public class SpiValidator
    {
        /// <summary>
        /// Page program opcode.
        /// </summary>
        public static readonly byte PageProgramOpcode = (byte)0x02;

        /// <summary>
        /// 4K subsector erase opcode
        /// </summary>
        public static readonly byte FourkSubsectorEraseOpcode = 0x20;

        /// <summary>
        /// QPI opcode
        /// </summary>
        public static readonly byte QpiOpcode = 0x35;

        /// <summary>
        /// Opcode value that excludes the 4K subsector erase opcodes read from SFDP.
        /// </summary>
        public static readonly byte FourkSubsectorOpcodeExclude = 0xFF;

        /// <summary>
        /// These opcodes are checked in two ways: none of them may appear in OPMENU
        /// (IsOpmenuRegisterSafelyConfigured), and all seven must appear in the flash
        /// invalid-instructions record (IsInvalidOpCodesRecordValid).
        /// </summary>
        private static readonly List<byte> InvalidOpCodes = new List<byte> { 0x21, 0x42, 0x60, 0xAD, 0xB9, 0xC4, 0xC7 };
        /// <summary>
        /// If any OPMENU byte matches this list or one of the next two,
        /// IsOpmenuRegisterSafelyConfigured throws.
        /// </summary>
        private static readonly List<byte> UnsafeBiosEnabledOpCodes = new List<byte>{0x12, 0x17, 0x32, 0x34, 0x36, 0x38, 0x55,
            0x68, 0x77, 0x81, 0xA2, 0xA3, 0xA6, 0xB1, 0xC2, 0xC5, 0xC9, 0xCA, 0xD2, 0xD3, 0xD7, 0xE1, 0xE3, 0xE4, 0xE5, 0xE8, 0xE9};
        private static readonly List<byte> HardwareSequencingSupportedOpCodes = new List<byte> { 0x0B, 0x3B };
        /// <summary>
        /// Used in place of the SFDP-derived opcodes whenever reading or parsing the SFDP data
        /// throws.
        /// </summary>
        private static readonly List<byte> DeviceSpecificHssDefaultOpcodes = new List<byte> { 0xBB, 0x6B, 0xEB };

        #region variables
        /// <summary>
        /// 4kByte Erase Opcode Tag Name.
        /// </summary>
        public static readonly string FourKiloByteEraseTag = "FourKiloByteEraseOpcode";

        /// <summary>
        /// Dual IO Fast Read Opcode Tag Name.
        /// </summary>
        public static readonly string DualIoFastReadTag = "DualIoFastReadOpcode";

        /// <summary>
        /// Quad Output Fast Read Opcode Tag Name.
        /// </summary>
        public static readonly string QuadOutputFastReadTag = "QuadOutputFastReadOpcode";

        /// <summary>
        /// Quad IO Fast Read Opcode Tag Name.
        /// </summary>
        public static readonly string QuadIoFastReadTag = "QuadIoFastReadOpcode";

        /// <summary>
        /// x1x1x1 Fast Read Opcode Tag Name.
        /// </summary>
        public static readonly string FastRead222Tag = "FastRead222Opcode";

        #endregion

        /// <summary>
        /// Get manufacture specific opcodes using sfdp table.
        /// </summary>
        /// <param name="sfdpTables">List of SFDP Tables(s)</param>
        /// <returns>Dictionary of opcodes and tags.</returns>
        private static Dictionary<string, HashSet<byte>> GetDeviceSpecificHssOpCodesViaSfdp(List<byte[]> sfdpTables)
        {
            // Every table is checked before any parsing begins, so one empty table fails the whole
            // call and no partial dictionary is built.
            foreach (byte[] table in sfdpTables)
            {
                if (table.Length == 0)
                {
                    throw new DetectionException("Zero length SFDP table detected");
                }
            }

            // All five keys are present even when the list holds no tables, so callers can index
            // by tag. The HashSet keeps a single copy when several tables report the same opcode.
            Dictionary<string, HashSet<byte>> opcodeDictionary = new Dictionary<string, HashSet<byte>>();
            opcodeDictionary.Add(FourKiloByteEraseTag, new HashSet<byte>());
            opcodeDictionary.Add(DualIoFastReadTag, new HashSet<byte>());
            opcodeDictionary.Add(QuadOutputFastReadTag, new HashSet<byte>());
            opcodeDictionary.Add(QuadIoFastReadTag, new HashSet<byte>());
            opcodeDictionary.Add(FastRead222Tag, new HashSet<byte>());

            foreach (byte[] sfdpTable in sfdpTables)
            {
                // Calculate the Basic Flash Parameter offset.

                uint basicFlashParmTableAddress = BitConverter.ToUInt32(new byte[4] { sfdpTable[12], sfdpTable[13], sfdpTable[14], 0 }, 0);

                // The parameter table pointer is the three bytes at 12 to 14, taken as
                // little-endian with a zero high byte. For example, bytes 0x30, 0x00, 0x00 give
                // pointer 0x30. The 4K erase opcode is then read at 0x31, quad IO at 0x39, quad
                // output at 0x3B and dual IO at 0x3F.
                uint fourKiloByteEraseOpcodeLocation = basicFlashParmTableAddress + 1;
                uint dualIoFastReadOpcodeLocation = basicFlashParmTableAddress + 12 + 3;
                uint quadOutputFastReadOpcodeLocation = basicFlashParmTableAddress + 8 + 3;
                uint quadIoFastReadOpcodeLocation = basicFlashParmTableAddress + 8 + 1;

                // These indexes are not bounds-checked. A table too short for the offsets its
                // pointer gives throws IndexOutOfRangeException, which
                // IsOpmenuRegisterSafelyConfigured catches as a generic Exception.
                opcodeDictionary[FourKiloByteEraseTag].Add(sfdpTable[fourKiloByteEraseOpcodeLocation]);
                opcodeDictionary[DualIoFastReadTag].Add(sfdpTable[dualIoFastReadOpcodeLocation]);
                opcodeDictionary[QuadOutputFastReadTag].Add(sfdpTable[quadOutputFastReadOpcodeLocation]);
                opcodeDictionary[QuadIoFastReadTag].Add(sfdpTable[quadIoFastReadOpcodeLocation]);

                // x1x1x1 Fast Read
                uint fastRead222Opcode = basicFlashParmTableAddress + 16;
                // With pointer 0x30, bit 0 of byte 0x40 decides whether the opcode at 0x47 is
                // added. When the bit is clear, the FastRead222Tag set gets nothing from that
                // table.
                if ((sfdpTable[fastRead222Opcode] & 1) == 1)//Bit 0 -> Support of the x1x1x1 Fast Read instruction
                {
                    uint fastRead222Location = basicFlashParmTableAddress + 20 + 3;
                    opcodeDictionary[FastRead222Tag].Add(sfdpTable[fastRead222Location]);
                }

            }
            return opcodeDictionary;
        }

        /// <summary>
        /// Gets the opcode from SFDP table, using the tag name as the opcode identifier.
        /// </summary>
        /// <param name="opcodeTag">Tag name.</param>
        /// <returns>Opcode.</returns>
        public static byte[] GetOpcodeFromSfdp(string opcodeTag)
        {
            Intel.PVT.Detection.SPI.Instance.GetSpibarAddress();
            Dictionary<string, HashSet<byte>> hssOpcodes = GetDeviceSpecificHssOpCodesViaSfdp(DetectionEngine.SpiFlashApi.GetSfdpData(PchFactory.GetPch()));
            // Returns null when the tag is unknown or when its set contains 0xFF, even if other
            // tables supplied usable opcodes. Otherwise it returns every distinct opcode from the
            // set as an array.
            if (hssOpcodes.ContainsKey(opcodeTag))
            {
                HashSet<byte> temp = hssOpcodes[opcodeTag];
                if (!temp.ToArray().Contains(FourkSubsectorOpcodeExclude))
                {
                    return temp.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the Opmenu register for the given bar address
        /// </summary>
        /// <param name="baseAddr">The spi bar address</param>
        /// <returns>The opmenu register</returns>
        public static OpmenuRegister GetOpMenuRegister(ulong baseAddr)
        {
            return PchFactory.GetPch().GetOpMenuRegister(baseAddr);
        }

        /// <summary>
        /// Checks the OpMenu Register value to make sure the 4k erase Opcode is not set.
        /// This is used by the AllowVscCommandsInBios test.
        /// </summary>
        /// <param name="baseAddr">bar address of the spi controller</param>
        public static bool CheckOpmenuRegisterForFourKEraseOpcode(ulong baseAddr)
        {
            List<byte> opcodesToCheck = new List<byte>();

            // Get the 4K subsector erase opcode from SFDP.
            try
            {
                // A null result makes AddRange throw ArgumentNullException. The second catch turns
                // that into the generic FourkSubsectorEraseOpcode, just as a TestFailureException
                // from reading SFDP is handled.
                byte[] fourKiloByteErase = GetOpcodeFromSfdp(FourKiloByteEraseTag);

                // Get the media specific opcode from SFDP.
                opcodesToCheck.AddRange(fourKiloByteErase);
            }
            catch (TestFailureException)
            {
                // Fall back to generic opcode if SFDP is not available for the media used.
                opcodesToCheck.Add(FourkSubsectorEraseOpcode);
            }
            catch (ArgumentNullException)
            {
                // Fall back to generic opcode if SFDP is not available for the media used.
                opcodesToCheck.Add(FourkSubsectorEraseOpcode);
            }
            catch (Exception e)
            {
                // Missing, empty or short SFDP data also falls back to the generic opcode.
                if (!(e is NullReferenceException || e is DetectionException || e is IndexOutOfRangeException))
                {
                    throw;
                }
                opcodesToCheck.Add(FourkSubsectorEraseOpcode);
            }
            // True means at least one of the candidate 4K erase opcodes sits in an OPMENU slot.
            return CheckOpmenuForOpcodes(opcodesToCheck, baseAddr);
        }

        /// <summary>
        /// Checks if any of the given opcodes are present in OpMenu
        /// </summary>
        /// <param name="opcodes">opcodes that needs to be checked</param>
        /// <param name="baseAddr">bar address of the spi controller</param>
        /// <returns>true if given any opcode is present in OpMenu, otherwise false</returns>
        public static bool CheckOpmenuForOpcodes(List<byte> opcodes, ulong baseAddr)
        {
            // Stops at the first opcode found, and returns false for an empty list. Each opcode
            // reads the register again through GetOpMenuRegister.
            foreach (byte opcode in opcodes)
            {
                if (CheckOpmenuForOpcode(opcode, baseAddr))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the given opcode is present in OpMenu
        /// </summary>
        /// <param name="targetOpcode">opcode that needs to be checked</param>
        /// <param name="baseAddr">bar address of the spi controller</param>
        /// <returns>true if given opcode is present in OpMenu, otherwise false</returns>
        public static bool CheckOpmenuForOpcode(byte targetOpcode, ulong baseAddr)
        {
            // A result of -1 from GetOpcodeIndex means the opcode is in no OPMENU slot.
            if (SpiHardwareAccessor.GetOpcodeIndex(GetOpMenuRegister(baseAddr), targetOpcode) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if HSS OpCodes are present in OPMENU Register.
        /// </summary>
        /// <returns>True if HSS OpCodes are present.</returns>
        public static bool IsOpmenuRegisterSafelyConfigured(ulong baseAddress)
        {
            PchFactory.GetPch().GetSpibarAddress();

            // Every byte of the register value is treated as one opcode slot. The same bytes are
            // also joined as space-separated two-digit hex for the failure message.
            byte[] outputBytes = BitConverter.GetBytes(GetOpMenuRegister(baseAddress).RegisterValue);

            string outputString = string.Empty;
            foreach (byte b in outputBytes) outputString = outputString + string.Format("{0:X2}", b) + " ";

            List<byte> deviceSpecificHssOpCodes = new List<byte>();

            try
            {
                // The 4K erase set is dropped, so an SFDP-reported 4K erase opcode in OPMENU does
                // not fail this check. CheckOpmenuRegisterForFourKEraseOpcode looks for those
                // opcodes separately.
                Dictionary<string, HashSet<byte>> hssOpCodesDictionary = GetDeviceSpecificHssOpCodesViaSfdp(DetectionEngine.SpiFlashApi.GetSfdpData(PchFactory.GetPch()));

                // Remove the 4K erase opcodes.
                hssOpCodesDictionary.Remove(FourKiloByteEraseTag);

                foreach (HashSet<byte> opcodeList in hssOpCodesDictionary.Values)
                {
                    deviceSpecificHssOpCodes.AddRange(opcodeList);
                }
            }
            catch (Exception e)
            {
                // Any exception here, such as a null table list, an empty table or a short table,
                // is logged at Error severity. The register check below still runs, using the
                // default opcodes.
                Logger.Write(string.Format("Attempt to discover HSS Opcodes via SFDP failed. Using default HSS opcode values. Error : {0}", e.Message), "SPI", (int)EventLogSeverity.Error);
                deviceSpecificHssOpCodes = DeviceSpecificHssDefaultOpcodes;
            }

            // Each register byte is tested against all four lists, and the first match is logged
            // and thrown. The method therefore never returns false: it returns true only when no
            // byte matches.
            foreach (byte opCode in outputBytes)
            {
                if (InvalidOpCodes.Contains(opCode) || HardwareSequencingSupportedOpCodes.Contains(opCode)
                    || UnsafeBiosEnabledOpCodes.Contains(opCode) || deviceSpecificHssOpCodes.Contains(opCode))
                {
                    string testStatus = string.Format("OPMENU register contained disallowed Op-Code: {0:X2}. OPMENU Register Op-codes: " + outputString, opCode);
                    Logger.Write(testStatus, "SPI", (int)EventLogSeverity.Error);
                    throw new TestFailureException(testStatus);
                }
            }
            return true;

        }

        /// <summary>
        /// Checks if required opcodes are present in Flash Invalid Instructions Record.
        /// </summary>
        /// <returns>True if required opcodes are present in Flash Invalid Instructions Record.</returns>
        public static bool IsInvalidOpCodesRecordValid()
        {
            Intel.PVT.Detection.SPI.Instance.GetSpibarAddress();

            byte[] response = DetectionEngine.SpiFlashApi.GetSpiComponentSection(PchFactory.GetPch());

            List<byte> invalidOpCodeRecord = new List<byte>();
            invalidOpCodeRecord.AddRange(response);

            // Keeps bytes 4 to 11 of the component section. A response shorter than 12 bytes makes
            // GetRange throw ArgumentException.
            invalidOpCodeRecord = invalidOpCodeRecord.GetRange(4, 8);

            // Each of the seven required opcodes must appear somewhere among those eight bytes, in
            // any order. The first one missing is reported together with a hex dump of the record.
            foreach (byte invalidOpCode in InvalidOpCodes)
            {
                if (!invalidOpCodeRecord.Contains(invalidOpCode))
                {
                    string invalidOpCodeRecordOutput = string.Empty;
                    foreach (byte b in invalidOpCodeRecord) invalidOpCodeRecordOutput = invalidOpCodeRecordOutput + string.Format("{0:X2}", b) + " ";
                    string testStatus = string.Format("Flash Invalid Instructions Record was missing required disallowed Op-Code: {0:X2}. Flash Invalid Instructions Op-codes: " + invalidOpCodeRecordOutput, invalidOpCode);

                    Logger.Write(testStatus, "SPI", (int)EventLogSeverity.Error);
                    throw new TestFailureException(testStatus);

                }
            }
            return true;
        }

        /// <summary>
        /// Checks if Spi device supports SFDP Op-codes.
        /// </summary>
        /// <returns>True if Spi device supports SFDP Op-codes.</returns>
        public static bool IsSfdpReadSupported()
        {
            // Unlike the other checks, this one uses the GetOpMenuRegister overload that takes no
            // base address. It reports whether 0x5A occupies any OPMENU slot.
            if (SpiHardwareAccessor.GetOpcodeIndex(PchFactory.GetPch().GetOpMenuRegister(), 0x5A) == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks RPMC Op-code is available or not using SFDP table.
        /// </summary>
        /// <returns>true if Spi device supports RPMC Op-code.</returns>
        public static bool IsRpmcSupported()
        {
            Intel.PVT.Detection.SPI.Instance.GetSpibarAddress();
            var sfdpData = DetectionEngine.SpiFlashApi.GetSfdpData(PchFactory.GetPch());
            // Null SFDP data skips the scan and gives false.
            if (sfdpData != null)
            {
                foreach (byte[] table in sfdpData)
                {
                    // Byte 6 sets how many 8-byte headers are scanned. Header i is tested at bytes
                    // 16+8i and 19+8i, so for i = 1 that means bytes 24 and 27. The first header
                    // holding 0x03 and 0x02 there returns true. These indexes are not
                    // bounds-checked.
                    byte numParamaters = table[6];
                    uint offSetLoc = 16; // 16 offset is pointed to the locations where the indexes are saved.
                    uint loc = 19; // 19 offset is points to the first Instruction block )
                    // Parse all blocks for checking RMPC support.
                    for (int i = 0; i < numParamaters; i++)
                    {
                        byte temp = table[loc];

                        if (table[offSetLoc] == 0x03 && temp == 0x02)
                        {
                            return true;
                        }

                        offSetLoc += 8;
                        loc += 8;
                    }
                }
            }

            return false;
        }
    }
}
