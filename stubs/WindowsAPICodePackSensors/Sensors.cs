// Stand-in for the Windows API Code Pack sensor library (Microsoft.WindowsAPICodePack.Sensors),
// which reads the Windows Sensor and Location platform and which no package registry serves. It
// declares what SensorHw and Sensor use: SensorManager.GetSensorsByTypeId, the Sensor properties
// and the SensorState values (those of SENSOR_STATE in sensorsapi.h). There is no sensor platform
// here, so the query throws PlatformNotSupportedException.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Sensors
{
    public enum SensorState
    {
        Ready = 0,
        NotAvailable = 1,
        NoData = 2,
        Initializing = 3,
        AccessDenied = 4,
        Error = 5,
    }

    /// <summary>
    /// A sensor as the sensor platform describes it
    /// </summary>
    public class Sensor
    {
        public Guid? CategoryId { get; private set; }
        public Guid? SensorId { get; private set; }
        public Guid? TypeId { get; private set; }
        public string Description { get; private set; }
        public string FriendlyName { get; private set; }
        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public SensorState State { get; private set; }
    }

    public static class SensorManager
    {
        /// <summary>
        /// The sensors of a type
        /// </summary>
        public static IEnumerable<Sensor> GetSensorsByTypeId(Guid typeId)
        {
            throw new PlatformNotSupportedException("The Windows sensor platform is not available on this machine");
        }
    }
}
