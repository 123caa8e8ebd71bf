/*
 * SRDL, the soft reset data lock register of the SPI controller (SPIBAR + REGOFFSET_SRDL).
 */
namespace Intel.PVT.Common
{
    public class SoftResetDataLockRegister : Register
    {
        public SoftResetDataLockRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// SSL, bit 0: 1 locks the SRDL, SRDC and SRD registers.
        /// </summary>
        public ulong SetStrapLock { get { return GetField(0, 1); } }
    }
}
