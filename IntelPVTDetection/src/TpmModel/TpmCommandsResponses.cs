/*
 * Builds typed objects from raw TPM 2.0 responses. Each Make method sends a fixed command buffer
 * through DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair. It then hands the raw reply to a private
 * MakeInstanceFromValidatedBuffer, which runs the shared Tpm20Response.ValidateResponseBytes check
 * and wraps the command and reply only when that check passes; otherwise it returns an empty
 * instance. Tpm20Response supplies the header readers (size at offset 2, return code at offset 6)
 * that the validation and the subclasses both use. Tpm20VersionInfo re-reads its version,
 * specification, firmware and vendor fields from the stored RspBytes on every property access, so
 * nothing is cached and every property needs a full-length validated reply.
 */
using Intel.PVT.Detection.TpmModel;
using System;
using System.Linq;
using System.Text;

namespace Intel.PVT.Detection.TpmModel
{
    /// <summary>
    /// Tpm20NVReadPublicResponseSGX of Tpm response object/class
    /// </summary>
    public class Tpm20NVReadPublicResponseSGX1C10104 : Tpm20NVReadPublicResponseSGX
    {
        /// <summary>
        /// Tpm20NVReadPublicResponseSGX constructor
        /// </summary>
        public Tpm20NVReadPublicResponseSGX1C10104(byte[] command, byte[] response) : base(command, response) { }

        /// <summary>
        /// Tpm20NVReadPublicResponseSGX constructor
        /// </summary>
        public Tpm20NVReadPublicResponseSGX1C10104() { }

        /// <summary>
        /// returns a Tpm20NVReadPublicResponseSGX from a raw response from Tpm 20
        /// </summary>
        /// <returns></returns>
        public static Tpm20NVReadPublicResponseSGX1C10104 Make()
        {
            // The command is logged before it is sent and the reply right after, so both appear in
            // the log whether or not the reply later passes validation.
            TpmLib.TpmLibUtils.LogByteArray(TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicSGX_1C10104_Cmd, "SGX 1C10104 Index command");
            var rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicSGX_1C10104_Cmd);
            TpmLib.TpmLibUtils.LogByteArray(rsp, "SGX 1C10104 Index Response");
            return MakeInstanceFromValidatedBuffer(rsp);
        }

        private static Tpm20NVReadPublicResponseSGX1C10104 MakeInstanceFromValidatedBuffer(byte[] rsp)
        {
            // A minimum of 10 bytes covers every header field that ValidateResponseBytes reads:
            // the 2-byte tag at 0, the 4-byte size at 2 and the 4-byte return code at 6.
            if (Tpm20Response.ValidateResponseBytes(rsp, 10, TPM20_TAG_NV_READPUBLIC, "SGX 1C10104 Index"))
            {
                return new Tpm20NVReadPublicResponseSGX1C10104(TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicSGX_1C10104_Cmd, rsp);
            }

            // On any failed check the caller gets an instance from the parameterless constructor,
            // not null, so callers must tell a valid result from an empty one themselves.
            return new Tpm20NVReadPublicResponseSGX1C10104();
        }

    }

    // Tpm20Response is built from Tpm20Response.cs, whose ValidateResponseBytes throws on a bad
    // reply as the NV_ReadPublic wrappers expect; this copy, which answers false, stays out.
