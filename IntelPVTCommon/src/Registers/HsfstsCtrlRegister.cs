/*
 * HSFSTS_CTL, the hardware sequencing flash status and control register at SPIBAR + 04h of the
 * 100 Series and later PCHs (datasheet 332689). Status bits 2:0 are write-1-to-clear, so
 * writing back the value as read clears them.
 */
namespace Intel.PVT.Common
{
    public class HsfstsCtrlRegister : Register
    {
        public HsfstsCtrlRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// Flash cycle done, bit 0.
        /// </summary>
        public ulong FDONE { get { return GetField(0, 1); } }

        /// <summary>
        /// Flash cycle error, bit 1.
        /// </summary>
        public ulong FCERR { get { return GetField(1, 1); } }

        /// <summary>
        /// Access error log, bit 2.
        /// </summary>
        public ulong AEL { get { return GetField(2, 1); } }

        /// <summary>
        /// SPI cycle in progress, bit 5.
        /// </summary>
        public ulong SCIP { get { return GetField(5, 1); } }

        /// <summary>
        /// Write status disable, bit 11.
        /// </summary>
        public ulong WRSDIS { get { return GetField(11, 1); } }

        /// <summary>
        /// Flash cycle go, bit 16: setting it starts the cycle.
        /// </summary>
        public ulong FGO
        {
            get { return GetField(16, 1); }
            set { SetField(16, 1, value); }
        }

        /// <summary>
        /// Flash cycle type, bits 20:17 (for example 5 = read SFDP, 6 = read JEDEC ID).
        /// </summary>
        public ulong FCYCLE
        {
            get { return GetField(17, 4); }
            set { SetField(17, 4, value); }
        }

        /// <summary>
        /// Flash data byte count, bits 29:24: the number of bytes minus one.
        /// </summary>
        public ulong FDBC
        {
            get { return GetField(24, 6); }
            set { SetField(24, 6, value); }
        }
    }
}
