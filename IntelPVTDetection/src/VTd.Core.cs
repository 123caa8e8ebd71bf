/*
 * Builds the in-memory table model during construction. Init reads the raw ACPI DMA-remapping
 * table and its fixed header. ParseDMAR then walks the variable-length remapping structures; for
 * each one it copies the bytes, marshals the fixed part and parses device scopes into BDF paths,
 * reading DRHD capability registers and following PCI bridges as it goes. ParseRegistryKeys
 * decodes the registry's physical-memory and reserved resource maps. The remaining helpers read
 * the LPC device's IOAPIC and HPET routing values, decode 16-bit bus/device/function numbers and
 * test capability bits. Shared results live in _dmar, _dmarBDFs and the order and type flags, each
 * filled once per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Runtime.InteropServices;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using System.IO;
using Intel.PVT.Detection.Platform.PlatformLib.PchPcrEntry;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Resources;
using Intel.PVT.Detection.Driver.DriverLib;

namespace Intel.PVT.Detection
{
    public partial class VTd
    {
        /// <summary>
        /// Walks the structures from offset 48 up to the length stored at offset 4. It switches on
        /// each 16-bit type and moves on by each 16-bit length. Any exception outside the ANDD case
        /// stops the walk, clears every list and marks the table invalid, so tests see either a
        /// complete parse or none.
        /// </summary>
        private void ParseDMAR()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    if (!_dmarDetected)
                        return;

                    uint dmarLen = BitConverter.ToUInt32(_dmar.RawData, DMAR_LENGTH_OFFSET);
                    int remappingStructOffset = DMAR_OFFSET_FIRST_REMAPPING_STRUCT;
                    // Both flags start true here and are only ever cleared inside the loop.
                    _inOrder = true;
                    _remappingTypesValid = true;

                    Logger.Write("DMARLength=" + dmarLen, THIS_MODULE, (int)TraceLevels.trace);
                    // Starting the previous type at 0 lets any first structure pass the order
                    // check.
                    ushort previousTableType = 0;
                    while (remappingStructOffset < dmarLen)
                    {
                        ushort remappingStructType = BitConverter.ToUInt16(_dmar.RawData, remappingStructOffset);
                        ushort remappingStructLength = BitConverter.ToUInt16(_dmar.RawData, remappingStructOffset + REMAPPING_LENGTH_OFFSET);

                        switch (remappingStructType)
                        {
                            case DRHD_TYPE:
                                {
                                    byte[] rawData;
                                    // Copies exactly this structure's bytes and marshals its
                                    // 16-byte fixed part. Device scopes start right after that
                                    // part, at Marshal.SizeOf of the marshalled struct.
                                    DRHD_FIXED_REGION tmpDrhd = BuildFixedRegion<DRHD_FIXED_REGION>(remappingStructLength, remappingStructOffset, out rawData);
                                    Logger.Write("DRHD table = :" + BitConverter.ToString(rawData), THIS_MODULE, (int)TraceLevels.trace);
                                    var deviceScopes = ParseDeviceScopes(rawData, Marshal.SizeOf(tmpDrhd), tmpDrhd.SegmentNumber);
                                    // Reads the capability register through MMIO at the DRHD base,
                                    // so parsing touches hardware once for every DRHD.
                                    var registerBlock = GetDrhdRegisters(tmpDrhd);
                                    var drhd = new DRHD
                                        {
                                            Header = tmpDrhd,
                                            RawData = rawData,
                                            DeviceScopes = deviceScopes,
                                            Registers = registerBlock,
                                        };
                                    _dmar.DRHDs.Add(drhd);
                                    Logger.Write("DRHD_type found, offset:" +
                                                 remappingStructOffset, THIS_MODULE, (int)TraceLevels.trace);
                                    break;
                                }
                            case RMRR_TYPE:
                                {
                                    byte[] rawData;
                                    // The RMRR fixed part is 24 bytes, so its device scopes start
                                    // at offset 24 within the copied structure.
                                    RMRR_FIXED_REGION tmpRmrr = BuildFixedRegion<RMRR_FIXED_REGION>(remappingStructLength, remappingStructOffset, out rawData);
                                    Logger.Write("RMRR table = :" + BitConverter.ToString(rawData), THIS_MODULE, (int)TraceLevels.trace);
                                    var deviceScopes = ParseDeviceScopes(rawData, Marshal.SizeOf(tmpRmrr), tmpRmrr.SegmentNumber);
                                    var rmrr = new RMRR
                                        {
                                            Header = tmpRmrr,
                                            RawData = rawData,
                                            DeviceScopes = deviceScopes,
                                        };
                                    _dmar.RMRRs.Add(rmrr);
                                    Logger.Write("RMRR_type found, offset:" +
                                                 remappingStructOffset, THIS_MODULE, (int)TraceLevels.trace);
                                    break;
                                }

                            case ATSR_TYPE:
                                {
                                    byte[] rawData;
                                    // The ATSR fixed part is 8 bytes; its scopes follow directly
                                    // after it.
                                    ATSR_FIXED_REGION tmpAtsr = BuildFixedRegion<ATSR_FIXED_REGION>(remappingStructLength, remappingStructOffset, out rawData);
                                    Logger.Write("ATSR table = :" + BitConverter.ToString(rawData), THIS_MODULE, (int)TraceLevels.trace);
                                    var deviceScopes = ParseDeviceScopes(rawData, Marshal.SizeOf(tmpAtsr), tmpAtsr.SegmentNumber);
                                    var atsr = new ATSR
                                        {
                                            Header = tmpAtsr,
                                            RawData = rawData,
                                            DeviceScopes = deviceScopes,
                                        };
                                    _dmar.ATSRs.Add(atsr);
                                    Logger.Write("ATSR_type found, offset:" +
                                                 remappingStructOffset, THIS_MODULE, (int)TraceLevels.trace);
                                    break;
                                }

                            case RHSA_TYPE:
                                {
                                    byte[] rawData;
                                    // RHSA structures carry no device scopes; only the 20-byte
                                    // fixed part and the raw bytes are kept.
                                    RHSA_FIXED_REGION tmpRhsa = BuildFixedRegion<RHSA_FIXED_REGION>(remappingStructLength, remappingStructOffset, out rawData);
                                    Logger.Write("RHSA table = :" + BitConverter.ToString(rawData), THIS_MODULE, (int)TraceLevels.trace);
                                    var rhsa = new RHSA
                                        {
                                            Header = tmpRhsa,
                                            RawData = rawData,
                                        };
                                    _dmar.RHSAs.Add(rhsa);
                                    Logger.Write("RHSA_type found, offset:" +
                                                 remappingStructOffset, THIS_MODULE, (int)TraceLevels.trace);
                                    break;
                                }

                            case ANDD_TYPE:
                                {
                                    // ANDD parse errors are logged and skipped. They do not clear
                                    // the other lists or mark the table invalid, and the walk then
                                    // moves on by the length read from the table.
                                    try
                                    {
                                        var copyOfAndd = GetAnddStructure(remappingStructLength, remappingStructOffset);
                                        // The walk moves on by the length GetAnddStructure settled
                                        // on. For the shorter layout, that length comes from a
                                        // single byte rather than the 16-bit field.
                                        remappingStructLength = copyOfAndd.Header.Length;
                                        Logger.Write("ANDD table = :" + BitConverter.ToString(copyOfAndd.RawData), THIS_MODULE, (int)TraceLevels.trace);
                                        _dmar.ANDDs.Add(copyOfAndd);
                                        Logger.Write("ANDDtype found, offset:" +
                                                     remappingStructOffset, THIS_MODULE, (int)TraceLevels.trace);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(
                                            string.Format(
                                                "Exception while parsing ANDD structure in DMAR table, Exception = {0}",
                                                ex.Message), THIS_MODULE, (int)TraceLevels.error);
                                    }
                                    break;
                                }

                            default:
                                {
                                    // Unknown types are not parsed but are still skipped by their
                                    // stated length, so the walk continues to the next structure.
                                    _remappingTypesValid = false;
                                    break;
                                }
                        }
                        // For example, types 0, 0, 1, 3, 1 trip here at the last 1, because 1 < 3.
                        // Once cleared, the flag stays false for the rest of the walk.
                        if (_inOrder && remappingStructType < previousTableType)
                        {
                            Logger.Write(string.Format("Tables not in order. Table type {0} comes after type {1}",
                                                            previousTableType, remappingStructType), THIS_MODULE, (int)TraceLevels.trace);
                            _inOrder = false;
                        }
                        previousTableType = remappingStructType;

                        // For example, the 48-byte header, then a 24-byte DRHD (16 fixed bytes
                        // plus one 8-byte scope), then a 32-byte RMRR puts the next structure at
                        // 104.
                        if (remappingStructLength == 0)
                        {
                            throw new Exception("Remapping structure at offset " + remappingStructOffset + " has a length of zero");
                        }
                        remappingStructOffset += remappingStructLength;
                    }
                }
                catch (Exception ex)
                {
                    // The lists are cleared because a partly filled model would let tests pass on
                    // half a table. _dmarValid = false makes DMART throw instead.
                    Logger.Write("ParseDMAR exception, error = " + ex.Message, THIS_MODULE, (int)TraceLevels.error);
                    //Clear the structures since there was an error parsing and this will cause other runtime errors
                    // when the plugins try to access the relevant fields
                    _dmar.DRHDs.Clear();
                    _dmar.ATSRs.Clear();
                    _dmar.RMRRs.Clear();
                    _dmar.RHSAs.Clear();
                    _dmar.ANDDs.Clear();
                    _dmarValid = false;
                }
            }
        }

        /// <summary>
        /// Builds one ANDD field by field, choosing between two layouts. If the 16-bit length runs
        /// past the end of the table, it uses the shorter layout: the length is the byte at +2, the
        /// device number is at +3 and the name starts at +4. Otherwise reserved bytes sit at +4 to
        /// +6, the device number at +7 and the name from +8; for example, a length of 16 gives an
        /// 8-byte name.
        /// </summary>
        private ANDD GetAnddStructure(ushort remappingStructLength, int offset)
        {
            var anddStructure = new ANDD();
            var anddFixedRegion = new ANDD_FIXED_REGION
                {
                    Type = Convert.ToUInt16(_dmar.RawData[offset]),
                };

            // Starts as the 16-bit length from the walk and is replaced only in the shorter
            // layout. It sets the size of both the name copy and the raw copy.
            var and2Point2FixedRegionLength = remappingStructLength;

            byte[] objectName;

            // For Version 2.0, the ANDD structure is missing three reserved fields.
            var isAndd2Point0 = remappingStructLength > (_dmar.RawData.Length - offset);
            if (isAndd2Point0)
            {
                // Read the full length of the ANDD structure, which includes the length of the variable sized character string.
                and2Point2FixedRegionLength = _dmar.RawData[offset + 2];
                anddFixedRegion.Length = and2Point2FixedRegionLength;
                anddFixedRegion.DeviceNumber = _dmar.RawData[offset + 3];
                // Read the object name bytes.
                objectName = new byte[and2Point2FixedRegionLength - 4];
                Array.Copy(_dmar.RawData, offset + 4, objectName, 0, and2Point2FixedRegionLength - 4);
                anddStructure.isVersion2Point2Compliant = false;
            }
            else
            {
                // Read the full length of the ANDD structure, which includes the length of the variable sized character string.
                anddFixedRegion.Length = Convert.ToUInt16(_dmar.RawData[offset + 2]);
                anddFixedRegion.Reserved1 = _dmar.RawData[offset + 4];
                anddFixedRegion.Reserved2 = _dmar.RawData[offset + 5];
                anddFixedRegion.Reserved3 = _dmar.RawData[offset + 6];
                anddFixedRegion.DeviceNumber = _dmar.RawData[offset + 7];
                // Read the object name bytes.
                objectName = new byte[and2Point2FixedRegionLength - 8];
                Array.Copy(_dmar.RawData, offset + 8, objectName, 0, and2Point2FixedRegionLength - 8);
                anddStructure.isVersion2Point2Compliant = true;
            }

            // Read the raw ANDD structure bytes as optimization for later operations
            var rawData = new byte[and2Point2FixedRegionLength];
            // The raw copy covers the whole structure, name included, starting at the type field.
            Array.Copy(_dmar.RawData, offset, rawData, 0, and2Point2FixedRegionLength);

            // Assemble ANDD structure
            anddStructure.RawData = rawData;
            anddStructure.ACPIObjectName = objectName;
            anddStructure.Header = anddFixedRegion;

            return anddStructure;
        }

        /// <summary>
        /// Stores a version entry fixed at 0 and one 64-bit capability value. For example, a base
        /// of 0x10000000 reads MMIO address 0x10000008. Callers get the dictionary with exactly
        /// these two keys.
        /// </summary>
        private Dictionary<DRHD_REGISTER_OFFSET, ulong> GetDrhdRegisters(DRHD_FIXED_REGION tempDrhd)
        {
            using (new Tracer(THIS_MODULE))
            {

                var drhdRegisters = new Dictionary<DRHD_REGISTER_OFFSET, ulong>();
                UInt64 mmioAddress;

                // add the version register and set value to 0 initially.
                drhdRegisters.Add(DRHD_REGISTER_OFFSET.VersionRegister, 0x0UL);

                // calculate the capabilities register address and read and add it to the dictionary.
                mmioAddress = tempDrhd.RegisterBaseAddress + (ulong) DRHD_REGISTER_OFFSET.CapabilitiesRegister;
                var capRegVal = DetectionEngine.Mmio.MMIoRead_64(mmioAddress);
                Logger.Write(string.Format("^^^VTD.DRHD MMIO address 0x{0:X16}, CapabilitiesRegister = 0x{1:X16}",
                                           mmioAddress, capRegVal));
                drhdRegisters.Add(DRHD_REGISTER_OFFSET.CapabilitiesRegister, capRegVal);

                return drhdRegisters;
            }
        }

        /// <summary>
        /// Reads consecutive scope entries from the given offset to the end of the structure. Each
        /// entry holds a type, a length, a 16-bit reserved field, an enumeration ID and a start
        /// bus, followed by Length - 6 path bytes. For example, an entry of length 8 carries one
        /// device/function pair.
        /// </summary>
        private List<DEVICE_SCOPE> ParseDeviceScopes(byte[] rawTable, int offset, ushort segNum)
        {
            using (new Tracer(THIS_MODULE))
            {
                var devScopes = new List<DEVICE_SCOPE>();

                using (var stream = new MemoryStream(rawTable, offset, rawTable.Length - offset))
                {
                    while (stream.Position < stream.Length)
                    {
                        var tmpDevScope = new DEVICE_SCOPE
                            {
                                Type = (DeviceType) Convert.ToByte(stream.ReadByte()),
                                Length = Convert.ToByte(stream.ReadByte()),
                            };
                        var reserved = new Byte[2];
                        stream.Read(reserved, 0, 2);
                        tmpDevScope.Reserved = BitConverter.ToUInt16(reserved, 0);
                        tmpDevScope.EnumerationID = Convert.ToByte(stream.ReadByte());
                        tmpDevScope.StartBusNumber = Convert.ToByte(stream.ReadByte());
                        // A length below 6 makes the array size negative and throws, which
                        // ParseDMAR turns into an invalid table. A length of exactly 6 gives an
                        // empty path, which GetPathBDFs rejects.
                        tmpDevScope.Path = new byte[tmpDevScope.Length - 6];
                        stream.Read(tmpDevScope.Path, 0, (tmpDevScope.Length - 6));
                        tmpDevScope.PathBDFs = GetPathBDFs(tmpDevScope, segNum);
                        if (tmpDevScope.PathBDFs.Count > 0)
                        {
                            Logger.Write(string.Format("Last device scope {0}",
                                                       tmpDevScope.PathBDFs[tmpDevScope.PathBDFs.Count - 1].AsString()),
                                         THIS_MODULE, (int)TraceLevels.trace);
                            // Only the final BDF of each path, the device the scope names, goes
                            // into the shared list used by the IOAPIC and HPET tests.
                            _dmarBDFs.Add(tmpDevScope.PathBDFs[tmpDevScope.PathBDFs.Count - 1]);
                            // Find PCI device using the last (i.e. its own) BDF and store it
                            tmpDevScope.PciDevice = GetPciDeviceInfo(tmpDevScope.PathBDFs.Last());
                        }

                        devScopes.Add(tmpDevScope);
                    }
                }

                return devScopes;
            }
        }

        private PciExDevice GetPciDeviceInfo(BdfEx pathBDF)
        {
            // Returns null rather than throwing when the BDF is not enumerated.
            var pciEx = (PciExDevice) null;
            var device = _pciEnumerator.FindDevice(pathBDF);
            if (device != null)
            {
                pciEx = new PciExDevice(device);
            }
            return pciEx;
        }

        /// <summary>
        /// Copies remappingStructLength bytes from the given offset into rawTable, then marshals
        /// the first Marshal.SizeOf(T) bytes into T through a temporary unmanaged buffer, freed
        /// before returning. A structure shorter than T makes the copy throw, and ParseDMAR then
        /// treats the table as invalid.
        /// </summary>
        private T BuildFixedRegion<T>(ushort remappingStructLength, int offset, out byte[] rawTable)
        {
            using (new Tracer(THIS_MODULE))
            {

                rawTable = new byte[remappingStructLength];
                Array.Copy(_dmar.RawData, offset, rawTable, 0, remappingStructLength);

                int headerSize = Marshal.SizeOf(typeof (T));
                IntPtr pToStructure = Marshal.AllocHGlobal(headerSize);
                Marshal.Copy(rawTable, 0, pToStructure, headerSize);
                var tmpFixedRegion = (T) Marshal.PtrToStructure(pToStructure, typeof (T));
                Marshal.FreeHGlobal(pToStructure);
                return tmpFixedRegion;
            }
        }

        private byte[] GetACPITable(string sig)
        {
            byte[] table;

            try
            {
                // Takes the first table with the given signature. An empty result or a read error
                // lands in the catch below.
                table = DetectionEngine.AcpiRegistryApi.GetTable(sig)[0].RawBytes;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("ACPI table read error - Signature = 0x{0}, Error: {1}",
                                           sig, ex.Message), THIS_MODULE,
                             (int)TraceLevels.error);
                // Any failure returns an empty array. Init, GetMADT and IsVtdEnabledInBios all
                // treat that as the table being absent.
                return new byte[0];
            }

            return table;
        }

        private void Init()
        {
            using (new Tracer(THIS_MODULE))
            {
                // The lists are created first, so tests and the catch in ParseDMAR can use them
                // even when no table is found.
                _dmar = new DMAR
                    {
                        Header = new DMAR_FIXED_REGION(),
                        DRHDs = new List<DRHD>(),
                        RMRRs = new List<RMRR>(),
                        ATSRs = new List<ATSR>(),
                        RHSAs = new List<RHSA>(),
                        ANDDs = new List<ANDD>()
                    };

                _dmarDetected = false;
                _inOrder = false;

                _dmar.RawData = GetACPITable("DMAR");

                if (_dmar.RawData.Length != 0)
                {
                    _dmarDetected = true;

                    //set the header
                    int dmarHeaderSize = Marshal.SizeOf(_dmar.Header);
                    IntPtr headerPtr = Marshal.AllocHGlobal(dmarHeaderSize);
                    Marshal.Copy(_dmar.RawData, 0, headerPtr, dmarHeaderSize);
                    _dmar.Header = (DMAR_FIXED_REGION)Marshal.PtrToStructure(headerPtr, typeof(DMAR_FIXED_REGION));
                    Marshal.FreeHGlobal(headerPtr);

                    // Parsing needs the header only for logging; ParseDMAR reads the length
                    // straight from the raw bytes.
                    ParseDMAR();

                    // The registry maps load only when a table exists. A registry failure throws
                    // out of the constructor, so no instance is kept.
                    ParseRegistryKeys();
                }
                else
                {
                    Logger.Write("DMAR not found", THIS_MODULE, (int)TraceLevels.trace);
                }
            }
        }

        /// <summary>
        /// Returns the HPET BDFs routed by the LPC device. For the four flagged PCH types it shows
        /// the hidden P2SB device, reads one 16-bit value at 0x70 of device 31 function 1 on the
        /// LPC bus, then hides the device again if needed. Otherwise it reads eight 16-bit values
        /// at 0x70, 0x72, up to 0x7E, of the LPC device itself.
        /// </summary>
        private List<BdfEx> GetLPCHpet()
        {
            try
            {
                var hpets = new List<BdfEx>();
                var pchPcr = default(PchPcrHw);

                var lpcBdf = Chipset.Instance.GetCurrentChipset().Bdf;
                var wasHidden = false;

                var pch = PchFactory.GetPch();
                if (pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch)
                {
                    //need to un-hide the P2SB dev before attempting to read config space
                    //remember to set it back to hidden before this function returns
                    pchPcr = new PchPcrHw(lpcBdf);
                    if (pchPcr.isP2SBDeviceHidden())
                    {
                        pchPcr.SetP2SBDevicesHideBit(HideAction.Show);
                        wasHidden = true;
                    }

                    var bdf = new BdfEx(lpcBdf.Segment, lpcBdf.Bus, 31, 1);
                    var hpetBDF = _pciExCfg.GetPciRegVal16(bdf, 0x70);
                    hpets.Add(BuildBDF(lpcBdf.Segment, hpetBDF));
                }
                else
                {
                    // For example, the offsets visited are 0x70 through 0x7E in steps of 2, giving
                    // eight BDFs, each decoded by BuildBDF.
                    for (uint offset = 0x70; offset < 0x7F; offset += 0x2)
                    {
                        var hpetBDF = _pciExCfg.GetPciRegVal16(lpcBdf, offset);
                        hpets.Add(BuildBDF(lpcBdf.Segment, hpetBDF));
                    }
                }

                if (wasHidden)
                {
                    // Restores the hidden state only when this call changed it.
                    pchPcr.SetP2SBDevicesHideBit(HideAction.Hide);
                }

                return hpets;
            }
            catch (DetectionException)
            {
                // A DetectionException passes through unchanged. Anything else is rewrapped below,
                // keeping only its message.
                throw;
            }
            catch (Exception ex)
            {
                throw new DetectionException("GetLPCHpet error, ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Reads one 16-bit routing value at 0x6c and decodes it with BuildBDF. For the four
        /// flagged PCH types it reads function 1 of the LPC device's own device number, unhiding
        /// P2SB around the read; otherwise it reads the LPC device directly.
        /// </summary>
        private BdfEx GetLPCIoapic()
        {
            try
            {
                var pchPcr = default(PchPcrHw);

                var lpcBdf = Chipset.Instance.GetCurrentChipset().Bdf;
                var wasHidden = false;

                var pch = PchFactory.GetPch();
                if (pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch)
                {
                    pchPcr = new PchPcrHw(lpcBdf);
                    if (pchPcr.isP2SBDeviceHidden())
                    {
                        pchPcr.SetP2SBDevicesHideBit(HideAction.Show);
                        wasHidden = true;
                    }
                    var p2sbBdf = new BdfEx(lpcBdf.Segment, lpcBdf.Bus, lpcBdf.Device, 1);
                    var ioapicBDF = _pciExCfg.GetPciRegVal16(p2sbBdf, 0x6c);
                    var lpcDir = BuildBDF(lpcBdf.Segment, ioapicBDF);

                    Logger.Write(string.Format("GetLPCIoapic, LPC IBDF = {0}:{1}:{2}:{3}",
                                               lpcDir.Segment, lpcDir.Bus, lpcDir.Device, lpcDir.Function), THIS_MODULE, (int)TraceLevels.trace);
                    if (wasHidden)
                    {
                        pchPcr.SetP2SBDevicesHideBit(HideAction.Hide);
                    }
                    return lpcDir;
                }
                else
                {
                    var ioApicBDF = _pciExCfg.GetPciRegVal16(lpcBdf, 0x6c);
                    var lpcDir = BuildBDF(lpcBdf.Segment, ioApicBDF);
                    Logger.Write(string.Format("GetLPCIoapic, LPC IBDF = {0}:{1}:{2}:{3}",
                                               lpcDir.Segment, lpcDir.Bus, lpcDir.Device, lpcDir.Function), THIS_MODULE, (int)TraceLevels.trace);
                    return lpcDir;
                }
            }
            catch (DetectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DetectionException("GetLPCIoapic error, ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Splits a 16-bit routing value into bus (bits 15 to 8), device (bits 7 to 3) and function
        /// (bits 2 to 0). For example, 0x00F8 gives function 0, device 31, bus 0, and 0x0A09 gives
        /// function 1, device 1, bus 10.
        /// </summary>
        private static BdfEx BuildBDF(ushort seg, int lpcBDF)
        {
            var function = (byte)(lpcBDF & 0x07);
            lpcBDF >>= 3; // Move on to device
            var device = (byte)(lpcBDF & 0x1F);
            lpcBDF >>= 5; // Move onto the bus
            var bus = (byte)(lpcBDF & 0xFF);

            var lpc = new BdfEx(seg, bus, device, function);
            Logger.Write(string.Format("LPC BuildBDF = {0}", lpc.AsString()), THIS_MODULE, (int)TraceLevels.trace);
            return lpc;
        }

        private bool IsVtdEnabledInBios()
        {
            using (new Tracer(THIS_MODULE))
            {
                // True exactly when a table was read. The shown code never queries a firmware
                // setting directly.
                return _dmar.RawData.Length != 0;
            }
        }

        /// <summary>
        /// Turns a path of device/function pairs into BDFs. It starts at the scope's start bus, and
        /// for every pair but the last it reads that bridge's secondary bus to get the next bus.
        /// For example, start bus 0 and path 1C 00 00 00 give 0:1C.0; if that bridge's secondary
        /// bus is 2, the next BDF is 2:00.0.
        /// </summary>
        private List<BdfEx> GetPathBDFs(DEVICE_SCOPE devScope, ushort segNum)
        {
            using (new Tracer(THIS_MODULE))
            {
                var bdfs = new List<BdfEx>();

                // Empty and odd-length paths throw. ParseDMAR turns both into an invalid table.
                if (devScope.Path.Length == 0)
                    throw new DetectionException("Device Scope Path Failure, Path empty");

                if ((devScope.Path.Length % 2) != 0)
                    throw new DetectionException("Device Scope Path Failure, path = " +
                                                 BitConverter.ToString(devScope.Path) + devScope.Path.Length);

                byte curBusNum = devScope.StartBusNumber;
                for (int pathInd = 0; pathInd < (devScope.Path.Length - 1); pathInd++)
                {
                    byte device = devScope.Path[pathInd];
                    byte function = devScope.Path[++pathInd];
                    Logger.Write(string.Format("Adding Bus:{0}, Device:{1}, Function:{2} to Device Scope", curBusNum,
                                               device, function), THIS_MODULE);
                    bdfs.Add(new BdfEx(segNum, curBusNum, device, function));

                    // pathInd is on the function byte here, so the bus lookup happens for every
                    // pair except the last.
                    if ((pathInd != 0) && ((pathInd + 1) < (devScope.Path.Length - 1)))
                    {
                        var pciDevice = new PciExDevice(new BdfEx(segNum, curBusNum, device, function), _pciExCfg);
                        // FindSecondaryBus updates curBusNum in place, so the next pair is placed
                        // on the bridge's secondary bus.
                        pciDevice.FindSecondaryBus(out curBusNum);
                    }
                }

                return bdfs;
            }
        }

        /// <summary>
        /// Reads the translated resource lists under both sub keys, logs them as hex and decodes
        /// them. Both reads use the same root-key value. On any failure both lists are reset to
        /// empty and a DetectionException is thrown, which ends construction.
        /// </summary>
        private void ParseRegistryKeys()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    var physicalMemoryResourceList = _regService.GetResourceListKeyValue(2147483650u,
                                                                                            PHYSICAL_MEMORY_SUB_KEY,
                                                                                            TRANSLATED_REGISTRY_KEY_NAME);
                    Logger.Write(
                        string.Format("{0}\\{1} = ", PHYSICAL_MEMORY_SUB_KEY, TRANSLATED_REGISTRY_KEY_NAME) +
                        BitConverter.ToString(physicalMemoryResourceList), THIS_MODULE, (int)TraceLevels.trace);
                    PhysicalMemoryResourceList = BuildPapiResourceList(physicalMemoryResourceList);

                    var reservedResourceList = _regService.GetResourceListKeyValue(2147483650u,
                                                                                    RESERVED_SUB_KEY,
                                                                                    TRANSLATED_REGISTRY_KEY_NAME);
                    Logger.Write(string.Format("{0}\\{1} = ", RESERVED_SUB_KEY, TRANSLATED_REGISTRY_KEY_NAME) +
                                 BitConverter.ToString(reservedResourceList), THIS_MODULE, (int)TraceLevels.trace);
                    ReservedResourceList = BuildPapiResourceList(reservedResourceList);
                }
                catch (Exception ex)
                {
                    PhysicalMemoryResourceList = new RESOURCE_LIST();
                    ReservedResourceList = new RESOURCE_LIST();
                    throw new DetectionException("Registry registration failue, error = " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Decodes a packed registry resource list. It starts with a 32-bit count. Each full
        /// descriptor then holds a 32-bit interface type, a 32-bit bus number, a 16-bit version, a
        /// 16-bit revision and a 32-bit partial count, followed by 16 bytes per partial descriptor.
        /// For example, one full descriptor with two partials takes 4 + 16 + 32 = 52 bytes.
        /// </summary>
        private static RESOURCE_LIST BuildPapiResourceList(byte[] resourceList)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    var papiResourceList = new RESOURCE_LIST
                        {
                            Count = 0,
                            Resources = new List<FULL_RESOURCE_DESCRIPTOR>()
                        };

                    using (var ms = new MemoryStream(resourceList))
                    {
                        var reader = new BinaryReader(ms);
                        papiResourceList.Count = reader.ReadUInt32();
                        Logger.Write("RESOURCE_LIST Count = " + papiResourceList.Count, THIS_MODULE, (int)TraceLevels.trace);
                        // Count comes straight from the data. Too high a count runs past the end
                        // of the buffer, and the catch below handles it.
                        for (int i = 0; i < papiResourceList.Count; i++)
                        {
                            var descriptor = new FULL_RESOURCE_DESCRIPTOR
                                {
                                    InterfaceType = (RESOURCE_INTERFACE_TYPE) reader.ReadUInt32(),
                                    BusNumber = reader.ReadUInt32(),
                                    PartialResources = new PARTIAL_RESOURCE_LIST
                                        {
                                            Version = reader.ReadUInt16(),
                                            Revision = reader.ReadUInt16(),
                                            Count = reader.ReadUInt32(),
                                            PartialDescriptors = new List<PARTIAL_RESOURCE_DESCRIPTOR>()
                                        }
                                };

                            for (int j = 0; j < descriptor.PartialResources.Count; j++)
                            {
                                var partialDesc = new PARTIAL_RESOURCE_DESCRIPTOR
                                    {
                                        Type = reader.ReadByte(),
                                        ShareDisposition = reader.ReadByte(),
                                        Flags = reader.ReadUInt16(),
                                        Descriptor = new byte[(sizeof (ulong) + sizeof (uint))]
                                    };

                                // The 12-byte payload (8 + 4) is kept raw. BinaryReader.ReadBytes
                                // returns fewer bytes at the end of the stream rather than
                                // throwing.
                                partialDesc.Descriptor = reader.ReadBytes(partialDesc.Descriptor.Length);

                                descriptor.PartialResources.PartialDescriptors.Add(partialDesc);
                            }

                            papiResourceList.Resources.Add(descriptor);
                        }
                    }

                    return papiResourceList;
                }
                catch (Exception ex)
                {
                    Logger.Write("BuildPAPIResourceList error = " + ex.Message, THIS_MODULE,
                                 (int)TraceLevels.error);
                    // Any read error throws away the partial results and returns an empty list
                    // with Count 0, so callers never see a half-built list.
                    return new RESOURCE_LIST {Count = 0, Resources = new List<FULL_RESOURCE_DESCRIPTOR>()};
                }
            }
        }

        private bool IsVTdCapable_SandyBridgeOrIvyBridge()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    // Reads CAPID0 at 0xE4 of 0:0.0. For example, 0x00800000 has bit 23 set and
                    // returns false, while 0x00000000 returns true.
                    uint capId0 = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), 0xE4);

                    Logger.Write(
                        string.Format(
                            "SandyBridge/IvyBridge CAPID0_A(BDF(0,0,0) 2d. byte (offset 0xe4) = 0x{0:X}", capId0),
                            "VTD_CPU", (int)TraceLevels.trace);

                    // Bit  23 high value (4th byte high value) means VTDD (VTd Disable) is set and cpu has no VTd capabilities
                    var VTDD = GetSingleBit(capId0, 23);
                    Logger.Write("VTDD (VTd Disable) is set to " + VTDD + ", must be 0", "VTD_CPU", (int)TraceLevels.trace);

                    return !VTDD;
                }
                catch (DriverLibException)
                {
                    Logger.Write(
                        string.Format(
                            "IsVTdCapable_SandyBridgeOrIvyBridge failure, couldn't get CAPID0, BDF(0,0,0) offset 0xE4"),
                        "VTD_CPU", (int)TraceLevels.error);
                    // Driver errors mean not capable here, not an exception.
                    return false;
                }
            }
        }

        private bool IsVTdCapable_IronLake()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    // Same register and bit as the previous reader, with the same return of false
                    // on driver errors.
                    uint capId0 = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), 0xE4);

                    Logger.Write(
                        string.Format(
                            "IronLake CAPID0(BDF(0,0,0) 2d. byte (offset 0xe4) = 0x{0:X}", capId0),
                            "VTD_CPU", (int)TraceLevels.trace);

                    // Bit  23 high value (4th byte high value) means VTDD (VTd Disable) is set and cpu has no VTd capabilities
                    var VTDD = GetSingleBit(capId0, 23);
                    Logger.Write("VTDD (VTd Disable) is set to " + VTDD + ", must be 0", "VTD_CPU", (int)TraceLevels.trace);

                    return !VTDD;
                }
                catch (DriverLibException)
                {
                    Logger.Write(string.Format("IsVTdCapable_IronLake failure, couldn't get CAPID0, BDF(0,0,0) offset 0xE4"),
                              "VTD_CPU", (int) TraceLevels.error);
                    return false;
                }
            }
        }

        private bool IsVtdCapable_Tylersburg()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    // CAPL reg.  offset is taken from Tylersburg EDS Rev 0.4 Table 3-2 and section 5.5.6.30 on page 490.
                    byte capReg = _pciExCfg.GetPciRegVal08(new BdfEx(0, 0, 8, 2), 0xD4);
                    bool vtdCap = !GetSingleBit(capReg, 1);
                    return vtdCap;
                }
                catch (DriverLibException ex)
                {
                    Logger.Write(
                        string.Format(
                            "IsVtdCapable_Tylersburg, unable to read BDF(0,8,0) offset 0xD4, error: {0}.",
                            ex.Message), "VTD CPU", (int)TraceLevels.error);
                    // Rethrown, so CpuIsVtdCapable wraps it as a DetectionException.
                    throw;
                }
            }
        }

        /// <summary>
        /// Shifts, then masks the lowest bit. For example, regVal 0x00800000 at bit 23 shifts to 1
        /// and returns true. Byte and uint arguments widen to ulong.
        /// </summary>
        private static bool GetSingleBit(ulong regVal, ushort bitOffset)
        {
            regVal >>= bitOffset;
            regVal &= 0x0001;

            return (regVal != (ulong)0);
        }
    }
}
