/*
 * Keeps one shared Bluetooth query object. The first overload called after Reset picks hardware
 * (BluetoothHw) or recorded data (BluetoothSim), and every later call returns that object
 * regardless of its argument.
 */
using Intel.PVT.Detection.Platform.PlatformLib.Bluetooth;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Bluetooth
{
    public class BluetoothApiFactory
    {
        private static IBluetoothApi _bluetoothApi;

        public static void Reset()
        {
            _bluetoothApi = null;
        }

        public static IBluetoothApi MakeBluetoothInfoApi()
        {
            if (_bluetoothApi != null)
                return _bluetoothApi;

            _bluetoothApi = new BluetoothHw();
            Logger.Write("Bluetooth info reading from hardware", "Simulator", (int)Priority.Information);

            return _bluetoothApi;
        }

        public static IBluetoothApi MakeBluetoothInfoApi(BluetoothAdapterData bluetoothData)
        {
            if (_bluetoothApi != null)
                return _bluetoothApi;

            _bluetoothApi = new BluetoothSim(bluetoothData);
            Logger.Write("Simulating Bluetooth info", "Simulator", (int)Priority.Information);

            return _bluetoothApi;
        }
    }
}
