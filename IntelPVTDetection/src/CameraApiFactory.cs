/*
 * Hands out the camera query object. The parameterless overload creates and caches one
 * hardware-reading container, and Reset drops that cache. The list overload returns a fresh,
 * uncached container over simulated cameras. CameraDeviceContainer keeps its camera list in a
 * static field, so creating a simulated container also changes what the cached one returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class CameraApiFactory
    {
        private static ICameraApi _cameraApi;

        public static void Reset()
        {
            _cameraApi = null;
        }
        public static ICameraApi MakeCameraApi()
        {
            if (_cameraApi == null)
            {
                Logger.Write("Creating CameraDevice HW data",    "CameraDevice", (int)Priority.Information);
                _cameraApi = new CameraDeviceContainer();
            }

            return _cameraApi;
        }

        public static ICameraApi MakeCameraApi(List<CameraDevice> cameras)
        {
            Logger.Write(String.Format("Simulating Camera data: input contains {0} camera device entries", cameras.Count), "CameraApiFactory", (int)Priority.Information);

            return new CameraDeviceContainer(cameras);
        }
    }
}