#if TPM20RESPONSE_RETURNS_FALSE
    /// <summary>
    /// Tpm 20 Response
    /// </summary>
    public class Tpm20Response : TpmLib.TpmObjModel.TpmResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Tpm20Response() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public Tpm20Response(byte[] cmd, byte[] rsp) : base(cmd, rsp) { }

        /// <summary>
        /// Constructor wrapping an existing Tpm response
        /// </summary>
        /// <param name="rsp"></param>
        public Tpm20Response(TpmLib.TpmObjModel.TpmResponse rsp) : base(rsp) { }

        /// <summary>
        /// The tag at 0 is read as a ushort, and the size at 2 runs up to the return code at 6, so
        /// the fixed header is 10 bytes long.
        /// </summary>
        private const int TPM2_RESPONSE_STATUS_OFFSET = 6;
        private const int TPM2_RESPONSE_SIZE_OFFSET = 2;

        /// <summary>
        /// Return the Response code of the Response given
        /// </summary>
        /// <param name="resp">The Response whose Response code the user wants to know</param>
        /// <returns>The Response code of the Response supplied as an argument</returns>
        public static UInt32 ReturnCode(Byte[] resp)
        {
            // This does no length check, so resp must hold at least 10 bytes.
            // ValidateResponseBytes calls it only after its own length test.
            return (uint)TpmLib.TpmLibUtils.ConvertDataUint(resp, TPM2_RESPONSE_STATUS_OFFSET);
        }

        /// <summary>
        /// Get the Response Size of the response
        /// </summary>
        /// <param name="resp">The Response data</param>
        /// <returns>The Response size</returns>
        public static UInt32 GetResponseSize(Byte[] resp)
        {
            // A null reply is logged and yields size 0 instead of throwing. A non-null reply must
            // still be long enough to hold the 4-byte value at offset 2.
            if (resp == null)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    "TPM 2.0: Attempt to determine ResponseSize from null value", "Tpm20Response", 4);
                return 0;
            }
            return (uint)TpmLib.TpmLibUtils.ConvertDataUint(resp, TPM2_RESPONSE_SIZE_OFFSET);
        }

        /// <summary>
        /// Runs three checks in a fixed order and stops at the first failure, which it logs at
        /// priority 4 and answers with false. The checks are: length at least minSize, return code
        /// zero, then tag equal to reqTag. The length test comes first so that the reads at offsets
        /// 0 to 9 stay inside the buffer whenever minSize is at least 10. respBytes must not be
        /// null, because its Length is read directly.
        /// </summary>
        protected static bool ValidateResponseBytes(byte[] respBytes, int minSize, int reqTag, string respName)
        {
            if (respBytes.Length < minSize)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    string.Format("TPM 2.0 invalid [{0}] response length: 0x{1:X}, expected: 0x{2:X}",
                    respName, respBytes.Length, minSize), "Tpm20Response", 4);
                return false;
            }
            // Any non-zero return code fails, whatever its value. For example 0x100 is logged as
            // "response status: 0x100".
            var retCode = ReturnCode(respBytes);
            if (retCode != 0)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    string.Format("TPM 2.0 {0} response status: 0x{1:X}", respName, retCode),
                    "TpmResponse", 4);
                return false;
            }
            // The 2-byte tag is widened to int before it is compared with reqTag.
            var tag = TpmLib.TpmLibUtils.ConvertDataUshort(respBytes, 0);
            if (tag != reqTag)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    string.Format("TPM 2.0 {0} response tag: 0x{1:X} required: 0x{2:X}", respName, tag, reqTag),
                    "TpmResponse", 4);
                return false;
            }
            return true;
        }
    }
