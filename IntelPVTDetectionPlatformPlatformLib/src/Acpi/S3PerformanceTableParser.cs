/*
 * Locates and decodes the S3 performance table. GetBasicS3ResumePerformanceRecord drives the
 * chain: it reads and parses the FPDT and takes the pointer from the FPDT record of type 1. It
 * then reads the table from physical memory through the driver library, parses it with
 * ParseS3PerformanceTable and returns the resume record. Each step throws DetectionException when
 * its expected data is missing, so a caller gets either a record or an exception, never null.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;
using System.Collections.Generic;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Common.Exceptions.Platform;
using Intel.PVT.Common.CommonTools;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    /// <summary>
    /// See ACPI 5.0 spec section 
    /// </summary>
    public class S3PerformanceTableParser
    {
        /// <summary>
        /// Checks the signature first, then copies the record area after the 8-byte header and
        /// passes it to ParseS3PerformanceRecords; fewer than 8 input bytes make BitConverter throw
        /// ArgumentException.
        /// </summary>
        public static S3PerformanceTable ParseS3PerformanceTable(byte[] rawBytes)
        {
            S3PerformanceTable s3PerformanceTable = new S3PerformanceTable
            {
                Signature = BitConverter.ToUInt32(rawBytes, S3PerformanceTable.SIGNATURE_OFFSET),
                Length = BitConverter.ToUInt32(rawBytes, S3PerformanceTable.LENGTH_OFFSET)
            };

            if (s3PerformanceTable.Signature != S3PerformanceTable.REQUIRED_S3PT_SIGNATURE)
            {
                throw new DetectionException(
                    string.Format(
                        "The S3PT signature did not match: Expected=0x{0:X}, Actual=0x{1:X}",
                        S3PerformanceTable.REQUIRED_S3PT_SIGNATURE,
                        s3PerformanceTable.Signature
                    )
                );
            }

            // The record byte count is the parsed Length field minus the header size; for
            // example, 0x34 (52) gives 44 bytes copied from offset 8, and a length below 8 gives a
            // negative size, so the array allocation throws.
            int numRecordBytes = (int)s3PerformanceTable.Length - S3PerformanceTable.RECORD_START_OFFSET;
            byte[] recordBytes = new byte[numRecordBytes];

            Array.Copy(rawBytes, S3PerformanceTable.RECORD_START_OFFSET, recordBytes, 0, numRecordBytes);

            List<BasicS3PerformanceRecord> records = ParseS3PerformanceRecords(recordBytes);
            s3PerformanceTable.BasicS3PerformanceRecordMemberList = records;

            return s3PerformanceTable;
        }

        public static BasicS3ResumePerformanceRecord GetBasicS3ResumePerformanceRecord()
        {
            byte[] largeFpdtRawBytes = FpdtTableParser.GetRawFpdtAcpiTable();

            Logger.Write(string.Format("Found FPDT, number of bytes = {0}", largeFpdtRawBytes.Length));

            FpdtTable fpdtTable = FpdtTableParser.GetParsedFpdtTable(largeFpdtRawBytes);

            // List.Find returns the first match or null, which is why the null check below is
            // needed.
            PerformanceRecord s3perfPointerRecord =
                fpdtTable.PerformanceRecords.Find(
                        q => q.PerformanceRecordType == 1
                );

            if (s3perfPointerRecord == null)
            {
                throw new DetectionException("Failed to find the S3 Performance Table Pointer record in the FPDT ACPI table");
            }

            ulong startAddress = s3perfPointerRecord.Pointer;
            Logger.Write(string.Format("S3PT pointer = 0x{0:X}", startAddress));

            // Re-reads the signature and length from memory before copying, so a pointer to the
            // wrong place fails here rather than during parsing.
            byte[] s3perfRawBytes = GetRawBytesOfTheS3PerformanceTable(startAddress);
            Logger.Write(string.Format("S3PT raw bytes length = {0}", s3perfRawBytes.Length));

            S3PerformanceTable s3perfTable = S3PerformanceTableParser.ParseS3PerformanceTable(s3perfRawBytes);

            // The parser builds a BasicS3ResumePerformanceRecord for every record of type 0, so
            // once this lookup succeeds the as cast below cannot produce null.
            BasicS3PerformanceRecord basicS3ResumePerformanceRecord =
                s3perfTable.BasicS3PerformanceRecordMemberList.Find(
                    n => n.RuntimePerformanceRecordType == BasicS3ResumePerformanceRecord.REQUIRED_RECORD_TYPE
                    );

            if (basicS3ResumePerformanceRecord == null)
            {
                throw new DetectionException("Failed to find the Basic S3 Resume Performance Record in the S3PT structure");
            }

            return basicS3ResumePerformanceRecord as BasicS3ResumePerformanceRecord;
        }

        /// <summary>
        /// Returns the raw bytes of the S3 Performance Table (S3PT), pointed by the parameter
        /// @param startAddress : the address of the S3PT
        /// @return : The S3PT in raw form
        /// </summary>
        /// <param name="startAddress"></param>
        /// <returns></returns>
        public static byte[] GetRawBytesOfTheS3PerformanceTable(ulong startAddress)
        {
            // All memory reads go through the shared driver library instance, 32 bits at a time.
            IDriverLibAPI driverLib = ManagedDriverLib.Instance;
            uint signature = driverLib.MMIoRead_32(startAddress);

            if (signature != S3PerformanceTable.REQUIRED_S3PT_SIGNATURE)
            {
                throw new DetectionException(
                    string.Format(
                        "The address 0x{0:X} does not point to the S3PT table, found 0x{1:X}", 
                        startAddress, 
                        signature
                    )
                );
            }

            // the length of the S3PT is stored in bytes 0x04 through 0x07
            uint SIZE_OF_S3PT = driverLib.MMIoRead_32(startAddress + sizeof(uint));

            // the length cannot be 0 (no length) and cannot be greater than some bogus value (greater than 1000)
            if (SIZE_OF_S3PT == 0 || SIZE_OF_S3PT > 1000)
            {
                // Only lengths from 1 to 1000 are accepted, which bounds both the number of reads
                // and the buffer size.
                throw new DetectionException(string.Format("The length of the S3PT table is improper, length = {0}", SIZE_OF_S3PT));
            }

            Logger.Write(string.Format("S3PT length at offset 0x04 = {0:X}", SIZE_OF_S3PT));

            // read the S3PT in bytes from Physical memory
            byte[] uint32Bytes = new byte[SIZE_OF_S3PT + 3];

            // Reads whole 32-bit words, so a length that is not a multiple of 4 overshoots by up
            // to 3 bytes, which is why the buffer is SIZE_OF_S3PT + 3 long; for example, a length
            // of 10 reads at offsets 0, 4 and 8 and fills 12 of 13 bytes.
            ulong curOffset = startAddress;
            uint index = 0;

            while (curOffset < startAddress + SIZE_OF_S3PT)
            {
                // Each word is split low byte first, so on a little-endian machine the buffer
                // reproduces the byte order of memory and BitConverter reads the fields back
                // correctly.
                uint val32 = driverLib.MMIoRead_32(curOffset);
                //store the value bytes in the buffer
                uint32Bytes[index++] = (byte)(val32 & 0x000000FF);
                uint32Bytes[index++] = (byte)((val32 & 0x0000FF00) >> 8);
                uint32Bytes[index++] = (byte)((val32 & 0x00FF0000) >> 16);
                uint32Bytes[index++] = (byte)((val32 & 0xFF000000) >> 24);

                curOffset += sizeof(uint);
            }

            // Only the declared length is copied out, which drops any overshoot from the final
            // word.
            byte[] s3performanceTableBytes = new byte[SIZE_OF_S3PT];
            Array.Copy(uint32Bytes, s3performanceTableBytes, SIZE_OF_S3PT);
            return s3performanceTableBytes;
        }
        /// <summary>
        /// Walks the records back to back, using each record's length byte to find the next one;
        /// types 0 and 1 become typed records, and any other type is logged and skipped.
        /// </summary>
        private static List<BasicS3PerformanceRecord> ParseS3PerformanceRecords(byte[] rawRecords)
        {
            try
            {
                List<BasicS3PerformanceRecord> returnList = new List<BasicS3PerformanceRecord>();

                for (int index = 0; index < rawRecords.Length;)
                {
                    ushort runtimeRecordType = BitConverter.ToUInt16(rawRecords, index);
                    // A record whose fields run past the end of rawRecords makes BitConverter or
                    // the indexer throw, and the catch below reports this as a malformed table.
                    int recordLength = rawRecords[index + 2];
                    if (recordLength == 0)
                    {
                        throw new DetectionException(string.Format("S3 Performance Record at offset {0} has zero length", index));
                    }

                    if (runtimeRecordType == BasicS3ResumePerformanceRecord.REQUIRED_RECORD_TYPE)
                    {
                        returnList.Add(new BasicS3ResumePerformanceRecord
                        {
                            RuntimePerformanceRecordType = runtimeRecordType,
                            RecordLength = (byte)recordLength,
                            Revision = rawRecords[index + 3],
                            ResumeCount = BitConverter.ToUInt32(rawRecords, index + BasicS3ResumePerformanceRecord.RESUME_COUNT_OFFSET),
                            FullResume = BitConverter.ToUInt64(rawRecords, index + BasicS3ResumePerformanceRecord.FULL_RESUME_OFFSET),
                            AverageResume = BitConverter.ToUInt64(rawRecords, index + BasicS3ResumePerformanceRecord.AVERAGE_RESUME_OFFSET)
                        });
                    }
                    else if (runtimeRecordType == BasicS3SuspendPerformanceRecord.REQUIRED_RECORD_TYPE)
                    {
                        returnList.Add(new BasicS3SuspendPerformanceRecord
                        {
                            RuntimePerformanceRecordType = runtimeRecordType,
                            RecordLength = (byte)recordLength,
                            Revision = rawRecords[index + 3],
                            SuspendStart = BitConverter.ToUInt64(rawRecords, index + BasicS3SuspendPerformanceRecord.SUSPEND_START_OFFSET),
                            SuspendEnd = BitConverter.ToUInt64(rawRecords, index + BasicS3SuspendPerformanceRecord.SUSPEND_END_OFFSET)
                        });
                    }
                    else
                    {
                        Logger.Write(string.Format("Unrecognized S3 Performance Record: type = 0x{0:X}", runtimeRecordType));
                    }

                    index += recordLength;
                }
                return returnList;
            }
            catch (Exception e)
            {
                // Only the message of the caught exception is kept; the exception itself is not
                // attached as InnerException.
                throw new DetectionException(string.Format("The Performance records in the S3PT table is malformed or has a bad length, msg={0}", e.Message));
            }
        }
    }
}
