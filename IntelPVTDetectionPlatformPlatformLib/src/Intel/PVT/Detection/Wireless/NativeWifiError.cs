/*
 * Return codes of the Native Wifi (wlanapi.dll) functions that WirelessAdapterDetector checks.
 */
namespace Intel.PVT.Detection.Wireless
{
    public enum NativeWifiError : uint
    {
        SUCCESS = 0
    }
}
