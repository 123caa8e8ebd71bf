/*
 * Holds one microphone array endpoint: its kernel-streaming node type name, the names Windows
 * shows for it, its form factor and its endpoint GUID. The values are XML attributes, so the same
 * shape serves hardware results, the platform dump and simulation input. The parameterless
 * constructor, used by XmlSerializer and by MicrophoneArray for "no device", leaves every string
 * empty and the form factor 0.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class MicrophoneArrayDevice
    {
        #region Ctor
        public MicrophoneArrayDevice()
        {
            Init(string.Empty, string.Empty, string.Empty, string.Empty, 0, string.Empty);
        }

        public MicrophoneArrayDevice(string ksnodetype, string friendlyName, string description, string deviceInterface,
                                     uint audioEndpointFormFactor, string audioEndpointGuid)
        {
            Init(ksnodetype, friendlyName, description, deviceInterface, audioEndpointFormFactor, audioEndpointGuid);
        }

        private void Init(string ksnodetype, string friendlyName, string description, string deviceInterface,
                          uint audioEndpointFormFactor, string audioEndpointGuid)
        {
            Ksnodetype = ksnodetype;
            FriendlyName = friendlyName;
            Description = description;
            DeviceInterface = deviceInterface;
            AudioEndpointFormFactor = audioEndpointFormFactor;
            AudioEndpointGuid = audioEndpointGuid;
        }
        #endregion

        #region Properties
        /// <summary>
        /// "KSNODETYPE_MICROPHONE_ARRAY" or "KSNODETYPE_PROCESSING_MICROPHONE_ARRAY"; the
        /// MicrophoneArray presence checks compare with these exact texts.
        /// </summary>
        [XmlAttribute("Ksnodetype")]
        public string Ksnodetype { get; set; }

        [XmlAttribute("FriendlyName")]
        public string FriendlyName { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Friendly name of the audio adapter that exposes the endpoint.
        /// </summary>
        [XmlAttribute("DeviceInterface")]
        public string DeviceInterface { get; set; }

        /// <summary>
        /// The EndpointFormFactor value of the endpoint (4 = Microphone, 10 = unknown).
        /// </summary>
        [XmlAttribute("AudioEndpointFormFactor")]
        public uint AudioEndpointFormFactor { get; set; }

        [XmlAttribute("AudioEndpointGuid")]
        public string AudioEndpointGuid { get; set; }
        #endregion
    }
}
