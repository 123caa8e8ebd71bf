/*
 * The PCH private configuration register targets whose lock bits PchPcrValidator checks and the
 * platform dump records.
 */
namespace Intel.PVT.Common
{
    public enum PCRDeviceType
    {
        DMI,
        RTC,
        SPI
    }
}
