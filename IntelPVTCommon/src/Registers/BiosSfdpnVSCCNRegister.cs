/*
 * SFDPn_VSCCn, the vendor specific component capabilities register of flash component n
 * (SPIBAR + C4h / C8h) on the 100 Series and later PCHs.
 */
namespace Intel.PVT.Common
{
    public class BiosSfdpnVSCCNRegister : Register
    {
        public BiosSfdpnVSCCNRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// VCL, bit 23: the VSCC values are locked.
        /// </summary>
        public ulong VendorComponentLock { get { return GetField(23, 1); } }

        /// <summary>
        /// CPPTV, bit 31: set by hardware when the component's SFDP parameter table is valid.
        /// </summary>
        public ulong ComponentPropertyParameterTableValid { get { return GetField(31, 1); } }
    }
}
