using System;
using System.Text;
using static Intel.PVT.Detection.DetectionEngine;
using Intel.PVT.Detection.TpmModel;

namespace TpmLib.TpmObjModel
{
    public class TpmVersionInfo : Tpm12Response, ITpmVersionInfo
    {
        private const string LOG_CAT = "TpmRespCapVersionInfo";

        private const int MIN_STRUCT_SIZE = 29;
        private const int OFFSET_VERMAJOR = 2;
        private const int OFFSET_VERMINOR = 3;
        private const int OFFSET_REVMAJOR = 4;
        private const int OFFSET_REVMINOR = 5;
        private const int OFFSET_SPECLEVEL = 6;
        private const int OFFSET_STRUCT_LENGTH = 8;
        private const int OFFSET_VENDOR = 9;
        private const int OFFSET_VEN_SPECIFIC = 13;
        private const int VENDOR_ID_LENGTH = 4;

        private TpmVersionInfo() {}
        private TpmVersionInfo(byte[] cmdBytes, byte[] rspBytes)
            : base(cmdBytes, rspBytes) { }

        private static TpmVersionInfo MakeInstanceFromValidatedBuffer(byte[] srcBytes)
        {
            if (ValidateRspBytes(srcBytes, MIN_STRUCT_SIZE, TPM_STRUCTURE_TAG.TPM_TAG_CAP_VERSION_INFO, LOG_CAT)) 
            {
                return new TpmVersionInfo(VersionInfoCmdBytes, srcBytes);
            }
            return new TpmVersionInfo();
        }  

        private static string GetVendorName(string vendorTag)
        {
            if (String.IsNullOrEmpty(vendorTag))
            {
                throw new TpmLibException("GetVendorName: no vendor tag supplied.");
            }
            return Properties.Resources.ResourceManager.GetString(vendorTag);
        }

        private static readonly byte[] VersionInfoCmdBytes = TddlAccess.TddlAccessTpmCmdBuffs.TPMCapVersionVal;

        public static TpmVersionInfo Make()
        {
            return Make(TddlAccess.CTddlAccess.Make());
        }
        public static TpmVersionInfo Make(TddlAccess.ITddlAccess tddl)
        {
            return MakeInstanceFromValidatedBuffer(TpmCmdRsp.GetTpmCmdRspPair(VersionInfoCmdBytes));
        }
        public static TpmVersionInfo Make(byte[] srcBytes)
        {
            return MakeInstanceFromValidatedBuffer(srcBytes);
        }

        /// <summary>
        /// Should be TPM_TAG_CAP_VERSION_INFO
        /// </summary>
        /// <expected version="TpmRev103">0x0031 , 0x0018</expected>
        /// <actual version="TpmRev103">0x0031 , 0x0018</actual>
        /// <actual version="simulator">0x0031 , 0x0018</actual>
        public TPM_STRUCTURE_TAG StructTag
        {
            get
            {
                return (TPM_STRUCTURE_TAG) TpmLibUtils.ConvertDataUshort(
                    RspBytes, 0x0E + 0x00);
            }
        }

        /// <summary>
        /// Major Version (value).  Only checked and used by GetVersion function 
        /// which formats version values (Major.Minor.Rev.Erratem)
        /// </summary>
        /// <expected version="TpmRev103">0x01</expected>
        /// <actual version="TpmRev103">0x01</actual>
        /// <actual version="simulator">0x01</actual>
        public byte VerMajor
        {
            get { return RspBytes[0x0E + OFFSET_VERMAJOR]; }
        }

        /// <summary>
        /// Minor Version (value).  Only checked and used by GetVersion function 
        /// which formats version values (Major.Minor.Rev.Erratem)
        /// </summary>
        /// <expected version="TpmRev103">0x02</expected>
        /// <actual version="TpmRev103">0x02</actual>
        /// <actual version="simulator">0x02</actual>
        public byte VerMinor
        {
            get { return RspBytes[0x0E + OFFSET_VERMINOR]; }
        }
        
        /// <expected version="TpmRev103">0x00</expected>
        /// <actual version="TpmRev103">0x00</actual>
        /// <actual version="simulator">0x02</actual>
        public byte RevMajor
        {
            get { return RspBytes[0x0E + OFFSET_REVMAJOR]; }
        }

