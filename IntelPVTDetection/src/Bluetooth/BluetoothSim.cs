/*
 * Answers the Bluetooth query with the recorded adapter data as it stands; an absent element
 * leaves the container's empty default, which reads as "no Intel Bluetooth adapter".
 */
using Intel.PVT.Detection.Platform.PlatformLib.Bluetooth;

namespace Intel.PVT.Detection.Bluetooth
{
    public class BluetoothSim : IBluetoothApi
    {
        private readonly BluetoothAdapterData _bluetoothData;

        public BluetoothSim(BluetoothAdapterData bluetoothData)
        {
            _bluetoothData = bluetoothData;
        }

        public BluetoothAdapterData GetIntelBtDeviceInfo()
        {
            return _bluetoothData;
        }
    }
}
