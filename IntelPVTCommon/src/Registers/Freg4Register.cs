/*
 * FREG4, the platform data region register (SPIBAR + 64h) of the PCHs before the 100 Series:
 * the region's base and limit in 4 KB units (flash address bits 24:12).
 */
namespace Intel.PVT.Common
{
    public class Freg4Register : Register
    {
        public Freg4Register(uint value) : base(value)
        {
        }

        /// <summary>
        /// Region base, bits 12:0.
        /// </summary>
        public ulong RegionBase { get { return GetField(0, 13); } }

        /// <summary>
        /// Region limit, bits 28:16.
        /// </summary>
        public ulong RegionLimit { get { return GetField(16, 13); } }
    }
}
