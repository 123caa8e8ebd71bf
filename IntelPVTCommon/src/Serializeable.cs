/*
 * Base of the classes that are kept as XML: policies, results, brands, forms. Serialize writes any
 * such object with XmlSerializer as UTF-8 XML text. The Deserialize methods work on the object
 * itself: they read the XML into a new object of the same runtime type and then copy every field
 * of that object into this one, so the caller goes on using the object it already holds (for
 * example bd.DeserializeFromPath(file); bd.GetPTypeList()). Fields declared in this base class are
 * not copied.
 * A subclass names the XML schemas of its documents with SetSchema. Deserialize validates the
 * document against each named schema that is found in the application's base directory; a schema
 * that is not there is not checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Intel.PVT.Common
{
    public class Serializeable
    {
        /// <summary>
        /// File names of the schemas set by SetSchema, in the order they were set.
        /// </summary>
        private readonly List<string> _schemaFiles = new List<string>();

        /// <summary>
        /// The encoding of the XML that Serialize writes.
        /// </summary>
        public static Encoding GetDefaultEncoding()
        {
            return Encoding.UTF8;
        }

        /// <summary>
        /// Serializes an object with XmlSerializer for its runtime type and returns the XML text,
        /// declared as UTF-8.
        /// </summary>
        public static string Serialize(object obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            var settings = new XmlWriterSettings { Indent = true };
            using (var text = new EncodedStringWriter(GetDefaultEncoding()))
            {
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    serializer.Serialize(writer, obj);
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Reads this object from an XML reader.
        /// </summary>
        public void Deserialize(XmlReader reader)
        {
            XmlReaderSettings validation = GetValidationSettings();
            if (validation != null)
            {
                reader = XmlReader.Create(reader, validation);
            }
            CopyFrom(new XmlSerializer(GetType()).Deserialize(reader));
        }

        /// <summary>
        /// Reads this object from XML text.
        /// </summary>
        public void Deserialize(string xml)
        {
            using (var text = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(text))
            {
                Deserialize(reader);
            }
        }

        /// <summary>
        /// Reads this object from an XML file.
        /// </summary>
        public void DeserializeFromPath(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                Deserialize(reader);
            }
        }

        /// <summary>
        /// Names an XML schema (a file name in the application's base directory) that the
        /// documents of this class follow.
        /// </summary>
        protected void SetSchema(string xsdFileName)
        {
            _schemaFiles.Add(xsdFileName);
        }

        /// <summary>
        /// Settings that validate against the named schemas found on disk, or null when none is.
        /// </summary>
        private XmlReaderSettings GetValidationSettings()
        {
            XmlReaderSettings settings = null;
            foreach (string schemaFile in _schemaFiles)
            {
                string schemaPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schemaFile);
                if (!File.Exists(schemaPath))
                {
                    continue;
                }
                if (settings == null)
                {
                    settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
                }
                settings.Schemas.Add(null, schemaPath);
            }
            return settings;
        }

        /// <summary>
        /// Copies every instance field of the given object into this one, from the runtime type
        /// down to (not including) Serializeable.
        /// </summary>
        private void CopyFrom(object source)
        {
            for (Type type = GetType(); type != typeof(Serializeable); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                           BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(this, field.GetValue(source));
                }
            }
        }

        /// <summary>
        /// A StringWriter that reports the given encoding, so the XML declaration names it.
        /// </summary>
        private sealed class EncodedStringWriter : StringWriter
        {
            private readonly Encoding _encoding;

            public EncodedStringWriter(Encoding encoding)
            {
                _encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return _encoding; }
            }
        }
    }
}
