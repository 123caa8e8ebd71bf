/*
 * Declares a single query for the Bluetooth adapter data.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;

namespace Intel.PVT.Detection.Platform.PlatformLib.Bluetooth
{
    public interface IBluetoothApi
    {
        BluetoothAdapterData GetIntelBtDeviceInfo();
    }
}
