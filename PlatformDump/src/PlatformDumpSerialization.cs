/*
 * Saves and loads a platform data container as one XML file: PlatformDumpContainer writes the dump
 * with Serialize, SimulationInputContainer loads a recorded dump with Deserialize. The container's
 * own IXmlSerializable methods write and read everything inside the root element. The file is
 * written indented with tabs, and read with a reader that reports whitespace, because the section
 * readers count on the whitespace nodes between elements (a file without them loses data).
 */
using System.Xml;
using System.Xml.Serialization;

namespace PlatformDump
{
    /// <summary>
    /// File handling shared by the platform dump and the simulation input. A subclass implements
    /// IXmlSerializable; its XmlRoot (or its class name) names the root element.
    /// </summary>
    public abstract class PlatformDumpSerialization
    {
        /// <summary>
        /// Writes this container to fileName, replacing the file: the XML declaration, the root
        /// element and whatever the container's WriteXml puts inside it.
        /// </summary>
        /// <param name="fileName">file to write</param>
        public void Serialize(string fileName)
        {
            var settings = new XmlWriterSettings { Indent = true, IndentChars = "\t" };
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(RootElementName);
                ((IXmlSerializable)this).WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Fills this container from fileName. The container's ReadXml gets the reader on the root
        /// element, as XmlSerializer would hand it over; unlike XmlSerializer, no new object is
        /// made, so the caller keeps the instance it already holds.
        /// </summary>
        /// <param name="fileName">file to read</param>
        public void Deserialize(string fileName)
        {
            var settings = new XmlReaderSettings { IgnoreWhitespace = false };
            using (var reader = XmlReader.Create(fileName, settings))
            {
                reader.MoveToContent();
                ((IXmlSerializable)this).ReadXml(reader);
            }
        }

        private string RootElementName
        {
            get
            {
                var root = (XmlRootAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(XmlRootAttribute));
                return root != null && !string.IsNullOrEmpty(root.ElementName) ? root.ElementName : GetType().Name;
            }
        }
    }
}
