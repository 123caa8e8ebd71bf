/*
 * Holds one sensor's identity and state, filled either from a live Windows API Code Pack sensor or
 * from recorded XML. Attributes are read and written by hand through IXmlSerializable, so unset
 * nullable GUIDs, an unset state and empty strings are simply omitted. A Detected value of "none"
 * marks a sensor recorded as absent. Equality and hashing use SensorId alone, so two records with
 * the same id compare equal whatever else differs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.WindowsAPICodePack.Sensors;

namespace Intel.PVT.Detection
{
    public class Sensor : IXmlSerializable, IEquatable<Sensor>
    {
        [XmlAttribute(AttributeName = "CategoryId")]
        public Guid? CategoryId { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "FriendlyName")]
        public string FriendlyName { get; set; }
        
        [XmlAttribute(AttributeName = "Manufacturer")]
        public string Manufacturer { get; set; }

        [XmlAttribute(AttributeName = "Model")]
        public string Model { get; set; }

        [XmlAttribute(AttributeName = "SensorId")]
        public Guid? SensorId { get; set; }

        [XmlAttribute(AttributeName = "SerialNumber")]
        public string SerialNumber { get; set; }

        [XmlAttribute(AttributeName = "State")]
        public SensorState? State { get; set; }

        [XmlAttribute(AttributeName = "TypeId")]
        public Guid? TypeId { get; set; }

        [XmlAttribute(AttributeName = "Detected")]
        public string Detected { get; set; }

        [XmlAttribute(AttributeName = "PvtTypeHelper")]
        public string PvtTypeHelper { get; set; }


        public Sensor()
        {
            SensorList = new List<Sensor>();
        }

        public List<Sensor> SensorList { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads only the attributes of the current element and never moves the reader, so the
        /// caller must advance past the element. A GUID or state that fails to parse leaves its
        /// property unset. TypeId is read before the Detected check so that a sensor marked "none"
        /// still carries the type SensorSim matches it by. All of its other attributes are ignored.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Guid tempGuid;
            if (Guid.TryParse(reader["TypeId"], out tempGuid))
            {
                TypeId = tempGuid;
            }

            Detected = reader["Detected"];
            if (Detected == "none")
                return;

            if (Guid.TryParse(reader["CategoryId"], out tempGuid))
            {
                CategoryId = tempGuid;
            }

            if (Guid.TryParse(reader["SensorId"], out tempGuid))
            {
                SensorId = tempGuid;
            }

            Description = reader["Description"];
            FriendlyName = reader["FriendlyName"];
            Manufacturer = reader["Manufacturer"];
            Model = reader["Model"];
            SerialNumber = reader["SerialNumber"];

            SensorState ss;
            // Parsing ignores case, so a state name that differs only in capitalisation still
            // parses.
            if (Enum.TryParse(reader["State"], true, out ss))
            {
                State = ss;
            }
        }

        /// <summary>
        /// Writes attributes only. Null values and empty strings are left out, so reading the
        /// element back leaves those properties null.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(Manufacturer))
            {
                writer.WriteAttributeString("Manufacturer", Manufacturer);
            }

            if (!string.IsNullOrEmpty(Model))
            {
                writer.WriteAttributeString("Model", Model);
            }

            if (!string.IsNullOrEmpty(Description))
            {
                writer.WriteAttributeString("Description", Description);
            }

            if (!string.IsNullOrEmpty(FriendlyName))
            {
                writer.WriteAttributeString("FriendlyName", FriendlyName);
            }

            if (State.HasValue)
            {
                writer.WriteAttributeString("State", Enum.GetName(typeof(SensorState), State));
            }

            if (SensorId.HasValue)
            {
                writer.WriteAttributeString("SensorId", SensorId.Value.ToString());
            }

            if (!string.IsNullOrEmpty(SerialNumber))
            {
                writer.WriteAttributeString("SerialNumber", SerialNumber);
            }

            if (TypeId.HasValue)
            {
                writer.WriteAttributeString("TypeId", TypeId.Value.ToString());
            }

            if (CategoryId.HasValue)
            {
                writer.WriteAttributeString("CategoryId", CategoryId.Value.ToString());
            }

            if (!string.IsNullOrEmpty(PvtTypeHelper))
            {
                writer.WriteAttributeString("PvtTypeHelper", PvtTypeHelper);
            }

            if (!string.IsNullOrEmpty(Detected))
            {
                writer.WriteAttributeString("Detected", Detected);
            }
        }

        /// <summary>
        /// Two sensors whose SensorId is null compare equal, since null == null holds for nullable
        /// Guids.
        /// </summary>
        public bool Equals(Sensor other)
        {
            return SensorId == other.SensorId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var objAsSensor = obj as Sensor;
            if (objAsSensor == null) return false;
            return Equals(objAsSensor);
        }

        /// <summary>
        /// Matches Equals: it hashes the nullable id, which gives 0 when there is no value.
        /// </summary>
        public override int GetHashCode()
        {
            return SensorId.GetHashCode();
        }

    }
}
