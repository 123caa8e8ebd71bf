/*
 * Holds one camera's identifying strings and its list of video formats, in a shape XmlSerializer
 * can read from and write to simulation files. Both constructors run Init, so VideoFilters starts
 * as an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Serializable class with details about a camera device and its filters
    /// </summary>
    public class CameraDevice 
    {
        #region Ctor
        public CameraDevice()
        {
            // XmlSerializer needs this parameterless constructor; it leaves all three strings
            // empty until attributes are read.
            Init(string.Empty, string.Empty, string.Empty);
        }
        public CameraDevice(string description, string friendlyName, string devicePath)
        {
            Init(description, friendlyName, devicePath);
        }
        private void Init(string description, string friendlyName, string devicePath)
        {
            Description = description;
            FriendlyName = friendlyName;
            DevicePath = devicePath;
            VideoFilters = new List<CameraDeviceVideoFilter>();
        }

        #endregion

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("FriendlyName")]
        public string FriendlyName { get; set; }

        [XmlAttribute("DevicePath")]
        public string DevicePath { get; set; }

        [XmlArray]
        public List<CameraDeviceVideoFilter> VideoFilters { get; set; }

        /// <summary>
        /// XmlIgnore keeps this derived value out of the XML.
        /// </summary>
        [XmlIgnore]
        public long MaximumCameraResolution
        {
            get
            {
                // Returns the largest Width times Height over all filters, or 0 when there are
                // none. For example, formats of 640x480 and 1280x720 give 307200 and 921600, so
                // 921600 is returned. A product of 0 or less never replaces the starting 0.
                long maximumResolution = 0;
                foreach (CameraDeviceVideoFilter filter in VideoFilters)
                {
                    var curResolution = filter.Height * filter.Width;
                    if (curResolution > maximumResolution)
                    {
                        maximumResolution = curResolution;
                    }
                }
                return maximumResolution;
            }
        }
    }
}
