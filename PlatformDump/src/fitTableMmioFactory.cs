/*
 * Dumps the firmware interface table (FIT) and the microcode update words that its entries point
 * to, as Mmio records. GetFitTableDataForPlatformDump drives the work: GetFitTableEntries reads
 * the pointer at FIT_POINTER_ADDR, checks that it falls in range, and checks the signature against
 * FIT_SIGNATURE_HEX. It then copies the raw table into _data. GetUcodePatchEntries then walks
 * Table for type-1 entries. The static fields FitTableAddr, _data and Table carry results from the
 * first step to the later ones, so GetFitTableEntries must run first; a rejected pointer clears
 * Table and _data, and a bad signature clears Table.
 */
#region

using System;
using System.Collections.Generic;
using Intel.PVT.Detection;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

#endregion

namespace PlatformDump
{
    public class FitTableMmioFactory
    {
        
        private const string THIS_MODULE = "PlatformDump.SerializableFitTable";
        private const uint FIT_POINTER_ADDR = 0xFFFFFFC0;
        private const uint FIT_POINTER_BOUND_LOWER = 0xFF000000;
        /// <summary>
        /// Upper bound on the FIT address. It equals 0xFFFFFFC0 - 16 = 0xFFFFFFB0, so the valid
        /// range is 0xFF000000..0xFFFFFFB0 inclusive.
        /// </summary>
        private const uint FIT_POINTER_BOUND_HIGH = FIT_POINTER_ADDR - 16;//fitpointeraddr-(size of fitpointer,which is 1 entry)
        private const uint FIT_ENTRY_SIZE = 16;//size of a single entry
        private const ulong FIT_SIGNATURE_HEX = 0x20205F5449465F5F;
        /// <summary>
        /// Starts empty. Only GetFitTableEntries replaces it, with either the full table or 8 bytes
        /// taken at a bad-signature address. When the pointer is out of range it is reset to empty.
        /// </summary>
        private static byte[] _data = new byte[0x00];

        /// <summary>
        /// Set only after a valid signature is found. While it is null, GetUcodePatchEntries adds
        /// nothing.
        /// </summary>
        private static FitTable Table { get; set; }
        private static uint FitTableAddr { get; set; }

        /// <summary>
        /// Gets Fit Table data
        /// </summary>
        /// <returns></returns>
        public static List<Mmio> GetFitTableDataForPlatformDump()
        {
            
            var registerList = new List<Mmio>();

            // Must come before the two Adds below, because it fills FitTableAddr and _data. If the
            // pointer was rejected, FitTableAddr holds that rejected value.
            GetFitTableEntries();
            registerList.Add(new Mmio32(FIT_POINTER_ADDR, FitTableAddr, "FIT Table Pointer"));
            registerList.Add(new MmioRange(FitTableAddr, "FitTable", _data));
            registerList.AddRange(GetUcodePatchEntries());
            return registerList;
        }


        /// <summary>
        /// Gets ucode patch (updates)
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<Mmio> GetUcodePatchEntries()
        {
            var registerList = new List<Mmio>();
            if (Table != null)
            {
                var entryNumber = 0;
                foreach (var r in Table.Table)
                {
                    // Type-1 entries give the address of a microcode update. entryNumber counts
                    // from the start of the table, so labels show table positions, not a running
                    // count of type-1 entries.
                    if (r.GetFitType() == 1)
                    {
                        var uCodePatchAndVersionValueAddress = r.GetAddress();
                        // Entries whose 64-bit address is 4 GB or higher are logged and skipped
                        // without a read. The later (uint) cast relies on the value read being 32
                        // bits.
                        if (uCodePatchAndVersionValueAddress >= 0x100000000)
                        {
                            Logger.Write(String.Format("FitTableEntry of type 1 has an invalid address (greater than 4GB), Address = 0x{0:X}", uCodePatchAndVersionValueAddress), "FitTable Dump", 1);
                            continue;
                        }
                        var uCodePatchAndVersionValue = DetectionEngine.Mmio.MMIoRead_32(uCodePatchAndVersionValueAddress);
                        registerList.Add(new Mmio32(uCodePatchAndVersionValueAddress, (uint) uCodePatchAndVersionValue,
                            String.Format("Ucode Patch Address and Version Value [Entry #{0}]", entryNumber)));
                    }
                    entryNumber++;
                }
            }
            return registerList;
        }


