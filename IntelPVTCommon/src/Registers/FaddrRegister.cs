/*
 * FADDR, the flash address register (SPIBAR + 08h) of the PCHs before the 100 Series.
 */
namespace Intel.PVT.Common
{
    public class FaddrRegister : Register
    {
        public FaddrRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// FLA, bits 24:0: the linear flash address of the next cycle.
        /// </summary>
        public ulong FlashLinearAddress
        {
            get { return GetField(0, 25); }
            set { SetField(0, 25, value); }
        }
    }
}
