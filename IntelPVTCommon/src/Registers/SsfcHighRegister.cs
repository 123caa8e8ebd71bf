/*
 * SSFC bits 23:8, the upper word of the software sequencing flash control register (the upper
 * 16 bits of the dword at SPIBAR + 90h); field positions below are within that word.
 */
namespace Intel.PVT.Common
{
    public class SsfcHighRegister
    {
        public SsfcHighRegister(ushort value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// SSFC bits 23:8.
        /// </summary>
        public ushort RegisterValue { get; set; }

        /// <summary>
        /// DBC, bits 5:0 (SSFC 13:8): the number of data bytes minus one.
        /// </summary>
        public ulong DataByteCount
        {
            get { return Register.GetBits(RegisterValue, 0, 6); }
            set { RegisterValue = (ushort)Register.SetBits(RegisterValue, 0, 6, value); }
        }

        /// <summary>
        /// DS, bit 6 (SSFC 14): the cycle has a data phase.
        /// </summary>
        public ulong DataCycle
        {
            get { return Register.GetBits(RegisterValue, 6, 1); }
            set { RegisterValue = (ushort)Register.SetBits(RegisterValue, 6, 1, value); }
        }
    }
}
