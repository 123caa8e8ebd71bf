/*
 * Byte helpers of the TPM library. TPM commands and responses carry their fields big-endian
 * ("TPM wire order"), whatever the host's order: the converters read and write them that way.
 * Offsets come as int or uint, so both overloads exist. A read past the end of a buffer throws
 * (IndexOutOfRangeException), which the response wrappers report as an unreadable field.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace TpmLib
{
    public static class TpmLibUtils
    {
        private const string LOG_CAT = "TpmLib";

        /// <summary>
        /// Reads the big-endian 32-bit value at offset, e.g. 00 00 01 08 gives 0x108
        /// </summary>
        public static uint ConvertDataUint(byte[] buf, int offset)
        {
            return (uint)((buf[offset] << 24) | (buf[offset + 1] << 16) | (buf[offset + 2] << 8) | buf[offset + 3]);
        }

        public static uint ConvertDataUint(byte[] buf, uint offset)
        {
            return ConvertDataUint(buf, (int)offset);
        }

        /// <summary>
        /// Reads the big-endian 16-bit value at offset, e.g. 00 1F gives 0x1F
        /// </summary>
        public static ushort ConvertDataUshort(byte[] buf, int offset)
        {
            return (ushort)((buf[offset] << 8) | buf[offset + 1]);
        }

        public static ushort ConvertDataUshort(byte[] buf, uint offset)
        {
            return ConvertDataUshort(buf, (int)offset);
        }

        /// <summary>
        /// Writes value big-endian into the four bytes at offset; used to patch an index, an
        /// offset or a size into a copy of a command template.
        /// </summary>
        public static void SetBufValueUint(uint value, ref byte[] buf, uint offset)
        {
            buf[offset] = (byte)(value >> 24);
            buf[offset + 1] = (byte)(value >> 16);
            buf[offset + 2] = (byte)(value >> 8);
            buf[offset + 3] = (byte)value;
        }

        /// <summary>
        /// True when bit number bit (0 = least significant) is set
        /// </summary>
        public static bool TestBit(uint bits, int bit)
        {
            return (bits & (1u << bit)) != 0;
        }

        /// <summary>
        /// A copy of the array, so a command template is never patched in place
        /// </summary>
        public static byte[] DuplicateArray(byte[] src)
        {
            return (byte[])src.Clone();
        }

        /// <summary>
        /// The bytes as hex pairs separated by spaces, e.g. "00 17 00 00 20 02"
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        /// <summary>
        /// Logs the bytes under a title. A null array throws ArgumentNullException: a TPM 2.0
        /// command that got no response fails here, and the TPM checks read that as "absent".
        /// </summary>
        public static void LogByteArray(byte[] bytes, string title)
        {
            Logger.Write(title + ": " + BytesToString(bytes), LOG_CAT, 4);
        }
    }
}
