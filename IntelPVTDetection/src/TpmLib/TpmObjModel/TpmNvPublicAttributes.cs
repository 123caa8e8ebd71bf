/*
 * Decodes a six-byte NV attributes block into a structure tag and a 32-bit permission bitfield,
 * then exposes each permission as a boolean by testing one bit position of that field. The
 * constructor does all parsing once: it keeps a copy of the input for AsString, reads the tag from
 * the first two bytes and the bitfield from the four that follow. Nothing checks the tag at
 * construction, so callers read IsValid to learn whether the block carried the NV attributes tag.
 */
namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// Maps to TPM Structure TPM_NV_ATTRIBUTES in the TPM Main Part 2.  This is the 
    /// permissions member of the index public data.  This class is used to Make() a 
    /// TpmNvPublicAttributes object.  
    /// </summary>
    public class TpmNvPublicAttributes: ITpmNvPublicAttributes
    {
        // 6 bytes (WORD + UINT32)
        internal const int SIZOF_TPM_NV_PUBLICDATA_ATTRIBUTES = 6;

        // see align(1) struct TPM_NV_ATTRIBUTES in tpm_structures.h
        private const int TPM_NV_PER_READ_STCLEAR = 31;
        /// <summary>
        /// These values are bit positions within the bitfield, not masks; each matching property
        /// passes one to TpmLibUtils.TestBit, so TpmNvPerAuthread tests position 18 and
        /// TpmNvPerPpwrite tests position 0.
        /// </summary>
        private const int TPM_NV_PER_AUTHREAD = 18;
        private const int TPM_NV_PER_OWNERREAD = 17;
        private const int TPM_NV_PER_PPREAD = 16;
        private const int TPM_NV_PER_GLOBALLOCK = 15;
        private const int TPM_NV_PER_WRITE_STCLEAR = 14;
        private const int TPM_NV_PER_WRITEDEFINE = 13;
        private const int TPM_NV_PER_WRITEALL = 12;
        private const int TPM_NV_PER_AUTHWRITE = 2;
        private const int TPM_NV_PER_OWNERWRITE = 1;
        private const int TPM_NV_PER_PPWRITE = 0;
        
        /// <summary>
        /// Permission bits read once at construction; every Tpm* flag property derives from this
        /// value alone.
        /// </summary>
        private readonly uint _bitField;
        private readonly byte[] _srcBytes;
        private readonly TPM_STRUCTURE_TAG _tag;

        /// <summary>
        /// Create an NV index permissions object from the byte array supplied
        /// </summary>
        /// <param name="srcBytes"></param>
        public TpmNvPublicAttributes(byte[] srcBytes)
        {
            _srcBytes = TpmLibUtils.DuplicateArray(srcBytes);
            // Bytes 0-1 hold the tag and bytes 2-5 the bitfield; these reads use the caller's
            // array, while the copy in _srcBytes only backs AsString.
            _tag = (TPM_STRUCTURE_TAG)TpmLibUtils.ConvertDataUshort(srcBytes, 0);
            _bitField = TpmLibUtils.ConvertDataUint(srcBytes, 2);
        }

        /// <summary>
        /// Hard Bitfield containing all NvPermission indexes
        /// </summary>
        public uint Bitfield
        {
            get { return _bitField; }
        }

        public TPM_STRUCTURE_TAG Tag
        {
            get
            {
                return _tag;
            }
        }

        public bool IsValid
        {
            get
            {
                // False for any tag other than the NV attributes tag, for example when the six
                // bytes were sliced from the wrong place in a response; the flag properties still
                // return bits in that case.
                return (Tag == TPM_STRUCTURE_TAG.TPM_TAG_NV_ATTRIBUTES);
            }
        }

        public string AsString
        {
            get { return TpmLibUtils.BytesToString(_srcBytes); }
        }

        public bool TpmNvPerReadStclear
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_READ_STCLEAR); }
        }

        public bool TpmNvPerAuthread
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_AUTHREAD); }
        }

        public bool TpmNvPerOwnerread
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_OWNERREAD); }
        }

        public bool TpmNvPerPpread
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_PPREAD); }
        }

        public bool TpmNvPerGloballock
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_GLOBALLOCK); }
        }

        public bool TpmNvPerWriteStclear
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_WRITE_STCLEAR); }
        }

        public bool TpmNvPerWritedefine
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_WRITEDEFINE); }
        }

        public bool TpmNvPerWriteall
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_WRITEALL); }
        }

        public bool TpmNvPerAuthwrite
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_AUTHWRITE); }
        }

        public bool TpmNvPerOwnerwrite
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_OWNERWRITE); }
        }

        public bool TpmNvPerPpwrite
        {
            get { return TpmLibUtils.TestBit(_bitField, TPM_NV_PER_PPWRITE); }
        }

    }
}
