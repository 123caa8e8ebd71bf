/*
 * Plain data holders for a parsed S3 performance table. The table has a header signature and
 * length, followed by a list of records. The records share a type, length and revision header and
 * differ in their payload fields. The offset constants give each field's byte position and are
 * used by S3PerformanceTableParser.
 */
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
    public class S3PerformanceTable
    {
        public const int SIGNATURE_OFFSET = 0;
        public const int LENGTH_OFFSET = 4;
        /// <summary>
        /// Records start right after the 4-byte signature and the 4-byte length.
        /// </summary>
        public const int RECORD_START_OFFSET = 8;

        public const uint REQUIRED_S3PT_SIGNATURE = (uint)0x54503353;

        public uint Signature
        {
            get;
            set;
        }

        public uint Length
        {
            get;
            set;
        }

        public List<BasicS3PerformanceRecord> BasicS3PerformanceRecordMemberList
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The common 4-byte record header is a 2-byte type, a 1-byte length and a 1-byte revision; the
    /// payload offsets in the subclasses count from the record's own start.
    /// </summary>
    public abstract class BasicS3PerformanceRecord
    {
        public const int RECORD_TYPE_OFFSET = 0;
        public const int RECORD_LENGTH_OFFSET = 2;
        public const int REVISION_OFFSET = 3;

        public ushort RuntimePerformanceRecordType
        {
            get;
            set;
        }

        public byte RecordLength
        {
            get;
            set;
        }

        public byte Revision
        {
            get;
            set;
        }
    }

    public class BasicS3ResumePerformanceRecord : BasicS3PerformanceRecord
    {
        public const int RESUME_COUNT_OFFSET = 4;
        public const int FULL_RESUME_OFFSET = 8;
        /// <summary>
        /// The resume payload is a 4-byte count at offset 4, then two 8-byte values at 8 and 16, so
        /// a whole record needs 24 bytes.
        /// </summary>
        public const int AVERAGE_RESUME_OFFSET = 16;
        
        public const ushort REQUIRED_RECORD_TYPE = (ushort)0;

        public uint ResumeCount
        {
            get;
            set;
        }

        public ulong FullResume
        {
            get;
            set;
        }

        public ulong AverageResume
        {
            get;
            set;
        }
    }

    public class BasicS3SuspendPerformanceRecord : BasicS3PerformanceRecord
    {
        public const int SUSPEND_START_OFFSET = 4;
        /// <summary>
        /// The suspend payload is two 8-byte values at offsets 4 and 12, ending at byte 20.
        /// </summary>
        public const int SUSPEND_END_OFFSET = 12;

        public const ushort REQUIRED_RECORD_TYPE = (ushort)1;

        public ulong SuspendStart
        {
            get;
            set;
        }

        public ulong SuspendEnd
        {
            get;
            set;
        }
    }
}
