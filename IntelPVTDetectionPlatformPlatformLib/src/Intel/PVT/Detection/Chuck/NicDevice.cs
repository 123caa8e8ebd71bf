/*
 * One network adapter as PlatformLib.GetNicDevices reports it: the SetupDi hardware id and
 * description, whether its driver is enabled, the driver version and the dash-separated MAC
 * address. The values are copied as given.
 */
namespace Intel.PVT.Detection.Chuck
{
    /// <summary>
    /// Network adapter found through SetupDi
    /// </summary>
    public class NicDevice
    {
        public NicDevice(string hwId, string description, bool driverEnabled, string driverVersion, string macAddress)
        {
            HwID = hwId;
            Description = description;
            DriverEnabled = driverEnabled;
            DriverVersion = driverVersion;
            MACAddress = macAddress;
        }

        /// <summary>
        /// Hardware id, for example PCI\VEN_8086&amp;DEV_15B7&amp;SUBSYS_...; empty when SetupDi had none
        /// </summary>
        public string HwID { get; private set; }
        public string Description { get; private set; }
        public bool DriverEnabled { get; private set; }
        public string DriverVersion { get; private set; }
        /// <summary>
        /// Bytes in hex separated by dashes, for example 00-11-22-33-44-55; empty when unknown
        /// </summary>
        public string MACAddress { get; private set; }
    }
}
