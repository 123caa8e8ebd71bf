/*
 * SetupAPI (setupapi.h) values that Chuck's PlatformLib passes to Device.GetDevices and
 * Device.GetRegistryProperty, which take them as plain uints.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.SetupDi
{
    /// <summary>
    /// Flags of SetupDiGetClassDevs.
    /// </summary>
    public static class DIGCF
    {
        public const uint DIGCF_PRESENT = 0x00000002;
        public const uint DIGCF_DEVICEINTERFACE = 0x00000010;
    }

    /// <summary>
    /// Device registry properties of SetupDiGetDeviceRegistryProperty.
    /// </summary>
    public static class SPDRP
    {
        public const uint SPDRP_HARDWAREID = 0x00000001;
        public const uint SPDRP_BUSTYPEGUID = 0x00000013;
    }
}
