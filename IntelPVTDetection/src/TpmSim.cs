/*
 * Replays recorded TPM traffic instead of talking to a TPM device. Before any call is served, the
 * constructor derives two lookups from the recorded command/response list: a size per NV index,
 * taken from the failed reads, and success and failure response bytes per index, taken from the
 * read entries. GetTpmCmdRspPair and GetTpm20CmdRspPair answer by exact byte match against the
 * recorded commands. submit instead builds NV read replies of the requested length from the
 * lookups, so it does not need a recording for every offset. Only the four index strings tested in
 * the two builder methods ever get lookup entries.
 */
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Detection;

namespace Intel.PVT.Detection
{
    public class TpmSim : ITpmCmdRsp
    {
        /// <summary>
        /// Start of the INDEX in byte array
        /// </summary>
        internal const int NV_INDEX_FIRST_BYTE_OFFSET = 14;

        /// <summary>
        /// starting size in Byte arr to store size of the response
        /// </summary>
        internal const int NV_RESP_LENGTH_OFFSET = 5;

        /// <summary>
        /// Stores the Tag ID + (size + index) 21 
        /// </summary>
        internal const uint NV_INDEX_TAG_AND_PARAM_SIZE = 21;

        /// <summary>
        /// offset to start INDEX value in read cmd frame
        /// </summary>
        internal const uint NV_READINDEX_INDEX_OFFSET = 10;

        /// <summary>
        /// Result code of a read on a non-existing index
        /// </summary>
        internal const string TDDL_BAD_INDEX = "2";

        /// <summary>
        /// Offset in Rsp buffer to get index rsp Length
        /// </summary>
        private const uint RSP_SIZE_IN_BUFFER_INDEX = 5;

        /// <summary>
        /// Dictionary of INDEX, Response: RSP bytes of the failed read for the index
        /// </summary>
        private readonly Dictionary<string, byte[]> _failedIndexRspBytesPair;

        /// <summary>
        /// Dictionary of INDEX, Response: RSP bytes of the successful read for the index
        /// </summary>
        private readonly Dictionary<string, byte[]> _indexRspBytesPair;

        /// <summary>
        /// Stores value pair of Index :Size
        /// </summary>
        private readonly Dictionary<string, ulong> _indexSizePair;

        /// <summary>
        /// Every lookup scans the recorded entries in list order, so when two entries carry the
        /// same command bytes, the earlier one always answers.
        /// </summary>
        private readonly List<TPMData> _tpmDataList;

        #region Ctor
        /// <summary>
        /// Creates the simulator from the list of cmd-response pairs.
        /// </summary>
        /// <param name="cmdRspList">List of cmd-response</param>
        public TpmSim(List<TPMData> cmdRspList)
        {
            _tpmDataList = cmdRspList;
            _indexSizePair = new Dictionary<string, ulong>();
            _indexRspBytesPair = new Dictionary<string, byte[]>();
            _failedIndexRspBytesPair = new Dictionary<string, byte[]>();
            // Each builder reads only the list, so their order does not matter. Both must finish
            // before submit runs, because submit indexes the dictionaries without checking for
            // missing keys.
            CalculateNvIndex();
            BuildIndexRspBytesDictionary();
        }
        #endregion
        /// <summary>
        /// Returns the simulated response for the given TPM command.
        /// </summary>
        public byte[] GetTpmCmdRspPair(byte[] tpmCmd)
        {
            foreach (TPMData entry in _tpmDataList)
            {
                // Matching compares the whole byte sequence, so a command that differs in any
                // byte, or in length, finds no entry.
                if (entry.CmdBuff.Bytes.SequenceEqual(tpmCmd))
                {
                    // Contains also matches "FAILED_TPM_READ_DATA". A read entry whose Success is
                    // not the success code skips both branches below, because the else-if belongs
                    // to this read test. Such an entry falls through and returns its recorded
                    // response unchanged.
                    if (entry.CmdType.Contains("TPM_READ_DATA"))
                    {
                        // Success is compared with the uppercase hexadecimal text of the result
                        // enum value, so the input file must store result codes in that form.
                        if (entry.Success.Equals(TpmLib.TDDL_RESULT.TDDL_E_SUCCESS.ToString("X")))
                        {
                            // The 4-byte big-endian value at offset 5 of the recorded response
                            // sets how many bytes to keep. For example, bytes 00 00 00 1A there
                            // give 26, so the first 26 bytes are returned, or the whole response
                            // if it is shorter.
                            ulong indexSize = GetNvIndexOffsetFromCommandBuffer(entry.RspBuff.Bytes, NV_RESP_LENGTH_OFFSET);
                            var nvIndex = entry.RspBuff.Bytes.Take((int)indexSize).ToArray();

                            // Set the response length in TPM response buffer.
                            nvIndex[NV_RESP_LENGTH_OFFSET] = (byte)nvIndex.Length;
                            return nvIndex;
                        }
                    }
                    else if ((entry.Success.Equals(TpmLib.TPM_RESULT.TPM_E_BADINDEX.ToString("X"))) ||
                             (entry.Success.Equals(TDDL_BAD_INDEX)))
                    {
                        // A non-read entry whose Success is the bad-index code is replayed as an
                        // exception instead of as response bytes. The code may appear in hex or as
                        // the plain "2" of TDDL_BAD_INDEX. The exception carries code 2 and both
                        // recorded buffers.
                        throw new TpmLib.TpmLibException("Index does not exist", 2, entry.CmdBuff.Bytes, entry.RspBuff.Bytes);
                    }

                    // Every other matched entry returns its recorded response bytes as they are,
                    // and this includes failed reads.
                    return entry.RspBuff.Bytes;
                }
            }
            // Reaching here means no recorded command matched. Callers get an exception here,
            // whereas GetTpm20CmdRspPair returns null in the same case.
            throw new TpmLib.TpmLibException("Tpm Cmd response pair not found in simulation input");
        }

