/*
 * BAR0 of the SPI controller (device 31, function 5, configuration offset 10h) on the 100
 * Series and later PCHs. Bits 31:12 are the memory base; clearing the four fields below leaves
 * RegisterValue holding only the base address.
 */
namespace Intel.PVT.Common
{
    public class Spibar0MmioRegister : Register
    {
        /// <summary>
        /// Configuration space offset of BAR0.
        /// </summary>
        public const byte Offset = 0x10;

        public Spibar0MmioRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// Memory space indicator, bit 0.
        /// </summary>
        public ulong Memspace
        {
            get { return GetField(0, 1); }
            set { SetField(0, 1, value); }
        }

        /// <summary>
        /// Address range type, bits 2:1.
        /// </summary>
        public ulong Type
        {
            get { return GetField(1, 2); }
            set { SetField(1, 2, value); }
        }

        /// <summary>
        /// Prefetchable, bit 3.
        /// </summary>
        public ulong Prefetch
        {
            get { return GetField(3, 1); }
            set { SetField(3, 1, value); }
        }

        /// <summary>
        /// Memory size, bits 11:4.
        /// </summary>
        public ulong Memsize
        {
            get { return GetField(4, 8); }
            set { SetField(4, 8, value); }
        }
    }
}
