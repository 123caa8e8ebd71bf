/*
 * SSFS, the software sequencing flash status register, byte 0 of the dword at SPIBAR + 90h.
 * Bits 4:2 are write-1-to-clear.
 */
namespace Intel.PVT.Common
{
    public class SsfsRegister
    {
        public SsfsRegister(byte value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// Register bits 7:0.
        /// </summary>
        public byte RegisterValue { get; set; }

        /// <summary>
        /// SCIP, bit 0.
        /// </summary>
        public ulong SpiCycleInProgress { get { return Register.GetBits(RegisterValue, 0, 1); } }

        /// <summary>
        /// CDS, bit 2.
        /// </summary>
        public ulong CycleDoneStatus { get { return Register.GetBits(RegisterValue, 2, 1); } }

        /// <summary>
        /// FCERR, bit 3.
        /// </summary>
        public ulong FlashCycleError { get { return Register.GetBits(RegisterValue, 3, 1); } }

        /// <summary>
        /// AEL, bit 4.
        /// </summary>
        public ulong AccessErrorLog { get { return Register.GetBits(RegisterValue, 4, 1); } }
    }
}