        /// <summary>
        /// Returns the simulated TPM2.0 response for the given command.
        /// </summary>
        public byte[] GetTpm20CmdRspPair(byte[] numberOfBytes, byte[] tpmCmd)
        {
            // The TPM2.0 path is a pure replay: the first exact command match wins, reads and
            // error codes get no special handling, and null signals that nothing matched.
            foreach (TPMData entry in _tpmDataList)
            {
                if (entry.CmdBuff.Bytes.SequenceEqual(tpmCmd))
                {
                    return entry.RspBuff.Bytes;
                }
            }

            return null;
        }

         /// <summary>
        /// Executes Tpm Read Index command and returns the result
        /// </summary>
        /// <param name="cmd"> Tpm Read command without padding</param>
        /// <param name="rsp">OUT parameter - The read response should be written into rsp</param>
        /// <returns>Returns 0 for success, otherwise ddlLayer error code for failure</returns>
        public uint submit(byte[] cmd, out byte[] rsp)
        {
            rsp = null;
            // The NV index is read big-endian from bytes 10 to 13 and formatted as uppercase hex
            // without leading zeros, so bytes 50 00 00 02 become "50000002", matching the keys
            // built at construction. An index with no recorded failed read is absent from
            // _indexSizePair, so the lookup below throws KeyNotFoundException.
            var index = ((ulong)((cmd[10] << 24) | (cmd[11] << 16) | (cmd[12] << 8) | cmd[13])).ToString("X");
            // The requested offset comes from the next four bytes, 14 to 17, read in the same
            // big-endian order.
            var indexOffset = GetNvIndexOffsetFromCommandBuffer(cmd, NV_INDEX_FIRST_BYTE_OFFSET);
            
            // If index size is 0 then return the failed index rsp pair 
            if (_indexSizePair[index] == 0)
            {
                rsp = _failedIndexRspBytesPair[index];
                return 2;
            }
            
            // For success response index should be less compared to index size.
            if (indexOffset <= _indexSizePair[index] - 1)
            {
                // The stored value is the failed read's trailing value minus 1, and the test above
                // subtracts 1 again. So a failed read recorded with 100 stores 99, offsets 0 to 98
                // succeed, and offset 99 and above take the failure branch below.
                foreach (KeyValuePair<string, byte[]> indexRspData in _indexRspBytesPair)
                {
                    if (indexRspData.Key == index)
                    {
                        // The reply is the first 21 + offset bytes of the recorded successful
                        // response. For offset 10 that is 31 bytes, and byte 5 is then overwritten
                        // with 31. If the recording is shorter, Take returns all of it, and byte 5
                        // gets that real length.
                        rsp = indexRspData.Value.Take((int)(NV_INDEX_TAG_AND_PARAM_SIZE + indexOffset)).ToArray();

                        // Set the response length in TPM response buffer.
                        rsp[NV_RESP_LENGTH_OFFSET] = (byte)rsp.Length;
                        return 0;
                    }
                }
                rsp = _indexRspBytesPair[index];
                return 0;
            }
            
            // If the index exceeds the size limit then return the failed index rsp
            if (indexOffset > _indexSizePair[index] - 1)
            {
                // Offsets past the derived size replay the recorded failed response and return
                // result 17.
                var failedRsp = _failedIndexRspBytesPair[index];
                rsp = failedRsp;
                return 17;
            }
            return 0;
        }

