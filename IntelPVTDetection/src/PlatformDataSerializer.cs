/*
 * Reads and writes platform data collections as XML, using XmlSerializer for ordinary types and
 * hand-driven reader walks for ACPI tables, MMIO entries and IO reads. Each read first accepts the
 * current node if it has the wanted name, and otherwise searches forward. The reader never moves
 * back, so sections must be read in document order. Writes wrap objects in a collection element,
 * optionally marked Simulated="true", and log serialization errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public static class PlatformDataSerializer
    {
        private const string THIS_MODULE = "PlatformDataSerializer";

        /// <summary>
        /// Throws before the reader moves at all, so a rejected call consumes no input.
        /// </summary>
        private static void ValidateDeserializeParams(XmlReader reader, Type objType)
        {
            if (reader == null)
            {
                throw new XmlSerializeException("reader is null", THIS_MODULE);
            }

            if (objType == null)
            {
                throw new XmlSerializeException("Object type is null", THIS_MODULE);
            }
        }

        /// <summary>
        /// Returns default(T) when no element named after T's simple name follows. In that case
        /// ReadToFollowing leaves the reader at end of file, so later reads from the same reader
        /// find nothing.
        /// </summary>
        public static T Deserialize<T>(XmlReader reader)
        {
            var t = typeof(T);
            ValidateDeserializeParams(reader, t);

            var serializer = new XmlSerializer(t);
            if (reader.Name != t.Name && !reader.ReadToFollowing(t.Name))
            {
                return default(T);
            }

            var obj = serializer.Deserialize(reader);
            // Skips whitespace so the next call starts on a content node.
            reader.MoveToContent();
            return (T)obj;
        }

        /// <summary>
        /// TableName is read first because attributes can only be read while the reader sits on the
        /// element. That name and the bytes of the Data child go to AcpiTableFactory, which builds
        /// the concrete table.
        /// </summary>
        private static object DeserializeAcpiTable(XmlReader reader, Type objType)
        {
            var tableName = reader["TableName"];
            reader.ReadToFollowing("Data");

            var tableData = new TableData();
            tableData.ReadXml(reader);

            var ret = AcpiTableFactory.CreateTable(tableName, tableData.Bytes);
            reader.ReadToNextSibling(objType.Name);
            return ret;
        }

        /// <summary>
        /// Returns null when collectionTag is missing and an empty list when it is self-closing.
        /// Children are matched by T's simple name. The loop stops at the first node with another
        /// name, which is normally the collection's end tag once ReadToNextSibling runs out of
        /// siblings.
        /// </summary>
        public static List<T> DeserializeCollection<T>(XmlReader reader, string collectionTag)
        {
            var t = typeof(T);
            ValidateDeserializeParams(reader, t);

            var dataObjects = new List<T>();
            var serializer = new XmlSerializer(t);

            if (reader.Name != collectionTag && !reader.ReadToFollowing(collectionTag))
            {
                return null;
            }
            
            // A self-closing element has no end tag, so descending into it would run into the next
            // section; a single Read is all it needs.
            if (!reader.IsEmptyElement)
            {
                reader.ReadToDescendant(t.Name);
                while (reader.Name == t.Name)
                {
                    object pvtData;

                    // ACPI tables are not built by XmlSerializer, because the table class depends
                    // on the TableName attribute.
                    if (collectionTag == "AcpiTables" && typeof(T) == typeof(AcpiTable))
                    {
                        pvtData = DeserializeAcpiTable(reader, typeof(T));
                    }
                    else
                    {
                        pvtData = (T)serializer.Deserialize(reader);
                    }
                    
                    dataObjects.Add((T)pvtData);

                    reader.ReadToNextSibling(t.Name);
                    if (reader.Name == "PCIDevice" || reader.Name == "SMBIOSTable")
                    {
                        reader.ReadToNextSibling(t.Name);
                    }
                }

                reader.MoveToContent();

            }
            
            else
            {
                
                reader.Read();
            }
            return dataObjects;
        }

        /// <summary>
        /// Each child's element name picks the Mmio subtype through Mmio.MmioTypeFactory, and that
        /// object then parses itself. The outer loop ends on the node named collectionTag. The last
        /// Read steps past that end tag, or past a self-closing element.
        /// </summary>
        public static List<Mmio> DeserializeMmioCollection(XmlReader reader, string collectionTag)
        {
            var t = typeof (Mmio);
            ValidateDeserializeParams(reader, t);
            
            var mmList = new List<Mmio>();
            new XmlSerializer(t);

            if (reader.Name != collectionTag && !reader.ReadToFollowing(collectionTag))
            {
                return null;
            }

            if (!reader.IsEmptyElement)
            {
                reader.Read();
                while (!reader.IsStartElement())
                {
                    reader.Read();
                    reader.MoveToContent();
                }
                while (reader.Name != collectionTag)
                {
                    // Whitespace between children is skipped so the factory always receives an
                    // element name.
                    while (!reader.IsStartElement())
                    {
                        reader.Read();
                        reader.MoveToContent();
                    }
                    var mm = Mmio.MmioTypeFactory(reader.Name);
                    mm.ReadXml(reader);
                    mmList.Add(mm);
                    reader.Read();
                    reader.MoveToContent();
                }
            }

            reader.Read();
            return mmList;
        }

        /// <summary>
        /// Returns null both for a missing tag and for a collection with no child elements, so
        /// callers cannot tell the two apart. Children are parsed by IoRead.ReadXml whatever their
        /// element names are.
        /// </summary>
        public static List<IoRead> DeserializeIoReadCollection(XmlReader reader, string collectionTag)
        {
            var t = typeof (IoRead);

            var ioReadList = new List<IoRead>();
            new XmlSerializer(t);

            if (reader.Name != collectionTag && !reader.ReadToFollowing(collectionTag))
            {
                return null;
            }

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return null;
            }

            string tagName = reader.Name;

            reader.Read();
            // Returns null if the collection's end tag arrives before any child element.
            if (reader.NodeType != XmlNodeType.Element)
                while (reader.Read() && reader.NodeType != XmlNodeType.Element)
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                        return null;
                }

            // Stops at any end tag and leaves it as the current node for the caller.
            while (reader.Name != tagName && reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                var ioRead = new IoRead();
                ioRead.ReadXml(reader);
                ioReadList.Add(ioRead);
                reader.Read();
                reader.MoveToContent();
            }

            return ioReadList;
        }

        /// <summary>
        /// Attributes are written before any child content, as XML requires. The finally block
        /// always closes the element, so a failure partway through the list still leaves
        /// well-formed nesting. A null list gives an empty element.
        /// </summary>
        public static void Serialize<T>(XmlWriter writer, List<T> dataObjects, string collectionTag, bool simulated, Dictionary<string, string> attrPairDictionary = null)
        {
            if (writer == null)
            {
                throw new XmlSerializeException("writer is null", THIS_MODULE);
            }

            writer.WriteStartElement(collectionTag);

            if (attrPairDictionary != null)
            {
                foreach (var pair in attrPairDictionary)
                {
                    writer.WriteAttributeString(pair.Key, pair.Value);
                }
            }

            if (simulated)
            {
                writer.WriteAttributeString("Simulated", "true");
            }

            try
            {
                if (dataObjects != null)
                {
                    foreach (var obj in dataObjects)
                    {
                        SerializeObject(writer, obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error serializing CameraDevices, ex = " + ex.Message);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Same envelope as Serialize&lt;T&gt;, but each IoRead writes its own content through
        /// WriteXml rather than through XmlSerializer.
        /// </summary>
        public static void SerializeIoRead(XmlWriter writer, List<IoRead> dataObjects, string collectionTag, bool simulated)
        {
            if (writer == null)
            {
                throw new XmlSerializeException("writer is null", THIS_MODULE);
            }

            writer.WriteStartElement(collectionTag);
            if (simulated)
            {
                writer.WriteAttributeString("Simulated", "true");
            }

            try
            {
                if (dataObjects != null)
                {
                    foreach (var obj in dataObjects)
                    {
                        obj.WriteXml(writer);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error serializing CameraDevices, ex = " + ex.Message);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Never adds attributes or the Simulated marker.
        /// </summary>
        public static void Serialize<T>(XmlWriter writer, List<T> dataObjects, string collectionTag)
        {
            Serialize(writer, dataObjects, collectionTag, false);
        }

        /// <summary>
        /// Writes one object with no wrapping element.
        /// </summary>
        public static void Serialize(XmlWriter writer, object adapter)
        {
            SerializeObject(writer, adapter);
        }

        /// <summary>
        /// An XmlSerializer built for the runtime type keeps subclass members when the list is
        /// typed to a base class. Null objects are skipped. Errors are logged and swallowed, so
        /// partial output may remain in the writer.
        /// </summary>
        private static void SerializeObject(XmlWriter writer, object self)
        {
            if (writer == null)
            {
                throw new XmlSerializeException("XmlWriter is null", THIS_MODULE);
            }

            //DO NOT WRITE NAMESAPCE HERE. IT WILL BE CREATED BY THE SERIALIZER

            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd declarations to each element.
            ns.Add(string.Empty, string.Empty);

            try
            {
                if (self != null)
                {                    
                    var serializer = new XmlSerializer(self.GetType());
                    serializer.Serialize(writer, self, ns);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error serializing object, ex = " + ex.Message);
            }
        }
    }
}
