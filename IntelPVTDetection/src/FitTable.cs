/*
 * The firmware interface table (FIT) of the BIOS image, read over memory-mapped I/O. The
 * constructor reads the FIT pointer at 0xFFFFFFC0 and, when it falls in the flash window, the
 * 16-byte header entry at that address; when the header carries the "_FIT_   " signature it reads
 * every entry that the header's size counts, the header included. The flags say how far the
 * reading got, so FitTableValidator and the platform dump can look at the parts on their own.
 * FitTableEntry decodes one entry: the address qword (bytes 0-7) and the qword after it, which
 * holds size (bits 23:0), reserved (31:24), version (47:32), type (54:48) and C_V/checksum.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// The FIT pointer, header and entries of the platform's BIOS image
    /// </summary>
    public class FitTable
    {
        private const string THIS_MODULE = "FitTable";

        private const ulong FIT_POINTER_ADDR = 0xFFFFFFC0;
        /// <summary>
        /// The pointer must lie in the top 16 MB, below the pointer's own entry: 0xFF000000 up to
        /// 0xFFFFFFB0, both accepted.
        /// </summary>
        private const uint FIT_POINTER_BOUND_LOWER = 0xFF000000;
        private const uint FIT_POINTER_BOUND_HIGH = 0xFFFFFFB0;
        private const ulong FIT_SIGNATURE_HEX = 0x20205F5449465F5F; // "_FIT_   "
        private const uint FIT_ENTRY_SIZE = 0x10;

        private readonly List<FitTableEntry> _table = new List<FitTableEntry>();

        /// <summary>
        /// Reads the table through the engine-wide DetectionEngine.Mmio.
        /// </summary>
        public FitTable() : this(DetectionEngine.Mmio) { }

        /// <summary>
        /// Reads the pointer, then the header, then the entries; each step runs only when the one
        /// before it passed. Read errors of the MMIO source reach the caller.
        /// </summary>
        public FitTable(IMmio mmio)
        {
            using (new Tracer(THIS_MODULE))
            {
                FitTableAddr = mmio.MMIoRead_32(FIT_POINTER_ADDR);
                IsPointerValid = FitTableAddr >= FIT_POINTER_BOUND_LOWER && FitTableAddr <= FIT_POINTER_BOUND_HIGH;
                if (!IsPointerValid)
                {
                    Logger.Write(string.Format("FIT pointer is invalid = 0x{0:X}.", FitTableAddr), THIS_MODULE, 1);
                    return;
                }

                FitHeader = ReadEntry(mmio, FitTableAddr);
                IsHeaderValid = FitHeader.GetAddress() == FIT_SIGNATURE_HEX;
                if (!IsHeaderValid)
                {
                    Logger.Write(string.Format("FIT signature is invalid = 0x{0:X}.", FitHeader.GetAddress()), THIS_MODULE, 1);
                    return;
                }

                // The header's size counts entries, the header itself being entry 0.
                TableSize = FitHeader.GetSize();
                for (uint i = 0; i < TableSize; i++)
                {
                    _table.Add(ReadEntry(mmio, (ulong)FitTableAddr + i * FIT_ENTRY_SIZE));
                }
                Logger.Write(string.Format("FIT table at 0x{0:X} with {1} entries.", FitTableAddr, TableSize), THIS_MODULE, 4);
            }
        }

        /// <summary>
        /// The value read at 0xFFFFFFC0, whether or not it is a valid pointer
        /// </summary>
        public uint FitTableAddr { get; private set; }

        /// <summary>
        /// True when the pointer lies between 0xFF000000 and 0xFFFFFFB0
        /// </summary>
        public bool IsPointerValid { get; private set; }

        /// <summary>
        /// True when the entry at the pointer carries the FIT signature
        /// </summary>
        public bool IsHeaderValid { get; private set; }

        /// <summary>
        /// True when pointer and header are valid, so that Table holds the entries
        /// </summary>
        public bool IsTableValid { get { return IsPointerValid && IsHeaderValid; } }

        /// <summary>
        /// The header entry; null when the pointer is invalid
        /// </summary>
        public FitTableEntry FitHeader { get; private set; }

        /// <summary>
        /// Number of entries, header included, as the header states; 0 until the header is valid
        /// </summary>
        public uint TableSize { get; private set; }

        /// <summary>
        /// The entries in table order, the header first; empty unless IsTableValid
        /// </summary>
        public List<FitTableEntry> Table { get { return _table; } }

        /// <summary>
        /// One 16-byte entry as two qwords, each read low dword first.
        /// </summary>
        private static FitTableEntry ReadEntry(IMmio mmio, ulong address)
        {
            ulong first = ((ulong)mmio.MMIoRead_32(address + 4) << 32) | mmio.MMIoRead_32(address);
            ulong second = ((ulong)mmio.MMIoRead_32(address + 12) << 32) | mmio.MMIoRead_32(address + 8);
            return new FitTableEntry(first, second);
        }
    }

    /// <summary>
    /// One 16-byte FIT entry
    /// </summary>
    public class FitTableEntry
    {
        private readonly ulong _address;
        private readonly ulong _attributes;

        /// <param name="address">Bytes 0-7: the address the entry points to (the signature, for the header)</param>
        /// <param name="attributes">Bytes 8-15: size, reserved, version, type and checksum</param>
        public FitTableEntry(ulong address, ulong attributes)
        {
            _address = address;
            _attributes = attributes;
        }

        public ulong GetAddress()
        {
            return _address;
        }

        /// <summary>
        /// Bits 23:0, in 16-byte units (for the header: the number of entries)
        /// </summary>
        public uint GetSize()
        {
            return (uint)(_attributes & 0xFFFFFF);
        }

        /// <summary>
        /// Bits 31:24
        /// </summary>
        public uint GetReserved()
        {
            return (uint)((_attributes >> 24) & 0xFF);
        }

        /// <summary>
        /// Bits 47:32, e.g. 0x100 for version 1.00
        /// </summary>
        public uint GetVersion()
        {
            return (uint)((_attributes >> 32) & 0xFFFF);
        }

        /// <summary>
        /// Bits 54:48 (bit 55 is the checksum-valid flag): 0 header, 1 microcode, 0x7F skip
        /// </summary>
        public uint GetFitType()
        {
            return (uint)((_attributes >> 48) & 0x7F);
        }
    }
}
