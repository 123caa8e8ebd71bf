/*
 * Asks the detection engine's camera API for all cameras and keeps only those whose device path
 * starts with a hardware bus prefix. It then sorts them by maximum resolution, largest first. The
 * Camera singleton exposes the sorted list, a presence flag and a count, and enumerates again on
 * each access instead of caching. Each kept camera is copied into the nested CameraDev type, which
 * reports name, description and path, and passes height, width and 720p/1080p questions to
 * CameraValidator.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Detection.Driver.USBDecode;
using Intel.PVT.Common.VisualTrace;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Resources;
using Intel.PVT.Common.Exceptions;
using System.Linq;

namespace Intel.PVT.Detection
{
    /// <summary>Camera object
	/// <para>This class is used to manage camera related detection properties</para>
	/// </summary>
    public class Camera
    {
        #region Singleton Code
        static readonly object SyncRoot = new object();
        static Camera _instance = null;

        // Static constructor; guarantees singleton initialization at an appropriate time
        static Camera()
        { }

        private Camera()
        {
            //No initialization required
        }

        //Property to retreive a singleton instance 
        public static Camera Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while the instance is still
                // missing.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Camera();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Camera Properties
        [PvtAttribute("/Camera/Cameras", "Returns a list of Cameras.", Countable = true)]
        public CameraDev[] Cameras
        {
            get
            {
                // Builds a new filtered, sorted list on every access.
                return CameraDev.GetAllPhysicalCamerasSorted().ToArray();
            }
        }

        [PvtAttribute("/Camera/Cameras/IsPresent", "Determines whether at least 1 camera is present on the device")]
        public bool CameraPresent
        {
            get
            {
                // Counts only physical cameras, matching CameraCount.
                return CameraDev.GetAllPhysicalCamerasSorted().Count > 0;
            }
        }

        [PvtAttribute("/Camera/Cameras/Count", "Determines the number of cameras identified on tha platform")]
        public ulong CameraCount
        {
            get
            {
                // Counts only physical cameras, and enumerates and sorts them again to get that
                // number.
                return (ulong) Camera.Instance.Cameras.Length;
                
            }
        }
        #endregion

        /// <summary>
        /// Wraps a CameraDevice so the camera properties can be read per camera through the members
        /// below.
        /// </summary>
        public class CameraDev : CameraDevice
        {
            public CameraDev(string description, string friendlyName, string devicePath) : base(description, friendlyName, devicePath) { }

            /// <summary>
            /// Get a list of all physical cameras on the system. The cameras are sorted in descending order of the maximum resolution they support.
            /// </summary>
            public static List<Camera.CameraDev> GetAllPhysicalCamerasSorted()
            {
                // Drops any device whose path prefix IsCameraPhysical rejects, before logging and
                // sorting.
                List<CameraDevice> cameraList = DetectionEngine.CameraApi.GetCameras().Where(IsCameraPhysical).ToList();
                
                //Log for debug the max res before sorting
                foreach (CameraDevice item in cameraList)
                {
                    // The index comes from IndexOf, so two entries that compare equal both log the
                    // first one's position.
                    Logger.Write(string.Format("Before Sort: index {0} - max resolution: {1}  ", cameraList.IndexOf(item), item.MaximumCameraResolution), "CAMERA INFO", 3);
                }

                // Sort in descending order of resolution-product the maximum resolution
                cameraList = cameraList.OrderByDescending(c => c.MaximumCameraResolution).ToList();

                //Copy to the CameraDev inherited class to respect API requirements
                List<CameraDev> retVal = new List<CameraDev>();
                foreach (CameraDevice camera in cameraList)
                {
                    // VideoFilters is copied from the source device, so the new wrapper carries
                    // the same filters as the device it replaces.
                    CameraDev newCamera = new CameraDev(camera.Description, camera.FriendlyName, camera.DevicePath){VideoFilters = camera.VideoFilters};
                    retVal.Add(newCamera);

                    //Log for debug the max res after sorting
                    Logger.Write(string.Format("After sort: index {0} - max resolution: {1}  ", cameraList.IndexOf(camera), camera.MaximumCameraResolution), "CAMERA INFO", 3);
                }
                // Empty when no physical camera is found. Never null.
                return retVal;
            }

            /// <summary>
            /// Determines if a camera is a physical camera (anything but software redirect), based on its device path
            /// </summary>
            /// <param name="cd">A camera device</param>
            /// <returns>True/False</returns>
            static private bool IsCameraPhysical( CameraDevice cd )
            {
                string s = cd.DevicePath.Replace( "\\\\?\\", "" ).Split( new Char[] { '#' } )[0].ToLower();
                Console.WriteLine( s );
                // Only these four prefixes count. Any other prefix, including an empty one,
                // returns false.
                if ( s == "usb" || s == "sd" || s == "pci" || s == "display" )
                    return true;
                return false;
            }
            
            #region Camera Device  Properties
            /// <summary>
            /// Returns the Camera's friendly name
            /// </summary>
            [PvtAttribute("/Name", "Provides the camera friendly name")]
            public string CameraFriendlyName
            {
                get
                {
                    // The three string properties return the base device values unchanged.
                    return base.FriendlyName;
                }
            }

            /// <summary>
            /// Returns the camera's description
            /// </summary>
            [PvtAttribute("/Description", "Provides camera description")]
            public string CameraDescription
            {
                get
                {
                    return base.Description;
                }
            }

            /// <summary>
            /// Returns the Camera's device path
            /// </summary>
            [PvtAttribute("/DevicePath", "Provides camera device path info")]
            public string CameraDevicePath
            {
                get
                {
                    return base.DevicePath;
                }
            }

            /// <summary>
            /// Returns the Camera's maximum height.
            /// </summary>
           [PvtAttribute("/Video/MaxHeight", "Provides camera's maximum height (in pixels) supported")]
            public ulong CameraMaxHeight
            {
                get
                {
                    // The dimension and 720p/1080p results all come from CameraValidator, which is
                    // given this camera.
                    return CameraValidator.CalculateMaxHeight(this);
                }
            }

            /// <summary>
            ///  Returns the Camera's maximum width.
            /// </summary>
           [PvtAttribute("/Video/MaxWidth", "Provides camera's maximum width (in pixels) supported")]
            public ulong CameraMaxWidth
            {
                get
                {
                    return  CameraValidator.CalculateMaxWidth(this);
                }
            }

            /// <summary>
            /// Returns if the Camera is capable of 720p resolution.
            /// </summary>
            [PvtAttribute("/Video/Is720p", "Determines whether camera supports 720p resolution")]
            public bool Camera720PPresent
            {
                get
                {
                    return CameraValidator.Is720PCapable(this);
                }
            }

            /// <summary>
            /// Returns if the Camera is capable of 1080p resolution.
            /// </summary>
            [PvtAttribute("/Video/Is1080p", "Determines whether camera supports 1080p resolution")]
            public bool Camera1080PPresent
            {
                get
                {
                    return CameraValidator.Is1080PCapable(this);
                }
            }
            #endregion
        }
    }
}
