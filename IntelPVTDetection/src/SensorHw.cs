/*
 * Reads live sensors of a given type through the Windows API Code Pack SensorManager. Each one is
 * copied into a Sensor record with Detected set to "true", so hardware results have the same shape
 * as recorded ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Sensors;

namespace Intel.PVT.Detection
{
    public class SensorHw : ISensorApi
    {
        
        public List<Sensor> GetGetSensorsByTypeId(Guid typeGuid)
        {
            var sensors = new List<Sensor>();

            // Exceptions from SensorManager are not caught here and reach the caller.
            foreach (var sensor in SensorManager.GetSensorsByTypeId(typeGuid))
            {
                var tempSensor = new Sensor
                {
                    CategoryId = sensor.CategoryId,
                    Description = sensor.Description,
                    FriendlyName = sensor.FriendlyName,
                    Manufacturer = sensor.Manufacturer,
                    Model = sensor.Model,
                    SensorId = sensor.SensorId,
                    SerialNumber = sensor.SerialNumber,
                    State = sensor.State,
                    TypeId = sensor.TypeId,
                    Detected = "true"
                };

                sensors.Add(tempSensor);
            }

            return sensors;
        }
    }
}