        /// <summary>
        ///  Gets FIT entries and verifies FIT header
        /// </summary>
        /// <returns></returns>
        private static void GetFitTableEntries()
        {
            FitTableAddr = (uint)DetectionEngine.Mmio.MMIoRead_32(FIT_POINTER_ADDR);

            // Range check on the pointer. For example, 0xFFF00000 passes, while 0xFEFFFFFF and
            // 0xFFFFFFC0 both fail and clear Table and _data.
            if ((FitTableAddr < FIT_POINTER_BOUND_LOWER) || (FitTableAddr > FIT_POINTER_BOUND_HIGH))
            {
                Logger.Write(String.Format("FIT pointer is invalid = 0x{0:X}.", FitTableAddr), THIS_MODULE, 1);
                _data = new byte[0x00];
                Table = null;
                return;
            }
            // The first 16-byte entry is the header. The value that its GetAddress returns must
            // equal FIT_SIGNATURE_HEX.
            var fitHeader = ParseFitTableEntry(FitTableAddr); 
            var fitSignature = fitHeader.GetAddress();
            if(fitSignature != FIT_SIGNATURE_HEX)
            {
                Logger.Write(String.Format("FIT signature is invalid = 0x{0:X}.", fitSignature), THIS_MODULE, 1);
                // On a signature mismatch, the first 8 bytes at the table address are kept in
                // _data in little-endian order, so the dump still shows what was found. Table is
                // cleared on this path.
                var invalidDump = new byte[0x8];
           
                var localValue =
               DetectionEngine.Mmio.MMIoRead_32((ulong)FitTableAddr);
                invalidDump[0]= (byte)(localValue & 0x000000FF);
                invalidDump[1]= (byte)((localValue & 0x0000FF00) >> 8);
                invalidDump[2]= (byte)((localValue & 0x00FF0000) >> 16);
                invalidDump[3] = (byte)((localValue & 0xFF000000) >> 24);
                localValue =
                DetectionEngine.Mmio.MMIoRead_32((ulong)FitTableAddr+4);
                invalidDump[4] = (byte)(localValue & 0x000000FF);
                invalidDump[5] = (byte)((localValue & 0x0000FF00) >> 8);
                invalidDump[6] = (byte)((localValue & 0x00FF0000) >> 16);
                invalidDump[7] = (byte)((localValue & 0xFF000000) >> 24);
                Table = null;
                _data = invalidDump;
                return;        
            }
            // The table length in bytes is the header size times 16. For example, a size of 5
            // gives 80 bytes, read from FitTableAddr up to FitTableAddr + 80.
            var fitEntryTableSize = (uint)(fitHeader.GetSize() * FIT_ENTRY_SIZE);
            var bytes = new byte[fitEntryTableSize];
            var byteCounter = 0;
            ulong i = FitTableAddr;
           
            Logger.Write(String.Format("FIT table present. FIT pointer = {0:X}, FIT signature = 0x{1:X}.", FitTableAddr, fitSignature), THIS_MODULE, 4);

            // Reads one dword per pass and stores its bytes low byte first, so the copy matches
            // memory order.
            while (i < fitEntryTableSize + FitTableAddr)
            {
                //Every iteration we are going to make one 32bit read
                var localValue =
                DetectionEngine.Mmio.MMIoRead_32(i);

                //if it is the end; we want 'readSize' amount of bytes
                if (i + 4 > fitEntryTableSize + FitTableAddr)
                {
                    // When fewer than 4 bytes remain, only the low readSize bytes are kept. For
                    // example, readSize 2 selects case 1 and stores bits 7-0 and 15-8.
                    var readSize = (fitEntryTableSize + FitTableAddr) - i;
                    switch (readSize - 1)
                    {
                        case 0:
                            bytes[byteCounter++] = (byte)(localValue & 0x000000FF);
                            break;
                        case 1:
                            bytes[byteCounter++] = (byte)(localValue & 0x000000FF);
                            bytes[byteCounter++] = (byte)((localValue & 0x0000FF00) >> 8);
                            break;
                        case 2:
                            bytes[byteCounter++] = (byte)(localValue & 0x000000FF);
                            bytes[byteCounter++] = (byte)((localValue & 0x0000FF00) >> 8);
                            bytes[byteCounter++] = (byte)((localValue & 0x00FF0000) >> 16);
                            break;
                    }
                }
                else
                {
                    bytes[byteCounter++] = (byte)(localValue & 0x000000FF);
                    bytes[byteCounter++] = (byte)((localValue & 0x0000FF00) >> 8);
                    bytes[byteCounter++] = (byte)((localValue & 0x00FF0000) >> 16);
                    bytes[byteCounter++] = (byte)((localValue & 0xFF000000) >> 24);
                }
                i += 4;
            }
            _data = bytes;
            // Table is set only here, after the signature check passed.
            Table = new FitTable();
        }

        /// <summary>
        /// Builds one 16-byte entry from four dword reads, low dword first. For example, 0x11223344
        /// at pointer and 0x55667788 at pointer+4 give the first value 0x5566778811223344.
        /// </summary>
        private static FitTableEntry ParseFitTableEntry(uint pointer)
        {
            ulong lsb = DetectionEngine.Mmio.MMIoRead_32(pointer);
            ulong hsb = DetectionEngine.Mmio.MMIoRead_32(pointer + 4);
            var header = (hsb << 32) | lsb;
            lsb = DetectionEngine.Mmio.MMIoRead_32(pointer + 8);
            hsb = DetectionEngine.Mmio.MMIoRead_32(pointer + 12);
            var address = (hsb << 32) | lsb;
            return new FitTableEntry(header, address);
        }

    }
}
