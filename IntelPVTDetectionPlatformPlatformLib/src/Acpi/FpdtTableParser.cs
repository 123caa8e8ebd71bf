/*
 * Checks an FPDT table and parses it from raw bytes. GetParsedFpdtTable verifies the signature and
 * that the header length equals the array length. It then hands everything after the 36-byte
 * header to ParsePerformanceRecords, which walks the records by their length byte and keeps only
 * types 0 and 1. Any exception during the walk is rethrown as DetectionException.
 * GetRawFpdtAcpiTable supplies the input bytes by fetching the first FPDT that ACPIRegistryTables
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Common.Utility;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    public class FpdtTableParser
    {
        public static FpdtTable GetParsedFpdtTable(byte[] rawBytes)
        {
            byte[] signature = new byte[] { 0x46, 0x50, 0x44, 0x54 }; // 'F', 'P', 'D', 'T'
            // The encoding is used only to render the expected and actual signatures in the error
            // message.
            var encoding = Serializeable.GetDefaultEncoding();

            var table = new FpdtTable(rawBytes);

            if (!table.Signature.SequenceEqual(signature))
            {
                throw new DetectionException(string.Format("The FPDT signature is invalid: Expected=0x{0}, Actual=0x{1}",
                                                    encoding.GetString(signature), encoding.GetString(table.Signature)));
            }

            // The header length must match the byte count exactly; a truncated or padded array is
            // rejected before any record is read.
            if (table.Length != rawBytes.Length)
            {
                throw new DetectionException(string.Format("The FPDT length is invalid: Expected=0x{0:X}, Actual=0x{1:X}",
                                                        rawBytes.Length, table.Length));
            }

            // Records begin right after the 36-byte header; a 52-byte table leaves 16 bytes,
            // exactly one record's worth of fields.
            var rawPerformanceRecords = new byte[rawBytes.Length - 36];
            Array.Copy(rawBytes, 36, rawPerformanceRecords, 0, rawBytes.Length - 36);

            table.PerformanceRecords = ParsePerformanceRecords(rawPerformanceRecords);

            return table;
        }

        private static List<PerformanceRecord> ParsePerformanceRecords(byte[] rawPerformanceRecords)
        {
           var performanceRecords= new List<PerformanceRecord>();
            try
            {

                var start = 0;
                while (start < rawPerformanceRecords.Length)
                {
                    var recordLengthOffset = start + 2;
                    // The length is the byte at offset 2 and the type is the 16-bit value at
                    // offset 0. Every record is still read as 16 bytes whatever its length, so a
                    // final record shorter than 16 bytes makes BitConverter throw, which is
                    // reported as a malformed list.
                    int tmpLength = (rawPerformanceRecords)[recordLengthOffset];
                    if (tmpLength == 0)
                    {
                        throw new DetectionException("A PerformanceRecord has a length of zero");
                    }
                    var recordType = BitConverter.ToUInt16(rawPerformanceRecords, start);
              

                    var pr = new PerformanceRecord()
                         {
                             PerformanceRecordType = recordType,
                             RecordLength = Convert.ToByte(tmpLength),
                             Revision = rawPerformanceRecords[start + 3],
                             Reserved = BitConverter.ToUInt32(rawPerformanceRecords, start + 4),
                             Pointer = BitConverter.ToUInt64(rawPerformanceRecords, start + 8),
                         };

                    // Only types 0 and 1 are kept. Other types are logged and skipped, but still
                    // advance the walk by their length byte.
                    if (pr.PerformanceRecordType== 0x0 || pr.PerformanceRecordType == 0x1)
                    {
                        performanceRecords.Add(pr);
                    }
                    else
                    {
                        Logger.Write("Unrecognized Performance Record type");
                    }
                    start += tmpLength;
                }

                return performanceRecords;
            }
            catch (Exception e)
            {

                throw new DetectionException(String.Format("The list of PerformanceRecords in the FPDT ACPI table is malformed or a PerformanceRecord has a bad length, msg={0}", e.Message));
            }
        }

        public static byte[] GetRawFpdtAcpiTable()
        {
            // Takes index 0 of the list returned for "FPDT"; any further entries are ignored.
            return ACPIRegistryTables.Instance.GetTable("FPDT")[0].RawBytes;
        }
    }
}