        /// <summary>
        /// Major Revision. Same as RevMajor
        /// </summary>
        /// <expected version="TpmRev103">0x00</expected>
        /// <actual version="TpmRev103">0x01</actual>
        /// <actual version="simulator">0x02</actual>
        public byte RevMinor
        {
            get { return RspBytes[0x0E + OFFSET_REVMINOR]; }
        }

        /// <summary>
        /// Returns TPM_SPEC_LEVEL.  If 1, then errataRev should not be 
        /// 0, if 2 then errataRev is valid.
        /// </summary>
        /// <expected version="TpmRev103">0x0002</expected>
        /// <actual version="TpmRev103">0x0002</actual>
        /// <actual version="simulator">0x0002</actual>
        public UInt16 SpecLevel
        {
            get
            {
                return
                    TpmLibUtils.ConvertDataUshort(RspBytes, 0x0E + OFFSET_SPECLEVEL);
            }
        }

        /// <summary>
        /// Returns the errata rev value 
        /// </summary>
        /// <expected version="TpmRev103">0x03</expected>
        /// <actual version="TpmRev103">0x62</actual>
        /// <actual version="simulator">0x01</actual>
        public byte ErrataRev
        {
            get
            {
                return RspBytes[0x0E + OFFSET_SPECLEVEL + 2];

            }
        }

        /// <summary>
        /// Return the lenght of vendor sepcific data
        /// </summary>
        /// <expected version="TpmRev103">0x0004 0000</expected>
        /// <actual version="TpmRev103">0x0004 0000</actual>
        /// <actual version="simulator">0x0000</actual>
        public uint VendorSpecificSize
        {
            get
            {
                return TpmLibUtils.ConvertDataUshort(RspBytes, 0x0E + OFFSET_VEN_SPECIFIC);
            }
        }

        /// <summary>
        /// Return the TPM Vendor Tag (IFIN, INTC)
        /// </summary>
        /// <expected version="TpmRev103">0x49 0x46 0x49 0x4E</expected>
        /// <actual version="TpmRev103">0x49 0x46 0x49 0x4E</actual>
        /// <actual version="simulator">0x49 0x46 0x49 0x4E</actual>
        public string VendorTag
        {
            get
            {
                byte[] tag = new Byte[VENDOR_ID_LENGTH]; 
                Array.ConstrainedCopy((Array) RspBytes, 0x0E + OFFSET_VENDOR, tag, 0, VENDOR_ID_LENGTH);

                int len = tag.Length;
                for (; len > 0 && tag[len - 1] == 0; len--)
                {
                }

                var result = new byte[len];
                Array.Copy(tag, result, len);
                return Encoding.ASCII.GetString(result);
            }
        }

        /// <summary>
        /// Return the vendor name if recognized, null otherwise
        /// </summary>
        /// <expected version="TpmRev103"></expected>
        /// <actual version="TpmRev103"></actual>
        /// <actual version="simulator"></actual>
        public string VendorName
        {
            get { return GetVendorName(VendorTag); }
        }

        public string VendorFullName
        {
            get { return string.Format("{0}({1})", VendorName, VendorTag); }
        }

        /// <summary>
        /// Returns the TPM specification revision
        /// </summary>
        public int SpecRevision
        {
            get
            {
                int result;
                // Tss 7.1.0.23? and later:  if the spec rev is 1, the errata rev should be 0
                // versions previous to that, this code doesn't work
                switch (SpecLevel)
                {
                    case 1:
                        if (ErrataRev != 0)
                        {
                            throw new TpmLibException(string.Format("SpecRevision: SpecLevel is 1 and Errata Rev != 0 ({0}), a violation of TSS revision numbering.", ErrataRev));
                        }
                        result = TpmRev62;
                        break;
                    case 2:
                        switch (ErrataRev)
                        {
                            case 0:
                                result = TpmRev85;
                                break;
                            case 1:
                                result = TpmRev94;
                                break;
                            case 2:
                                result = TpmRev103;
                                break;
                            case 3:
                                result = TpmRev116;
                                break;
                            default:
                                throw new TpmLibException(String.Format("SpecRevision: SpecLevel is 2 and errata Rev is {0}, should be 0, 1, 2, or 3.", ErrataRev));
                        }
                        break;
                    default:
                        throw new TpmLibException(String.Format("", SpecLevel));
                }
                return result;
            }
        }
    }


}