        /// <summary>
        /// Builds a dictionary of IndexRspBytesPair.
        /// </summary>
        private void BuildIndexRspBytesDictionary()
        {
            // Each entry is tagged with an index by substring search on CmdType. The search tries
            // 50000002, 50000003, 50000001 and 50000004 in that order, so a CmdType naming several
            // counts only for the first one found. Entries naming none of them are ignored.
            foreach (TPMData entry in _tpmDataList)
            {
                string index = null;
                if (entry.CmdType.Contains("50000002"))
                {
                    index = "50000002";
                }
                else if (entry.CmdType.Contains("50000003"))
                {
                    index = "50000003";
                }
                else if (entry.CmdType.Contains("50000001"))
                {
                    index = "50000001";
                }
                else if (entry.CmdType.Contains("50000004"))
                {
                    index = "50000004";
                }

                // "FAILED_TPM_READ_DATA" also contains "TPM_READ_DATA", so only Success decides
                // between success and failure. The first successful read per index is kept and
                // later ones are skipped.
                if (entry.CmdType.Contains("TPM_READ_DATA")
                    && entry.Success.Equals(TpmLib.TDDL_RESULT.TDDL_E_SUCCESS.ToString("X"))
                    && index != null)
                {
                    if (!_indexRspBytesPair.ContainsKey(index))
                        _indexRspBytesPair.Add(index, entry.RspBuff.Bytes);
                }

                if (entry.CmdType.Contains("TPM_READ_DATA")
                    && !entry.Success.Equals(TpmLib.TDDL_RESULT.TDDL_E_SUCCESS.ToString("X"))
                    && index != null)
                {
                    // Failed reads use Add without a key check, so a second failed read for the
                    // same index throws ArgumentException and the constructor fails.
                    _failedIndexRspBytesPair.Add(index, entry.RspBuff.Bytes);
                }
            }
        }

        /// <summary>
        /// Reads the argument value from the command buffer and returns
        /// </summary>
        private ulong GetNvIndexOffsetFromCommandBuffer(byte[] cmdBuffer, int startOffset)
        {
            // Decodes the four bytes starting at startOffset as a big-endian unsigned value; for
            // example, 00 00 01 00 gives 256. A buffer shorter than four bytes gives 0.
            ulong indexOffset = 0;
            if (cmdBuffer.Length >= 4)
            {
                indexOffset = ((ulong)((cmdBuffer[startOffset] << 24) | (cmdBuffer[startOffset + 1] << 16) | (cmdBuffer[startOffset + 2] << 8) | cmdBuffer[startOffset + 3]));
            }
            return indexOffset;
        }

        /// <summary>
        /// Calculates the size of each Nv index from the failed read commands
        /// </summary>
        private void CalculateNvIndex()
        {
            
            foreach (TPMData entry in _tpmDataList)
            {
                
                // Calculate the index of Read response size for index values 50000001-50000004
                // Since index offset requires the size to be less from the index number we need to subtract 1
                if (entry.CmdType.Contains("FAILED_TPM_READ_DATA"))
                {
                    string index = null;
                    if (entry.CmdType.Contains("50000002"))
                    {
                        index = "50000002";
                    }
                    else if (entry.CmdType.Contains("50000003"))
                    {
                        index = "50000003";
                    }
                    else if (entry.CmdType.Contains("50000001"))
                    {
                        index = "50000001";
                    }
                    else if (entry.CmdType.Contains("50000004"))
                    {
                        index = "50000004";
                    }

                    // The size is the value in the last four bytes of the failed command. For an
                    // 18-byte read command, these are the same bytes that submit reads as the
                    // offset.
                    ulong indexSize = GetNvIndexOffsetFromCommandBuffer(entry.CmdBuff.Bytes, entry.CmdBuff.Bytes.Length - 4);

                    if (index != null)
                        _indexSizePair.Add(index, indexSize - 1);
                }
            }
        }
    
    }
}
