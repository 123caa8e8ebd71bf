/*
 * Contract shared by the hardware and simulated sensor sources: both return the sensors of one
 * type GUID.
 */
using System;
using System.Collections.Generic;

namespace Intel.PVT.Detection
{
    public interface ISensorApi
    {
        List<Sensor> GetGetSensorsByTypeId(Guid typeGuid);
    }
}
