/*
 * Holds a block of raw bytes (a table, a config space, a command or response buffer) and moves it
 * to and from the body of one XML element: a numBytes attribute and the bytes as two-digit hex
 * pairs, sixteen to a line. The caller writes and reads the element itself; ReadXml leaves the
 * reader on the element's end tag so that the caller's ReadEndElement closes it. A missing
 * buffer (null, e.g. a command that got no reply) is written without numBytes and reads back as
 * null, apart from an empty one. Two instances are equal when they hold the same bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Raw bytes of a table or buffer as they appear in the platform dump and simulation input,
    /// for example &lt;Data numBytes="4"&gt;4D 43 46 47&lt;/Data&gt;
    /// </summary>
    public class TableData : IEquatable<TableData>
    {
        private const int BYTES_PER_LINE = 16;
        private static readonly char[] HexSeparators = { ' ', '\t', '\r', '\n' };

        /// <summary>
        /// Empty data, to be filled by ReadXml
        /// </summary>
        public TableData() : this(new byte[0])
        {
        }

        /// <summary>
        /// A null array is kept as null, so a missing buffer is written as an element without
        /// numBytes and reads back as null.
        /// </summary>
        /// <param name="bytes">the bytes, kept as given</param>
        public TableData(byte[] bytes)
        {
            Bytes = bytes;
            // Fits a Data element three levels below the root, e.g. AcpiTables/AcpiTable/Data.
            Tabs = "\t\t\t\t";
        }

        public byte[] Bytes { get; set; }

        /// <summary>
        /// Indent written in front of each line of hex pairs; the end tag is indented one tab
        /// less. Set it to match the depth of the element the bytes are written into.
        /// </summary>
        public string Tabs { private get; set; }

        /// <summary>
        /// Reads the hex pairs of the element the reader is on, whatever the line layout, and
        /// stops on its end tag without consuming it.
        /// </summary>
        /// <param name="reader">reader positioned on the element holding the bytes</param>
        public void ReadXml(XmlReader reader)
        {
            var missing = reader["numBytes"] == null;
            if (reader.IsEmptyElement)
            {
                Bytes = missing ? null : new byte[0];
                return;
            }

            var hex = new StringBuilder();
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA ||
                    reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    hex.Append(reader.Value);
                }
                reader.Read();
            }

            Bytes = hex.ToString()
                .Split(HexSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => Convert.ToByte(pair, 16))
                .ToArray();
            if (missing && Bytes.Length == 0)
            {
                Bytes = null;
            }
        }

        /// <summary>
        /// Writes the numBytes attribute and the hex lines into the element the caller has
        /// opened. Text is always written, so the caller's WriteEndElement gives a full end tag
        /// (&lt;Data numBytes="0"&gt;&lt;/Data&gt;) and never a self-closing element; a null
        /// buffer writes no numBytes (&lt;Data&gt;&lt;/Data&gt;).
        /// </summary>
        /// <param name="writer">writer positioned inside the start tag of the element</param>
        public void WriteXml(XmlWriter writer)
        {
            if (Bytes == null)
            {
                writer.WriteString(string.Empty);
                return;
            }
            writer.WriteAttributeString("numBytes", Bytes.Length.ToString());

            var text = new StringBuilder();
            for (var i = 0; i < Bytes.Length; i++)
            {
                if (i % BYTES_PER_LINE == 0)
                {
                    text.Append('\n').Append(Tabs);
                }
                else
                {
                    text.Append(' ');
                }
                text.Append(Bytes[i].ToString("X2"));
            }

            if (Bytes.Length > 0)
            {
                text.Append('\n').Append(Tabs.Length > 0 ? Tabs.Substring(1) : string.Empty);
            }

            writer.WriteString(text.ToString());
        }

        public bool Equals(TableData other)
        {
            return other != null && (Bytes == null ? other.Bytes == null : other.Bytes != null && Bytes.SequenceEqual(other.Bytes));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TableData);
        }

        public override int GetHashCode()
        {
            if (Bytes == null)
            {
                return 0;
            }
            var hash = Bytes.Length;
            foreach (var b in Bytes)
            {
                hash = hash * 31 + b;
            }
            return hash;
        }
    }
}
