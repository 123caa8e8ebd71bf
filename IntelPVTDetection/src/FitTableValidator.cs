/*
 * Checks the firmware interface table that is reached through memory-mapped reads: its pointer,
 * its header fields, its size limit, and the order and format of its microcode entries. A FitTable
 * built from the same IMmio instance supplies the parsed pointer, header and entry list. The entry
 * check also reads memory directly through that IMmio. Each check first looks at the table's
 * validity flags, so the checks can be called on their own and in any order. Most checks log their
 * result and return false on failure, but the microcode entry check throws TestFailureException
 * instead and only ever returns true.
 */
using System;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Common.Lib;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Provides methods to validate the fit table for a platform
    /// </summary>
    internal class FitTableValidator
    {
        private const string THIS_MODULE = "FitTableValidator";
        private readonly FitTable _table;
        private readonly Common.IMmio _mmio;

        /// <summary>
        /// Each entry takes 16 bytes, so a table of N entries spans N * 0x10 bytes from its start
        /// address.
        /// </summary>
        private const uint FIT_ENTRY_SIZE = 0x10; // Size in bytes of each entry in the fit table
        private const uint FIT_TABLE_BOUND = 0xFFFFFFC0; // FIT Table is not allowed to cross the 32b boundary

        private const uint VALID_FIT_HEADER_TYPE = 0x00;
        private const uint VALID_FIT_HEADER_VERSION = 0x100;
        private const uint VALID_FIT_HEADER_RESERVED = 0x00;

        private const uint FIT_ENTRY_UCODE_TYPE = 0x01;
        private const uint FIT_ENTRY_UCODE_HEADER = 0x01;
        /// <summary>
        /// The comparison below uses &gt;=, so an address equal to this value already fails and the
        /// highest accepted address is 0xFFFFFFFF.
        /// </summary>
        private const ulong FIT_ENTRY_UCODE_BOUND = 0x100000000; // Ucode Header is not allowed to be beyond 4GB
        /// <summary>
        /// The microcode walk ignores entries of this type and of header type 0x00, and they never
        /// count as the other entries that would break the ordering rule.
        /// </summary>
        private const uint FIT_ENTRY_TYPE_SKIP = 0x7F;
        private const uint FIT_ENTRY_TYPE_HEADER = 0x00;

        /// <summary>
        /// The parameterless form uses the engine-wide DetectionEngine.Mmio, and the table and the
        /// direct microcode header reads share whichever IMmio is given.
        /// </summary>
        public FitTableValidator() : this(DetectionEngine.Mmio) { }

        public FitTableValidator(Common.IMmio mmio)
        {
            _mmio = mmio;
            _table = new FitTable(mmio);
        }
        /// <summary>
        /// Validates the pointer to the FIT table
        /// </summary>
        /// <returns>True if the ponter is valid</returns>
        public bool ValidateFitPointer()
        {
            bool result = _table.IsPointerValid;
            Logger.Write(string.Format("ValidateFitPointer returns: {0}.", result), THIS_MODULE, 4);
            return result;
        }

        /// <summary>
        /// Validates the the header signature of the Fit Table
        /// </summary>
        /// <returns>True if valid</returns>
        public bool ValidateFitHeaderSignature()
        {
            // A bad pointer returns false at once without logging, so the header flag is only read
            // once a pointer exists.
            if (!_table.IsPointerValid)
                return false;

            bool result = _table.IsHeaderValid;
            Logger.Write(string.Format("ValidateFitHeaderSignature returns: {0}.", result), THIS_MODULE, 4);
            return result;
        }

        /// <summary>
        /// Validates the table size and that it doesnt cross the 4GB boundary
        /// </summary>
        /// <returns>True if valid</returns>
        public bool ValidateTableSize()
        {
            if (!_table.IsTableValid)
                return false;

            uint tableSize = _table.TableSize;
            // The end address, size times 16 plus the start address, must stay strictly below
            // 0xFFFFFFC0. For example, 4 entries at 0xFFFFFF00 end at 0xFFFFFF40 and pass, while
            // 12 entries end at 0xFFFFFFC0 and fail. A size of zero fails whatever the address.
            bool result = tableSize > 0 && ((tableSize * FIT_ENTRY_SIZE + _table.FitTableAddr) < FIT_TABLE_BOUND);

            Logger.Write(string.Format("ValidateTableSize returns: {0}.", result), THIS_MODULE, 4);
            return result;
        }

        /// <summary>
        /// Validates the Fit Header TYPE field
        /// </summary>
        /// <returns>True if valid</returns>
        public bool ValidateFitHeaderType()
        {
            if (!_table.IsTableValid)
                return false;

            var x = _table.FitHeader.GetFitType();
            bool result = x == VALID_FIT_HEADER_TYPE;
            Logger.Write(string.Format("ValidateFitHeaderType returns: {0}.", result), THIS_MODULE, 4);
            return result;
        }

        /// <summary>
        /// Validates the FIT Header VERSION field
        /// </summary>
        /// <returns>True if valid</returns>
        public bool ValidateFitHeaderVersion()
        {
            if (!_table.IsTableValid)
                return false;

            bool result = _table.FitHeader.GetVersion() == VALID_FIT_HEADER_VERSION;
            Logger.Write(string.Format("ValidateFitHeaderVersion returns: {0}.", result), THIS_MODULE, 4);
            return result;
        }

        /// <summary>
        /// Validates the FIT Header RESERVED field
        /// </summary>
        /// <returns>True if valid</returns>
        public bool ValidateFitHeaderReserved()
        {
            if (!_table.IsTableValid)
                return false;

            bool result = _table.FitHeader.GetReserved() == VALID_FIT_HEADER_RESERVED;
            Logger.Write(string.Format("ValidateFitHeaderReserved returns: {0}.", result), THIS_MODULE, 4);
            return result;
        }

        /// <summary>
        /// Validates the Fit Entries. Walks the table looking for entries having Type 01 (Ucode)
        /// </summary>
        /// <returns>True if Valid else false</returns>
        public bool ValidateFitUcodeEntries()
        {
            // Unlike the other checks, an absent or invalid table is reported by throwing rather
            // than by returning false.
            if (!_table.IsTableValid)
                throw new TestFailureException("FIT Table is not present or valid.");

            int ucodePatcheNumber = 0;
            // Set once any entry is seen that is neither skipped nor microcode; any microcode
            // entry found after that is an ordering failure.
            var otherFitProceeded = false;

            // Holds the most recent non-microcode entry and its index, overwritten each time, so
            // the ordering error can name the entry that came before.
            FitTableEntry unvaliableFitEntry = null;
            int unvaliableFitEntryPointer = 0;

            for (int i = 0; i < _table.Table.Count; i++)
            {
                uint fitType = _table.Table[i].GetFitType();
                if (fitType == FIT_ENTRY_TYPE_SKIP || fitType == FIT_ENTRY_TYPE_HEADER)
                    continue;
                // Check if Entry type is 0x01
                if (fitType == FIT_ENTRY_UCODE_TYPE) // Found ucode entry
                {//if other entries appear before ucode, it's strictly invalid
                    // Example: types 0,1,1,2 pass, but 0,1,2,1 throws at index 3 and reports entry
                    // #2 of type 2 as appearing before entry #3.
                    if (otherFitProceeded)
                        throw new TestFailureException(string.Format("FIT table entry out of order: Entry #{1} of type {0:X} appears before Entry#{2} of type 1", unvaliableFitEntry.GetFitType(), unvaliableFitEntryPointer, i));

                    ucodePatcheNumber++;

                    // If present, get the Address in the Ucode entry
                    ulong ucodeHeaderAddress = _table.Table[i].GetAddress();
                    // The address is checked before any memory access, so the 32-bit read below
                    // only ever targets the low 4GB.
                    if (ucodeHeaderAddress >= FIT_ENTRY_UCODE_BOUND) // Ucode header cannot be beyond 4GB
                        throw new TestFailureException("Incorrectly formatted ucode entry - address is beyond 4GB.");

                    // Checks that the first 4 bytes of the Ucode address in the Ucode entry should be [0xFFFFFFFF] or [0x00000001]
                    uint headerVersion = _mmio.MMIoRead_32(ucodeHeaderAddress);
                    // The first dword at the microcode address must be 1 or 0xFFFFFFFF, and the
                    // first entry with any other value ends the whole walk with a failure.
                    if (headerVersion != FIT_ENTRY_UCODE_HEADER && headerVersion != uint.MaxValue)
                        throw new TestFailureException("Incorrectly formatted ucode patch - header version is not 0x01.");
                }
                else
                {
                    otherFitProceeded = true;
                    unvaliableFitEntry = _table.Table[i];
                    unvaliableFitEntryPointer = i;
                }
            }

            // A table that holds only header, skip or other entries still fails, because at least
            // one microcode entry is required.
            if (ucodePatcheNumber == 0)
                throw new TestFailureException("No ucode patch entries found.");

            return true;
        }
    }
}
