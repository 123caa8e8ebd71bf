/*
 * Collects the machine's ACPI tables for the detection code through one shared instance. On
 * construction, old dump files are deleted and the registry under HARDWARE\ACPI is walked. There
 * the FADT is parsed into a table object, the DSDT is only written to DSDT.dat for namespace
 * parsing, and the RSDT is parsed so its entries become a map from signature to physical
 * addresses. The mapped addresses are later read through the driver, either one signature at a
 * time by GetTable or all at once by GetAllTables. GetAllTables also dumps the SSDTs and builds
 * the namespace file. After that one full pass, GetTable answers from the cached list instead of
 * reading memory again, except for SSDTs, which are still read from memory.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.IO;

    using Intel.PVT.Common.Exceptions;
    using Intel.PVT.Detection.Platform.PlatformLib.Acpi;

    using Microsoft.Win32;
    using Microsoft.Practices.EnterpriseLibrary.Logging;

    using Intel.PVT.Common;
    using Intel.PVT.Detection.Driver.DriverLib;

    public class ACPIRegistryTables : IAcpiApi
    {
        #region Fields

        private const string THIS_MODULE = "ACPIRegistryTables";
        private const string ACPI_REGKEY_NAME = @"HARDWARE\ACPI\";
        private const string SSDT_TABLE_NAME = "SSDT";
        private const string DSDT_TABLE_NAME = "DSDT";
        private const string RSDT_TABLE_NAME = "RSDT";
        private const string FADT_TABLE_NAME = "FADT";
        /// <summary>
        /// Size of the standard header that comes before any table body. It equals the marshaled
        /// size of ACPITableHeader (4+4+1+1+6+8+4+4+4 = 36), and RSDT entries start right after it.
        /// </summary>
        private const int ACPI_TABLE_HEADER_LEN = 36;
        private const int ACPI_TABLE_SIGNATURE_LEN = 4;
        private const int ACPI_TABLE_OEM_ID_LEN = 6;
        private const int ACPI_TABLE_OEMTABLE_ID_LEN = 8;
        private const int ACPI_TABLE_CREATOR_ID_LEN = 4;
        public const int MAX_ACPI_TABLE_LEN = 131072; // 128 K

        /// <summary>
        /// Built the first time the type is used, so the registry work in the constructor runs only
        /// once. A DetectionException thrown there reaches callers wrapped in a
        /// TypeInitializationException.
        /// </summary>
        private static readonly ACPIRegistryTables _instance = new ACPIRegistryTables();
        private readonly IDriverLibAPI _driverLib = ManagedDriverLib.Instance;
        /// <summary>
        /// Filled only from the RSDT entries. One signature can map to several addresses, as with
        /// multiple SSDTs, and a signature with no usable entry has no key at all.
        /// </summary>
        private readonly Dictionary<string, List<UInt64>> _acpiSignatureAndPhysicalAddress = new Dictionary<string, List<UInt64>>();
        /// <summary>
        /// Holds parsed tables: the FADT from the registry, the RSDT itself, and, after
        /// GetAllTables, every mapped table whose name does not contain SSDT.
        /// </summary>
        private readonly List<AcpiTable> _acpiTables = new List<AcpiTable>();

        /// <summary>
        /// Holds AcpiNamespaceParser.Table entries for each dumped .dat file (the DSDT from the
        /// constructor, the SSDTs from the full pass) and is handed to CreateNamespaceFile.
        /// </summary>
        private readonly ArrayList _tableInfoList = new ArrayList();

        /// <summary>
        /// Set only at the end of the full pass; it switches GetTable from physical memory reads to
        /// filtering _acpiTables (SSDT excepted).
        /// </summary>
        private bool _allTableRetrieved;


        #endregion // Fields 

        #region Methods and Functions

        /// <summary>
        /// Old dumps are deleted before the registry walk writes a fresh DSDT.dat, so a file left
        /// by an earlier run is not parsed. Any registry failure makes construction throw.
        /// </summary>
        private ACPIRegistryTables()
        {
            //call the methods to do the actual work

            //Call delete old existing ssdt files from temp directory.
            AcpiNamespaceParser.DeleteExistingAcpiFiles();

            //Instead of calling the AcpiApi, get the tables by
            //querying the registry.
            GetAcpiTablesFromRegistry();  //Method #2 for get all the ACPI Tables needed for Detection.
        }

        /// <summary>
        /// This methods will access the registry under "HARDWARE\ACPI\" key to get the
        /// specified ASL code.
        /// </summary>
        private void GetAcpiTablesFromRegistry()
        {
            // The root key must exist; without it no table can be found and construction fails.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(ACPI_REGKEY_NAME);

            if (regKey == null)
            {
                throw new DetectionException(string.Format("Could not find subkey {0} in registry: Detection->ACPIRegistryTables.GetACPITableFromReg()",
                                                           ACPI_REGKEY_NAME));
            }

            // Only the RSDT, FADT and DSDT subkeys are used; any other child of HARDWARE\ACPI is
            // ignored.
            string[] rootSubKeyNames = regKey.GetSubKeyNames();
            regKey.Close();

            foreach (string subKeyName in rootSubKeyNames)
            {
                if (subKeyName == RSDT_TABLE_NAME)
                {
                    GetRsdtTableInRegistryWithAddressesToOtherTables();
                }
                else if (subKeyName == FADT_TABLE_NAME || subKeyName == DSDT_TABLE_NAME)
                {
                    //Open the recursive registry key path:
                    StringBuilder keyPath = new StringBuilder(ACPI_REGKEY_NAME + subKeyName);
                    RegistryKey acpiRegKey = Registry.LocalMachine.OpenSubKey(keyPath.ToString());
                    string[] subKeys;

                    if (acpiRegKey != null)
                    {
                        // Descends through the first child at each level until it reaches a key
                        // with no children, and that leaf holds the table bytes. If a child cannot
                        // be opened, acpiRegKey becomes null and the loop ends with keyPath naming
                        // the key that failed.
                        do
                        {
                            subKeys = acpiRegKey.GetSubKeyNames();

                            if (subKeys.Length == 0)
                            {
                                break;
                            }
                      
                            // Append to the key path..
                            keyPath.Append(@"\");
                            keyPath.Append(subKeys[0]);

                            acpiRegKey.Close();
                            acpiRegKey = Registry.LocalMachine.OpenSubKey(keyPath.ToString());
                        } while (acpiRegKey != null);
                      
                        // A failed descent is only logged; this table is skipped and the walk goes
                        // on with the next subkey.
                        if(acpiRegKey == null)
                        {
                            Logger.Write(string.Format("ACPIRegistryTables: registry key {0} cannot be opened, skipping {1}", keyPath, subKeyName),THIS_MODULE, 3 /*Debug*/);
                              
                        }
                        //Check after the above.
                        
                        if (acpiRegKey != null)
                        {
                            if (acpiRegKey.SubKeyCount == 0 && acpiRegKey.ValueCount == 0)
                            {
                                //No valid data for this subKey, continue with the next subkey.
                                //For WIN10 FADT is a null value.
                                acpiRegKey.Close();
                                continue;
                            }
                            
                            string[] valueNames = acpiRegKey.GetValueNames();
                            // The descent stopped at a key with no children, so the check above
                            // lets through only keys that have at least one value, and
                            // valueNames[0] exists. Its data is the raw table, header included.
                            byte[] regTableBuffer = (byte[])acpiRegKey.GetValue(valueNames[0]);
                            acpiRegKey.Close();

                            // An empty value is only logged; the table is still handled below.
                            if (regTableBuffer.Length == 0)
                            {
                                Logger.Write(string.Format("ACPI table: {0}: No data found in registry", subKeyName), THIS_MODULE, 3 /*Debug*/);
                            }


                            Logger.Write(string.Format("*Adding ACPI table: {0} size {1} ", subKeyName, regTableBuffer.Length), THIS_MODULE ,3 /*Debug*/);
                            // The DSDT never goes into _acpiTables. It is used only as a dump file
                            // for the namespace parser, and only when IsSupportedWizard is true.
                            if (subKeyName != DSDT_TABLE_NAME)
                            {
                                _acpiTables.Add(AcpiTableFactory.CreateTable(subKeyName, regTableBuffer));
                            }
                            //Create our file for AcpiNameSpace.
                            //Need the DSDT to get the wihole thing working so if its there generate acpi namespace file.
                            if (subKeyName == DSDT_TABLE_NAME && AcpiNamespaceParser.IsSupportedWizard)
                            {
                                // Written to the working directory, where the full pass later
                                // writes the SSDT dumps. The Table entry records whether the file
                                // really exists afterwards.
                                System.IO.File.WriteAllBytes(Path.Combine(".\\", "DSDT.dat"), regTableBuffer);
                                _tableInfoList.Add(new AcpiNamespaceParser.Table(subKeyName, File.Exists(Path.Combine(".\\", "DSDT.dat"))));
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Uses the same leaf descent as for the FADT and DSDT, but every failure here throws,
        /// because without the RSDT no other table address is known. The table is added to
        /// _acpiTables, and then its entries fill the address map.
        /// </summary>
        private void GetRsdtTableInRegistryWithAddressesToOtherTables()
        {
            //HARDWARE\ACPI\RSDT
            //    tablename
            //        value
            
            string[] subKeys;
            StringBuilder keyPath = new StringBuilder(@"HARDWARE\ACPI\RSDT");
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath.ToString());

            if (regKey == null)
            {
                throw new DetectionException(string.Format("Could not find subkey {0} in registry: Detection->ACPIRegistryTables.GetACPITableFromReg()", RSDT_TABLE_NAME));
            }

            do
            {
                subKeys = regKey.GetSubKeyNames();

                if (subKeys.Length == 0)
                {
                    break;
                }

                // Append to the key path..
                keyPath.Append(@"\");
                keyPath.Append(subKeys[0]);

                regKey.Close();
                regKey = Registry.LocalMachine.OpenSubKey(keyPath.ToString());
            } 
            while (regKey != null);

            //If our regKey turned up null, the subkey could not be opened.
            if (regKey == null)
            {
                throw new DetectionException(string.Format("Could not find subkey {0} in registry.Detection->ACPIRegistryTables.GetACPITableFromReg() ", keyPath.ToString()));
            }

            string[] valueNames = regKey.GetValueNames();

            // Reads the length field from the stored header first; a zero length stops detection
            // before the bytes are parsed.
            if (GetACPITableSizeInRegistry(regKey, valueNames[0]) == 0)
            {
                regKey.Close();
                throw new DetectionException(string.Format("Table size for {0} is zero. Detection->ACPIRegistryTables.GetACPITableFromReg()", RSDT_TABLE_NAME));
            }

            byte[] regTableBuffer = (byte[])regKey.GetValue(valueNames[0]);
            regKey.Close();

            Logger.Write(string.Format("**Adding ACPI table: RSDT size {0} ", regTableBuffer.Length), THIS_MODULE , 3 /*Debug*/);
            _acpiTables.Add(new RsdtTable(regTableBuffer));

            StoreSignatureAndPhysicalAddressesFromRsdt(regTableBuffer);
        }

        /// <summary>
        /// All physical addresses of the ACPI tables are in RSDT.
        /// This method will add the physical addresses into the dictionary.
        /// </summary>
        /// <param name="regTableBuffer">buffer of bytes to be read</param>
        private void StoreSignatureAndPhysicalAddressesFromRsdt(byte[] regTableBuffer)
        {
            // Pinned so Marshal.PtrToStructure can read the header directly from the managed
            // array; the handle is freed after the loop.
            GCHandle pinnedPacket = GCHandle.Alloc(regTableBuffer, GCHandleType.Pinned);
            var header = (ACPITableHeader)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(ACPITableHeader));
            string name = Encoding.UTF8.GetString(regTableBuffer, 0, ACPI_TABLE_SIGNATURE_LEN);

            Logger.Write(string.Format("ACPI table: {0} size: {1}", name, header.length.ToString(CultureInfo.InvariantCulture)), THIS_MODULE, 3 /*Debug*/);
        
            // RSDT entries are 4-byte addresses; any other signature found in this key is treated
            // as a table of 8-byte entries. Example: an RSDT with length 52 has (52 - 36) / 4 = 4
            // entries.
            int size = name.Equals(RSDT_TABLE_NAME) ? 4 : 8;
            int numOfPhysicalAddresses = (int)((header.length - Marshal.SizeOf(header)) / size);

            // Each entry is copied into the low bytes of a cleared 8-byte buffer, so a 4-byte
            // address is zero-extended. On a little-endian machine, the bytes 00 10 FE 7F give
            // 0x7FFE1000.
            var buffer = new byte[8];
            // Cleared so that a second call rebuilds the map instead of appending duplicate
            // addresses.
            _acpiSignatureAndPhysicalAddress.Clear();

            for (int i = 0; i < numOfPhysicalAddresses; i++)
            {
                Array.Clear(buffer, 0, buffer.Length);
                Buffer.BlockCopy(regTableBuffer, ACPI_TABLE_HEADER_LEN + (i * size), buffer, 0, size);
                UInt64 physicalAddress = BitConverter.ToUInt64(buffer, 0);

                //log the table just printed
                var logDbgmsg = new StringBuilder();
                foreach (var myByte in regTableBuffer)
                {
                    logDbgmsg.Append(string.Format("0x{0:X2} ", myByte));
                }
                Logger.Write(string.Format("Table : {0}", logDbgmsg.ToString()), THIS_MODULE, 3 /*Debug*/);
                Logger.Write(string.Format("Here.  address is : {0}", physicalAddress), THIS_MODULE, 3 /*Debug*/);

                // Zero entries are skipped before any memory read happens.
                if (physicalAddress == 0)
                {
                    Logger.Write(string.Format("Passing ACPI physical address that is all 0", physicalAddress), THIS_MODULE, 3 /*Debug*/);
                    continue;
                }

                // The first 32 bits at the address are the table's signature, so each table is
                // identified from memory itself rather than from the registry.
                byte[] tableSignature = BitConverter.GetBytes(_driverLib.MMIoRead_32(physicalAddress));

                if (!IsSignatureValid(tableSignature))
                {
                    continue;
                }
                
                var sigName = Encoding.UTF8.GetString(tableSignature, 0, ACPI_TABLE_SIGNATURE_LEN);

                // Tables signed SRAT are never recorded, so neither GetTable nor GetAllTables ever
                // reads them.
                if (sigName == "SRAT")
                {
                    continue;
                }

                // Repeated signatures accumulate in RSDT order, and that order later sets the
                // SSDT, SSDT1, SSDT2 naming.
                if (!_acpiSignatureAndPhysicalAddress.ContainsKey(sigName))
                {
                    _acpiSignatureAndPhysicalAddress.Add(sigName, new List<UInt64> { physicalAddress });
                }
                else
                {
                    _acpiSignatureAndPhysicalAddress[sigName].Add(physicalAddress);
                }
            }

            pinnedPacket.Free();
        }

        /// <summary>
        /// Accepts at most four bytes, all in the 7-bit ASCII range. The 4-byte signature from
        /// MMIoRead_32 always passes the length test, so the byte test is what rejects garbage.
        /// </summary>
        private bool IsSignatureValid(byte[] name)
        {
            if (name.Length > ACPI_TABLE_SIGNATURE_LEN)
            {
                Logger.Write(string.Format("***Ignoring bad ACPI table: {0}. Invalid name length: {1}. ",
                                           Encoding.UTF8.GetString(name, 0, ACPI_TABLE_SIGNATURE_LEN), name.Length), THIS_MODULE, 3 /*Debug*/);
                return false;
            }

            foreach (var byteChar in name)
            {
                if (byteChar > 127)
                {
                    Logger.Write(string.Format("***Ignoring bad ACPI table: {0}. Invalid name. ",
                                               Encoding.UTF8.GetString(name, 0, ACPI_TABLE_SIGNATURE_LEN)), THIS_MODULE, 3 /*Debug*/);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Full pass: each mapped table's header is read and checked, then the whole table is read
        /// using the header length. SSDTs are only dumped to .dat files, and every other table is
        /// parsed into _acpiTables. This runs once, from GetAllTables.
        /// </summary>
        private void GetAcpiTablesFromThePointersInRsdt()
        {
            foreach (KeyValuePair<string, List<UInt64>> pair in _acpiSignatureAndPhysicalAddress)
            {
                // Counts per signature, so only SSDT names get suffixes: the first is SSDT, then
                // SSDT1, SSDT2 and so on, each with its own .dat file.
                int counter = 0;

                foreach (UInt64 address in pair.Value)
                {
                    ACPITableHeader header = GetACPITableHeader(address);

                    if (!IsTableHeaderValid(header, pair.Key))
                    {
                        continue;
                    }

                    byte[] buffer = GetACPITable(address, (int)header.length, pair.Key);
                    Logger.Write(string.Format("***Adding ACPI table: {0} size {1} ", pair.Key, buffer.Length), THIS_MODULE, 3 /*Debug*/);
                    string tableName = pair.Key;

                    if (tableName.Equals(SSDT_TABLE_NAME))
                    {
                        tableName += counter >= 1 ? counter.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        counter++;
                        System.IO.File.WriteAllBytes(Path.Combine(".\\", tableName + ".dat"), buffer);
                        bool fileexists = File.Exists(Path.Combine(".\\", tableName + ".dat"));
                        Logger.Write(string.Format("ACPI table [{0}].DAT file exists [{1}]", tableName, fileexists), THIS_MODULE, 3);
                        _tableInfoList.Add(new AcpiNamespaceParser.Table(tableName, File.Exists(Path.Combine(".\\", tableName + ".dat"))));
                    }

                    // Contains rather than Equals also catches suffixed names such as SSDT1, so no
                    // SSDT ever enters _acpiTables.
                    if (!tableName.Contains(SSDT_TABLE_NAME))
                    {
                        _acpiTables.Add(AcpiTableFactory.CreateTable(tableName, buffer));
                    }

                }
            }

            //Copy our ssdt or ssdt#.dat dsdt and AcpiNamespaceTablesData to ProgramData directory.
            AcpiNamespaceParser.CopyAcpiFilestoProgramData("ssdt");
            AcpiNamespaceParser.CopyAcpiFilestoProgramData("dsdt");
            //Get Acpi Data File into Temp Directory. 
            AcpiNamespaceParser.GetNamespaceAcpiDataFile();
            //Create our file for AcpiNameSpace.
            AcpiNamespaceParser.CreateNamespaceFile(_tableInfoList);
            //Copy our ssdt or dsdt and AcpiNamespaceTablesData to ProgramData directory.
            AcpiNamespaceParser.CopyAcpiFilestoProgramData("AcpiNamespaceTablesData.txt");
            //Delete old existing ssdt files from temp directory passing just ssdt for all start with clause compare.
            AcpiNamespaceParser.DeleteAcpiFilesFromTemp("ssdt");
            //Delete old existing dsdt files from temp directory.
            AcpiNamespaceParser.DeleteAcpiFilesFromTemp("dsdt");
            //Delete old existing AcpiNamespaceTablesData.txt files from temp directory.
            AcpiNamespaceParser.DeleteAcpiFilesFromTemp("AcpiNamespaceTablesData.txt");


            // Set last, after all dumps and the namespace file are done. From here on,
            // GetAllTables returns the cached list and GetTable filters it (SSDT excepted).
            _allTableRetrieved = true;
        }

        /// <summary>
        /// This methods just print a warning if the header is not valid.
        /// It returns false when the header is not valid anyways and skips that ACPI table.
        /// The returned value is used to be evaluated to decide whether to add to list
        /// of detected ACPI tables or not.
        /// </summary>
        /// <param name="header">ACPI table being evaluated</param>
        /// <param name="name">signature of the ACPI table</param>
        /// <returns>true if the header is valid</returns>
        private bool IsTableHeaderValid(ACPITableHeader header, string name)
        {
            IEnumerable<byte> bytes = GetBytes(header);

            if (bytes == null)
            {
                Logger.Write(string.Format("ACPI Table header [{0}] is null", name), THIS_MODULE, 3 /*Debug*/);
                return false;
            }

            if (((bytes.Aggregate((byte)0, (current, t) => (byte)(current + t)) >> 8) & byte.MaxValue) != 0)
            {
                Logger.Write(string.Format("***Ignoring bad ACPI table: {0} size {1}. Invalid checksum. ", name, (int)header.length), THIS_MODULE, 3 /*Debug*/);
                return false;
            }
            
            // Any signature byte above 127 rejects the table, so non-ASCII data at a mapped
            // address is skipped.
            foreach (var byteChar in header.signature)
            {
                if (byteChar > 127)
                {
                    Logger.Write(string.Format("***Ignoring bad ACPI table: {0} size {1}. Invalid name. ", name, (int)header.length), THIS_MODULE, 3 /*Debug*/);
                    return false;
                }
            }
           
            return true;
        }

        /// <summary>
        /// Reads the 36-byte header as nine 32-bit reads at offsets 0, 4, ... 32, stores each in
        /// machine byte order, and then marshals the bytes into the struct.
        /// </summary>
        private ACPITableHeader GetACPITableHeader(UInt64 tableAddress)
        {
            var headerBuffer = new byte[ACPI_TABLE_HEADER_LEN];

            for (int i = 0; i < ACPI_TABLE_HEADER_LEN / 4; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(_driverLib.MMIoRead_32(tableAddress + ((UInt64)i * 4))), 0, headerBuffer, i * 4, 4);
            }

            GCHandle pinnedPacket = GCHandle.Alloc(headerBuffer, GCHandleType.Pinned);
            var header = (ACPITableHeader)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(ACPITableHeader));
            pinnedPacket.Free();

            return header;
        }

        /// <summary>
        /// This method will grab all the bytes in the specified size. IT will start all 
        /// bytes to a buffer, then return the buffer.
        /// The whole thing will give us a compiled table, the table 
        /// in its entirety.
        /// </summary>
        /// <param name="startAddress">address from RSDT that points to the ACPI table</param>
        /// <param name="size">the size of the ACPI table. Also read from the ACPI table header</param>
        /// <param name="signature">The signature of the table</param>
        /// <returns>the bytes of the ACPI table</returns>
        private byte[] GetACPITable(UInt64 startAddress, int size, string signature)
        {
            // Does one 8-bit driver read per byte. The size comes from the header length, so a
            // length of 0 gives an empty buffer. A length above int.MaxValue turns negative in the
            // caller's cast, and the allocation then throws.
            byte[] buffer = new byte[size];

            Logger.Write(string.Format("ACPI: Reading data for: {0} size: {1} at address: 0x{2:X}", signature, size.ToString(CultureInfo.InvariantCulture), startAddress), "Detection->ACPIRegistryTables.GetACPITable()", 3 /*Debug*/);

            for (int i = 0; i < size; i++)
            {
                buffer[i] = _driverLib.MMIoRead_8(startAddress + ((UInt64)i));
            }

            return buffer;
        }

        /// <summary>
        /// Returns the length field of the table stored in a registry value. If the value is
        /// missing, not binary, or shorter than 36 bytes, the cast or copy throws, and that is
        /// rethrown as DetectionException.
        /// </summary>
        private UInt32 GetACPITableSizeInRegistry(RegistryKey key, string valueName)
        {

            //First 36 bytes of the ACPI Table
            var headerBuffer = new byte[ACPI_TABLE_HEADER_LEN];

            try
            {
                Buffer.BlockCopy((byte[]) key.GetValue(valueName), 0, headerBuffer, 0, ACPI_TABLE_HEADER_LEN);
                GCHandle pinnedPacket = GCHandle.Alloc(headerBuffer, GCHandleType.Pinned);

                var header = (ACPITableHeader) Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(),
                                                                      typeof (ACPITableHeader));
                pinnedPacket.Free();

                return header.length;
            }
            catch (Exception e)
            {
                throw new DetectionException("Could not find ACPI table value in registry: Detection->ACPIRegistryTables.GetACPITableFromReg() " +
                                             e.Message);
            }
        }

        /// <summary>
        /// Reads the ACPI tables with the specified signature from their physical addresses.
        /// </summary>
        /// <param name="signature">The signature of the ACPI table. It is embedded into the first 4 bytes of the ACPI table</param>
        /// <returns>the ACPI tables with the specified signature</returns>
        private List<AcpiTable> RetrieveTable(string signature)
        {
            var listOfTables = new List<AcpiTable>();

            // Reads every address recorded for the signature fresh from memory on each call;
            // nothing is cached in _acpiTables here.
            foreach (KeyValuePair<string, List<UInt64>> pair in _acpiSignatureAndPhysicalAddress)
            {
                // The comparison is ordinal and case-sensitive, so "apic" does not match APIC.
                if (string.CompareOrdinal(pair.Key, signature) == 0)
                {
                    foreach (UInt64 address in pair.Value)
                    {
                        ACPITableHeader header = GetACPITableHeader(address);

                        byte[] buffer = GetACPITable(address, (int)header.length, pair.Key);
                        Logger.Write(string.Format("Retrieved ACPI table: {0} size {1} ", pair.Key, buffer.Length), THIS_MODULE, 3 /*Debug*/);
                        listOfTables.Add(AcpiTableFactory.CreateTable(pair.Key, buffer));
                    }
                }
            }

            return listOfTables;
        }

        /// <summary>
        /// Converts a structure to a byte buffer.
        /// </summary>
        /// <param name="hdr">the header to convert</param>
        /// <returns>the bytes of the header</returns>
        private byte[] GetBytes(ACPITableHeader hdr)
        {
            IntPtr buffer = IntPtr.Zero;
            byte[] ret = new byte[0];
         
            try
            {
                // Marshals the struct into unmanaged memory and copies it back, giving the same
                // 36-byte layout as the table. If marshaling fails, the error is logged and the
                // array as built so far is returned.
                int rawsize = Marshal.SizeOf(hdr);
                
                ret = new byte[rawsize];
                buffer = Marshal.AllocHGlobal(rawsize);
                
                Marshal.StructureToPtr(hdr, buffer, true);
                Marshal.Copy(buffer, ret, 0, rawsize);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Unexpected exception: {0}", e.Message), "ACPIRegistryTables GetBytes", 1 /*Error*/);
            }
            finally
            {
                // Runs even when AllocHGlobal was never reached; freeing IntPtr.Zero does nothing.
                Marshal.FreeHGlobal(buffer);
            }

            return ret;
        }
        #endregion  // Methods and Functions

        #region IAcpiApi Members
       
        /// <summary>
        /// This method will return the ACPI tables specified in the signature.
        /// It checks the signature passed and it has to be 4 char because that
        /// is how signature are represented, 4 characters.
        /// </summary>
        /// <param name="signature">the signature or name of the ACPI table. 4 chars</param>
        /// <returns>the list of ACPI tables with that signature</returns>
        public List<AcpiTable> GetTable(string signature)
        {
           
            // Example: "APIC" passes and "SSDT1" fails; a null signature throws
            // NullReferenceException here.
            if (signature.Length != ACPI_TABLE_SIGNATURE_LEN)
            {
                throw new DetectionException("Invalid ACPI table signature length: Detection->ACPIRegistryTables.GetTable(string)");
            }

            // Before the full pass, each call reads memory anew through RetrieveTable; after it,
            // the call filters the cached list by TableName, except for SSDTs, which are never cached.
            List<AcpiTable> acpiTableList = _allTableRetrieved && signature != SSDT_TABLE_NAME ? _acpiTables.FindAll(t => t.TableName == signature) :
                                                                 RetrieveTable(signature);
            //DetectionException if no table found
            if (acpiTableList.Count == 0)
            {
                // An empty result always becomes an exception, so callers never get an empty list.
                throw new DetectionException(string.Format("ACPI table {0} not found. Detection->ACPIRegistryTables.FindACPITable()", signature));
            }

            return acpiTableList;
        }
       
        /// <summary>
        /// This method will return a list of AcpiTables
        /// </summary>
        /// <returns>a list of generic ACPI tables. Where our tables are stored internally.</returns>
        public List<AcpiTable> GetAllTables()
        {
            // The first call does the full pass with all its file writes. Later calls return the
            // same list object, so changes a caller makes to it are seen everywhere.
            if (!_allTableRetrieved)
            {
                GetAcpiTablesFromThePointersInRsdt();
            }
            return _acpiTables;
        }

       /// <summary>
       /// This method gets the ACPI Device Count satisfying the search criteria that are passed in.
       /// </summary>
       /// <returns>Returns the ACPI Device count</returns>
        public int GetDeviceCount(string name, string nameSpace, string hIdString,
                                   string cIdString, string hIdInt, string hIdEisaId,
                                   string cIdInt, string cIdEisaId, string uniqueId)
        {
            // Delegates directly to the namespace parser; the count comes from its namespace data,
            // not from _acpiTables.
            return AcpiNamespaceParser.GetAcpiDeviceCount(name, nameSpace, hIdString,
                                                              cIdString, hIdInt, hIdEisaId,
                                                              cIdInt, cIdEisaId, uniqueId);
        }
        
        public static ACPIRegistryTables Instance
        {
            get { return _instance; }
        }
        #endregion

        #region Structures
      
        /// <summary>
        /// Acpi table header information for all ACPI tables.
        /// Total of 36 bytes in total. To find the size summ all above.
        /// </summary>
        public struct ACPITableHeader
        {
            /// <summary>4 Bytes, ASCII Names of the ACPI tables</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACPI_TABLE_SIGNATURE_LEN)]
            public byte[] signature;

            /// <summary>4 Bytes, length of entire ACPI table</summary>
            public UInt32 length;

            /// <summary>1 Bytes, Revision of this version embedded in the ASL of the BIOS</summary>
            public Byte revision;

            /// <summary>1 Bytes, The entire ACPI table sum of all bytes must equal 0 (mod 256)</summary>
            public Byte checksum;

            /// <summary>6 Bytes, OEM ID For ACPI Table</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACPI_TABLE_OEM_ID_LEN)]
            public byte[] OEMId;

            /// <summary>8 Bytes, OEM Table ID</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACPI_TABLE_OEMTABLE_ID_LEN)]
            public byte[] OEMTableID;

            /// <summary>4 Bytes, OEMRevision</summary>
            public UInt32 OEMRevision;

            /// <summary>4 bytes, compiled by or interpreted by</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACPI_TABLE_CREATOR_ID_LEN)]
            public byte[] creatorID;

            /// <summary>4 Bytes, compiler revision</summary>
            public UInt32 creatorRevision;
        }
       #endregion //Structures
    }
}
