/*
 * Declares the camera query that DetectionEngine.CameraApi answers: the list of video capture
 * devices, read from DirectShow or replayed from a simulation file.
 */
using System.Collections.Generic;

namespace Intel.PVT.Detection
{
    public interface ICameraApi
    {
        List<CameraDevice> GetCameras();
    }
}
