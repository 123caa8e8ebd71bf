/*
 * FADDR, the flash address register (SPIBAR + 08h) of the 100 Series and later PCHs.
 */
namespace Intel.PVT.Common
{
    public class FaddrSkylakeRegister : Register
    {
        public FaddrSkylakeRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// FLA, bits 26:0: the linear flash address of the next cycle.
        /// </summary>
        public ulong FlashLinearAddress
        {
            get { return GetField(0, 27); }
            set { SetField(0, 27, value); }
        }
    }
}
