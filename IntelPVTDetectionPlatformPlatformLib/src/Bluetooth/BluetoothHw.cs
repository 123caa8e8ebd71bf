/*
 * Finds the Intel Bluetooth adapter among the Windows devices: the first device whose description
 * names both Intel and Bluetooth, e.g. "Intel(R) Wireless Bluetooth(R)". Its driver state is
 * reported as "True"/"False" text, with its description and driver version. When there is none,
 * the result is an empty BluetoothAdapterData, which NIC reads as "not present".
 */
using Intel.PVT.Detection.Platform.PlatformLib.SetupDi;

namespace Intel.PVT.Detection.Platform.PlatformLib.Bluetooth
{
    public class BluetoothHw : IBluetoothApi
    {
        public BluetoothAdapterData GetIntelBtDeviceInfo()
        {
            foreach (Device device in Device.GetAllDevices())
            {
                string description = device.GetDescription();
                if (description.Contains("Intel") && description.Contains("Bluetooth"))
                {
                    return new BluetoothAdapterData(device.GetDriverEnabled().ToString(), description, device.GetDriverVersion());
                }
            }
            return new BluetoothAdapterData();
        }
    }
}
