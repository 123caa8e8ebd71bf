/*
 * Holds one detected wireless adapter for XML serialization, with the name, maker and PnP device
 * ID as attributes and the PHY types as a child array. The parameterless constructor sets empty
 * strings and an empty list, and IsEmpty tests for exactly that state.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Wireless
{
    public class WirelessAdapter
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Manufacturer")]
        public string Manufacturer { get; set; }

        [XmlArray(ElementName = "PHYTypes")]
        public List<PHYType> PHYTypes { get; set; }

        [XmlAttribute(AttributeName = "PNPDeviceID")]
        public string PnPDeviceID { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances.
        /// </summary>
        public WirelessAdapter()
        {
            Init(string.Empty, string.Empty, new List<PHYType>(), string.Empty);
        }

        public WirelessAdapter(string name, string manufacturer, List<PHYType> types, string pnpdeviceID)
        {
            Init(name, manufacturer, types, pnpdeviceID);
        }

        private void Init(string name,
            string manufacturer,
            List<PHYType> types,
            string pnpDeviceID)
        {
            Name = name;
            Manufacturer = manufacturer;
            PHYTypes = types;
            PnPDeviceID = pnpDeviceID;
        }

        /// <summary>
        /// A null field does not count as empty: a null string fails its comparison, and a null
        /// PHYTypes list throws.
        /// </summary>
        public bool IsEmpty()
        {
            return Name == string.Empty && Manufacturer == string.Empty &&
                PHYTypes.Count == 0 && PnPDeviceID == string.Empty;
        }
    }
}
