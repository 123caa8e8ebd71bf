/*
 * The flash components that ISpiFlashApi.GetDeviceJedecData selects by number. The numbers count
 * from 1, as that method expects: it indexes its responses with deviceNumber - 1.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.SPI
{
    public static class FlashComponent
    {
        /// <summary>
        /// The first SPI flash component (chip select 0)
        /// </summary>
        public const int Flash0 = 1;

        /// <summary>
        /// The second SPI flash component (chip select 1)
        /// </summary>
        public const int Flash1 = 2;
    }
}
