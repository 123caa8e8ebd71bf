/*
 * Carries one mobile broadband adapter's device ID, manufacturer, model and cellular connection
 * type as XML attributes, so the same shape serves both hardware results and simulated input. Both
 * constructors go through Init. The parameterless one, used by XmlSerializer, sets every field to
 * an empty string.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class BroadbandAdapter
    {
        #region Ctor
        public BroadbandAdapter()
        {
            Init(string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public BroadbandAdapter(string deviceId, string manufacturer, string model, string connectionType)
        {
            Init(deviceId, manufacturer, model, connectionType);
        }

        private void Init(string deviceId, string manufacturer, string model,
                          string connectionType)
        {
            DeviceId = deviceId;
            Manufacturer = manufacturer;
            Model = model;
            ConnectionType = connectionType;
        }
        #endregion
        #region Properties
        [XmlAttribute("DeviceId")]
        public string DeviceId { get; set; }

        [XmlAttribute("Manufacturer")]
        public string Manufacturer { get; set; }

        [XmlAttribute("Model")]
        public string Model { get; set; }

        /// <summary>
        /// Holds the text chosen in BroadbandContainer: "None", "GSM", "CDMA" or empty.
        /// </summary>
        [XmlAttribute("ConnectionType")]
        public string ConnectionType { get; set; }

        #endregion
    }
}
