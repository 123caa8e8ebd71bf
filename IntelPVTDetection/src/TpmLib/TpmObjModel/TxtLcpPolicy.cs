using System;
using System.Globalization;
using TpmLib.TddlAccess;

namespace TpmLib.TpmObjModel
{
    public class TxtLcpPolicy : TpmNvIndex, ITxtLcpPolicy
    {
        private const uint V1_LCPOLICY_TYPE_OFFSET = 2;
        private const uint V2_LCPOLICY_TYPE_OFFSET = 3;
        private const uint LCP_MAJOR_VERSION_OFFSET = 14;

        private TxtLcpPolicy(TpmNvIndex par) : base(par) {}

        public static TxtLcpPolicy Make(ITddlAccess tlib)
        {
            return new TxtLcpPolicy(TpmNvIndex.Make(tlib, NVINDEX_LCP_DEF));
        }

        /// <summary>
        /// Get the TXT Launch Control Policy Type,  0 means launch control is not
        /// enabled, 1 means only signed Launch Control Policy (LCP) binaries can be
        /// run, 2 means any LCP binary can be run.
        /// </summary>
        public int PolicyType
        {
            get
            {
                uint index;
                switch (MajorVersion)
                {
                    case 1:
                        index = LCP_MAJOR_VERSION_OFFSET + V1_LCPOLICY_TYPE_OFFSET;
                        break;
                    case 2:
                        index = LCP_MAJOR_VERSION_OFFSET + V2_LCPOLICY_TYPE_OFFSET;
                        break;
                    default:
                        throw new TpmLibException(String.Format(CultureInfo.InvariantCulture,
                                "LcpPolicy.LCPolicyType invalid LcpPolicy Version at offset {0}: 0x{1:X}",
                                LCP_MAJOR_VERSION_OFFSET, MajorVersion));
                }
                return RspBytes[index];
            }
        }

        /// <summary>
        /// Returns the majory version field of the TXT protocol reservedIndex 
        /// </summary>
        public int MajorVersion
        {
            get
            {
                // LcpPolicyVersion[0]  is at offset + 14  < index 0xE > MAJOR_VERSION 
                //                      is at offset + 15  < index 0xF > MINOR_VERSION
                return RspBytes[0xE];
            }
        }

        /// <summary>
        /// Returns the minor version field of the TXT protocol reservedIndex 
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return MajorVersion >= 2 ? RspBytes[0xF] : 0;
            }
        }
    }
}