#endif
    /// <summary>
    /// TpmVersionInfo of Tpm response object/class
    /// </summary>
    public class Tpm20VersionInfo : Tpm20Response
    {
        /// <summary>
        /// Tpm Version info object constructor
        /// </summary>
        /// <param name="command">Raw command</param>
        /// <param name="response">Raw response</param>
        public Tpm20VersionInfo(byte[] command, byte[] response) : base(command, response) { }

        /// <summary>
        /// Tpm Version info object constructor
        /// </summary>
        public Tpm20VersionInfo() { }

        /// <summary>
        /// returns a Tpm20VersionInfo from a raw response from Tpm 20
        /// </summary>
        /// <returns></returns>
        public static Tpm20VersionInfo Make()
        {
            // The capability query follows the same send-then-validate path as the other Make
            // methods, but it does not log the raw command or reply.
            return MakeInstanceFromValidatedBuffer(DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.Tpm20GetCapCommandSize, TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.Tpm20GetCapabilitiesAll));
        }

        private static Tpm20VersionInfo MakeInstanceFromValidatedBuffer(byte[] rsp)
        {
            // The minimum length here is the size the reply declares in its own header. A reply
            // that declares 0x1B0 bytes but holds only 0x1A0 therefore fails the length test.
            if (Tpm20Response.ValidateResponseBytes(rsp, (int)Tpm20Response.GetResponseSize(rsp), 0x8001, "Capabilities"))
            {
                return new Tpm20VersionInfo(TpmLib.TddlAccess.TddlAccessTpmCmdBuffs.Tpm20GetCapabilitiesAll, rsp);
            }

            return new Tpm20VersionInfo();
        }

        #region Response values

        /// <summary>
        /// These offsets step by 8 from 23, and each property below reads the value at its own
        /// offset from RspBytes.
        /// </summary>
        private const int TPM_VERSION_OFFSET = 23;
        private const int TPM_SPEC_LEVEL_OFFSET = 31;
        private const int TPM_SPEC_REVISION_OFFSET = 39;
        private const int TPM_SPEC_DAY_OFFSET = 47;
        private const int TPM_SPEC_YEAR_OFFSET = 55;
        private const int TPM_FIRMWARE_VERSION1_OFFSET = 111;
        private const int TPM_FIRMWARE_VERSION2_OFFSET = 119;
        private const int TPM_MANUFACTURER_OFFSET = 63;
        private const int TPM2_GET_CAPABILITIES_RESPONSE_STATUS_OFFSET = 6;
        private const int TPM2_STRUCT_SIZE_OFFSET = 2;

        /// <summary>
        /// The enum is zero-based, so the month index found by SpecDayMonth's loop maps straight to
        /// its name through Enum.GetName.
        /// </summary>
        private enum Months
        {
            January = 0,
            February,
            March,
            April,
            May,
            June,
            July,
            August,
            September,
            October,
            November,
            December
        }

        /// <summary>
        /// Tpm Version info version of the response
        /// </summary>
        public int ResponseSize
        {
            get
            {
                // Reads the same offset as the static GetResponseSize, but from the stored
                // RspBytes rather than from a passed-in buffer.
                return (int)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM2_STRUCT_SIZE_OFFSET);
            }
        }

        /// <summary>
        /// Tpm Version major info version of the response
        /// </summary>
        public int VerMajor
        {
            get
            {
                // Decodes four bytes at offset 23 as ASCII and parses the first character. For
                // text "2.0" plus one more byte this gives 2, and it throws FormatException if
                // that character is not a digit.
                return int.Parse(new System.Text.ASCIIEncoding().GetString(RspBytes, TPM_VERSION_OFFSET, 4).Substring(0, 1));
            }
        }

        /// <summary>
        /// Tpm Version minor info version of the response
        /// </summary>
        public int VerMinor
        {
            get
            {
                // Parses the third character of the same four-byte ASCII text, so "2.0" gives 0.
                // Only a single digit is read, whatever follows it.
                return int.Parse(new System.Text.ASCIIEncoding().GetString(RspBytes, TPM_VERSION_OFFSET, 4).Substring(2, 1));
            }
        }

        /// <summary>
        /// Tpm Version SpecLevel of the response
        /// </summary>
        public int SpecLevel
        {
            get
            {
                return (int)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_SPEC_LEVEL_OFFSET);
            }
        }

        /// <summary>
        /// Tpm Version specification revision of the response
        /// </summary>
        public int SpecRevision
        {
            get
            {
                return (int)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_SPEC_REVISION_OFFSET);
            }
        }

        /// <summary>
        /// Tpm Version Spec Year of the response
        /// </summary>
        public int SpecYear
        {
            get
            {
                return (int)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_SPEC_YEAR_OFFSET);
            }
        }

        /// <summary>
        /// Tpm Version firmware of the response
        /// </summary>
        public UInt64 FirmwareVersion
        {
            get
            {
                UInt64 fwVersion1 = (UInt64)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_FIRMWARE_VERSION1_OFFSET);
                UInt64 fwVersion2 = (UInt64)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_FIRMWARE_VERSION2_OFFSET);
                // The first value becomes the high 32 bits and the second the low 32 bits. For
                // example 0x1 and 0x2 give 0x0000000100000002.
                return (fwVersion1 << 32) | fwVersion2;
            }
        }

        /// <summary>
        /// Return numeric day of year
        /// </summary>
        public int SpecDayOfYear
        {
            get
            {
                return (int)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_SPEC_DAY_OFFSET);
            }
        }

        /// <summary>
        /// Return month and day from day of year
        /// </summary>
        public string SpecDayMonth
        {
            get
            {
                // Converts a day-of-year count into "day MonthName" by subtracting whole months.
                // For example, day 45 in a non-leap year: 45 - 31 = 14 is positive, so it moves
                // past January; 14 - 28 is not positive, so the result is "14 February".
                int days = (int)TpmLib.TpmLibUtils.ConvertDataUint(RspBytes, TPM_SPEC_DAY_OFFSET);
                int[] daysInMonthsArray = new int[12];

                for (int m = 0; m < daysInMonthsArray.Length; m++)
                {
                    // Month lengths come from SpecYear, so February has 29 days when that year is
                    // a leap year.
                    daysInMonthsArray[m] = DateTime.DaysInMonth(SpecYear, m + 1);
                }

                int retDay = 0;
                int retMonth = 0;
                for (int i = 0; i < 12; i++)
                {
                    // The test is <= 0 rather than < 0 so that a month's last day stays in that
                    // month: day 31 gives "31 January", not "0 February".
                    if ((days - daysInMonthsArray[i]) <= 0)
                    {
                        retDay = days;
                        retMonth = i;
                        break;
                    }
                    else
                        days = days - daysInMonthsArray[i];
                }

                // If days is 0, or larger than the year's total, no month matches, and the
                // defaults give "0 January".
                return retDay + " " + Enum.GetName(typeof(Months), retMonth);
            }
        }

        /// <summary>
        /// Return  the Response code of a TPMCmd
        /// </summary>
        /// <param name="resp">The Response to check the Response code</param>
        /// <returns>The Response code value of the TPMCmd</returns>
        public static uint ResponseCode(Byte[] resp)
        {
            // Reads the same offset 6 as Tpm20Response.ReturnCode, and likewise does no null or
            // length check.
            return TpmLib.TpmLibUtils.ConvertDataUint(resp, TPM2_GET_CAPABILITIES_RESPONSE_STATUS_OFFSET);
        }

        private string VendorTag
        {
            get
            {
                // Takes up to four bytes at offset 63 and stops at the first zero byte. For
                // example, the bytes 'A', 'B', 0, 'C' give "AB", and a zero first byte gives an
                // empty tag.
                int len = 0;
                for (; len < 4; len++)
                {
                    if (RspBytes[TPM_MANUFACTURER_OFFSET + len] == 0)
                    {
                        break;
                    }
                }
                return new System.Text.ASCIIEncoding().GetString(RspBytes, TPM_MANUFACTURER_OFFSET, len);
            }
        }

        private string VendorName
        {
            get
            {
                // An empty VendorTag makes GetVendorName throw TpmLibException, so VendorName and
                // VendorFullName throw for it too.
                return GetVendorName(VendorTag);
            }
        }

        private static string GetVendorName(string vendorTag)
        {
            if (string.IsNullOrEmpty(vendorTag))
            {
                throw new TpmLib.TpmLibException("GetVendorName: no vendor tag supplied.");
            }
            // The tag is used as a resource key. ResourceManager.GetString returns null for a key
            // it does not hold.
            return TpmLib.Properties.Resources.ResourceManager.GetString(vendorTag);
        }

        /// <summary>
        /// return the Tpm Vendor Info Tag
        /// </summary>
        public string VendorFullName
        {
            get
            {
                // With a tag "AB" whose resource is missing, the null name renders as empty and
                // the result is "(AB)".
                return string.Format("{0}({1})", VendorName, VendorTag);
            }
        }

        #endregion

    }
}
