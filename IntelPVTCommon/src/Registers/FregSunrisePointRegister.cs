/*
 * FREGn, a flash region register of the 100 Series and later PCHs: the region's base and limit
 * in 4 KB units (flash address bits 26:12). An unused region reads base 7FFFh, limit 0.
 */
namespace Intel.PVT.Common
{
    public class FregSunrisePointRegister : Register
    {
        public FregSunrisePointRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// Region base, bits 14:0.
        /// </summary>
        public ulong RegionBase { get { return GetField(0, 15); } }

        /// <summary>
        /// Region limit, bits 30:16.
        /// </summary>
        public ulong RegionLimit { get { return GetField(16, 15); } }
    }
}
