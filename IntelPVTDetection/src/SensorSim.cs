/*
 * Serves sensor queries from a list of recorded Sensor objects, and defers to SensorHw for any
 * type GUID the recording lacks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// This class allows the user to simulate a list of Sensors.
    /// </summary>
    public class SensorSim : ISensorApi
    {
        /// <summary>
        /// This is the caller's list itself, not a copy. It must not be null, since every query
        /// calls FindAll on it.
        /// </summary>
        private List<Sensor> pvtSensorList;
        readonly SensorHw _sensorHw = new SensorHw();

        public SensorSim(List<Sensor> theSimulatedSensors)
        {
            pvtSensorList = new List<Sensor>();
            InitializePvtSensorList(theSimulatedSensors);
        }
        
        private void InitializePvtSensorList(List<Sensor> deserializedSensors)
        {
            pvtSensorList = deserializedSensors;
        }
        

        /// <summary>
        /// If no sensor is found in the Simulated input, the Simulator will try to read it from the machine.
        /// If every matching sensor in the sim input has 'Detected=none' we do not attempt to read from the machine
        /// and throw an exception (equivalent to the ISensorAPI.GetSensorsByTypeId() behavior).
        /// 
        /// Otherwise returns the matching sensors that are not marked 'Detected=none'.
        /// </summary>
        /// <param name="typeGuid"></param>
        /// <returns></returns>
        public List<Sensor> GetGetSensorsByTypeId(Guid typeGuid)
        {
            // FindAll returns a new list, so the RemoveAll below never alters the stored
            // recording.
            var sensors = pvtSensorList.FindAll(m => m.TypeId == typeGuid);

            if (sensors.Count == 0)
            {
                Logger.Write(string.Format("Sensor with TypeId Guid = {0} not found in Simulation input, attempting to read from hardware...", typeGuid), "SensorSim", (int)EventId.Critical);
                return _sensorHw.GetGetSensorsByTypeId(typeGuid);
            }
            // Example: two matches, one with Detected="none" and one with "true", return only the
            // second. Two matches that are both "none" throw.
            if (sensors.TrueForAll(n => n.Detected == "none"))
                throw new Exception(string.Format("Sensor with TypeId Guid = {0} is Simulated to be not present, throwing exception, as the HW implementation does", typeGuid));

            sensors.RemoveAll(t => t.Detected == "none");
            return sensors;
        }

  
    }
}
