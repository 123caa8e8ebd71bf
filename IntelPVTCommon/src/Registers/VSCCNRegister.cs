/*
 * LVSCC/UVSCC, the vendor specific component capabilities registers (SPIBAR + C4h / C8h) of the
 * PCHs before the 100 Series. The two fields used sit where they sit in SFDPn_VSCCn.
 */
namespace Intel.PVT.Common
{
    public class VSCCNRegister : Register
    {
        public VSCCNRegister(uint value) : base(value)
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
