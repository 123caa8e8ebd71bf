/*
 * Holds one PCI function from a platform dump, with its segment, bus, device, function, IDs and
 * raw config bytes, and converts it to and from XML through IXmlSerializable. The static
 * constructor builds two lookup tables once per process from embedded CSV resources: vendor ID to
 * name, and a combined device and vendor key to a device description. WriteXml uses those tables
 * to add a readable Desc attribute, while ReadXml ignores that attribute and restores only the
 * numbers and the data. Malformed CSV lines are logged and skipped, so a damaged resource shrinks
 * the tables instead of stopping type initialisation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Properties;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    [Serializable()]
    public class PCIDevice : IXmlSerializable
    {
        /// <summary>
        /// Keyed by the 16-bit vendor ID from the first CSV column; the value is the raw second
        /// column.
        /// </summary>
        private static readonly Dictionary<ushort, string> VendorMapping;
        /// <summary>
        /// The key holds the device ID in the upper 16 bits and the vendor ID in the lower 16; only
        /// vendor 0x8086 rows are ever added.
        /// </summary>
        private static readonly Dictionary<uint, string> DeviceMapping;

        /// <summary>
        /// Initializes the <see cref="PCIDevice"/> class.
        /// </summary>
        static PCIDevice()
        {
            DeviceMapping = new Dictionary<uint, string>(200);
            VendorMapping = new Dictionary<ushort, string>(1545);
            // Both tables are filled before any instance can call GetDescription. Neither init
            // reads the other's table, so their order does not matter.
            InitVendorIdMapping();
            InitDeviceMapping();
        }

        public PCIDevice()
        {
            // Data starts as an empty TableData so that ReadXml can fill it in place. Function,
            // VendorId and Device start at 0xFF, while Segment, Bus and DeviceId stay 0.
            Data = new TableData();
            Function = 0xFF;
            VendorId = 0xFF;
            Device = 0xFF;
        }

        public ushort Segment { get; set; }

        public byte Bus { get; set; }

        public byte Device { get; set; }

        public byte Function { get; set; }

        public ushort VendorId { get; set; }

        public ushort DeviceId { get; set; }

        public TableData Data { get; set; }

        #region Static Methods

        /// <summary>
        /// Makes the mapping, maps VendorID -&gt; String description.
        /// </summary>
        private static void InitVendorIdMapping()
        {
            // Each non-empty line of the resource is one vendor entry.
            String[] splitStr = Properties.Resources.VendorIdMapping.Split(
                new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (String s in splitStr)
            {
                try
                {
                    // The expected row is 'id,name'. A row without a comma throws
                    // IndexOutOfRangeException when splitLine[1] is read, and the catch below logs
                    // it.
                    String[] splitLine = s.Split(',');

                    String venId = Regex.Replace(splitLine[0], @"(\s|0x)", String.Empty); // Remove all white space and '0x' from string if they appear
                    // After stripping, exactly four characters must remain. For example, ' 0x8086'
                    // becomes '8086', while '86' or '08086' is logged and skipped.
                    if(venId.Length != 4)
                    {
                        Logger.Write("Error reading VendorIdMapping.csv at VendorId: "
                            + splitLine[0] + ", wrong number of chars", "PlatformDump->SerializablePciDevice->InitVendorIdMapping", (int)PvtLogLevel.BasicLevelWarning);
                        continue;
                    }

                    UInt16 vendorId;
                    // A four-character string that is not hex fails TryParse and is dropped
                    // without logging. A repeated vendor ID makes Add throw; the catch logs it,
                    // and the first name is kept.
                    if (UInt16.TryParse(venId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vendorId))
                    {
                        VendorMapping.Add(vendorId, splitLine[1]);
                    }
                }
                catch (Exception e) //ArgumentException, ArgumentNullException, OverflowException, FormatException
                {
                    Logger.Write(
                        String.Format(
                            "PlatformDump, Error reading VendorIDMapping at line: {1} , Error Message: {0} ",
                            e.Message,
                            s),
                        "PlatformDump->SerializablePciDevice->InitVendorIdMapping",
                        (int)PvtLogLevel.BasicLevelWarning);
                }
            }
        }

        /// <summary>
        /// Reads the device ID mappings.
        /// </summary>
        private static void InitDeviceMapping()
        {
            String[] splitStr = Properties.Resources.PCIDeviceIDMapping.Split(
                new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (String s in splitStr)
            {
                try
                {
                    // Any line starting with 'Dev' is treated as the header.
                    if (s.StartsWith("Dev")) continue; // Skip header line in csv file

                    // Column 0 holds the device ID and column 1 the vendor ID with a trailing 'h'.
                    // Columns 4 to 6 form the description.
                    String[] splitLine = s.Split(',');

                    // This field is 5 char, i.e. '8086h' from database
                    String venId = Regex.Replace(splitLine[1], @"(\s|h)", String.Empty); // Remove all white space and 'h' from string if they appear
                    // Removing whitespace and 'h' turns '8086h' into '8086'; any other resulting
                    // length is logged and skipped.
                    if(venId.Length != 4)
                    {
                        Logger.Write("Error reading DeviceIdMapping.csv at VendorId: "
                            + splitLine[1] + ", wrong number of chars", "PlatformDump->SerializablePciDevice->InitDeviceIdMapping", (int)PvtLogLevel.BasicLevelWarning);
                        continue;
                    }

                    UInt16 vendorId;
                    if (UInt16.TryParse(venId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vendorId))
                    {
                        // Only vendor 0x8086 rows are stored. Rows for any other parsed vendor
                        // fall to the else branch below and are logged as a warning.
                        if (vendorId == 0x8086)
                        {
                            // For example, ' 1234h' becomes '1234'.
                            String devId = Regex.Replace(splitLine[0], @"(\s|h)", String.Empty); // Remove all white space and 'h' from string, appears in some entries in the csv file

                            //ignore Devices with 'Dev_Revid' in the Device ID
                            if (devId.Length != 4)
                            {
                                Logger.Write("Error reading PCIDeviceIdMapping.csv at DeviceId: "
                                    + splitLine[0] + ", wrong number of chars", "PlatformDump->SerializablePciDevice->InitDeviceIdMapping", (int)PvtLogLevel.BasicLevelWarning);
                                continue;
                            }

                            UInt16 deviceId;
                            if (UInt16.TryParse(devId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out deviceId))
                            {
                                // For example, device 0x1234 with vendor 0x8086 gives 0x12340000 +
                                // 0x8086 = 0x12348086, the same packing GetDescription uses.
                                uint key = (uint)deviceId << 16; // Convert to uint, place in MSB
                                key += vendorId; // Convert to uint, place in LSB
                                // The first row for a key wins; later rows with the same key are
                                // only logged.
                                if (DeviceMapping.ContainsKey(key))
                                    Logger.Write("In PCIDeviceMapping.csv, duplicate DeviceId: " + splitLine[0],
                                        "PlatformDump->SerializablePciDevice->InitDeviceIdMapping", (int)PvtLogLevel.BasicLevelWarning);
                                else
                                {
                                    string value;
                                    // A seven-column row joins columns 4, 6 and 5 in that order;
                                    // other rows join columns 4 and 5, so a row with fewer than
                                    // six columns throws into the catch below. TrimEnd removes the
                                    // separators left by empty trailing columns, so 'Foo, , '
                                    // becomes 'Foo'.
                                    if (splitLine.Length == 7)
                                    {
                                        value = String.Concat((splitLine[4] + ", " + splitLine[6] + ", " + splitLine[5])).TrimEnd(',', ' ');
                                    }
                                    else
                                    {
                                        value = String.Concat((splitLine[4] + ", " + splitLine[5])).TrimEnd(',', ' ');        
                                    }

                                    DeviceMapping.Add(key, value);
                                }
                            }
                            //unable to parse deviceId
                        }
                        else
                        {
                            Logger.Write("In PCIDeviceMapping.csv, error parsing VendorId: " + splitLine[1],
                                 "PlatformDump->SerializablePciDevice->InitDeviceIdMapping", (int)PvtLogLevel.BasicLevelWarning);
                        }
                    }
                        //unable to parse vendor ID
                }
                catch (Exception e) //Unknown format
                {
                    // Any row that throws, for example one with too few columns, is logged with
                    // its full text and skipped.
                    Logger.Write(
                        String.Format("Exception, Error reading PCIDeviceIDMapping.csv at line: {1} , Error Message: {0} ",
                        e.Message,
                        s),
                        "PlatformDump->SerializablePciDevice->InitDeviceIdMapping",
                        (int)PvtLogLevel.BasicLevelWarning);
                }
            }
        }

        #endregion

        #region member methods

        #region getDescription

        /// <summary>
        /// Gets the description for device.
        /// </summary>
        /// <param name="devId">the dev id.</param>
        /// <param name="venId">the ven id.</param>
        /// <returns>String.</returns>
        private String GetDescription(UInt16 devId, UInt16 venId)
        {
            // Builds the same device and vendor key as InitDeviceMapping. The result is 'device
            // text, vendor name', 'Unknown Device, vendor name', or 'Unknown Vendor'. When the
            // vendor is not in the table, the device table is never consulted.
            uint deviceKey = (uint)devId << 16; // Convert to uint, place in MSB
            deviceKey += venId; // Convert to uint, place in LSB

            if (!VendorMapping.ContainsKey(venId))
                return "Unknown Vendor";
            if (DeviceMapping.ContainsKey(deviceKey))
                return DeviceMapping[deviceKey] + ", " + VendorMapping[VendorId];
            return "Unknown Device, " + VendorMapping[venId];
        }

        #endregion

        #endregion

        #region Xml Methods

        public XmlSchema GetSchema()
        {
            // No schema is supplied; ReadXml and WriteXml alone define the element layout.
            return null;
        }

        /// <summary>
        /// The reader must be positioned on the device element. The address attributes are read
        /// there as decimal; the reader then moves into the Description child for the two hex IDs
        /// and on to its Data sibling, which TableData reads. A missing attribute comes back as
        /// null, which Convert turns into 0.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Segment = Convert.ToUInt16(reader["Seg"]);
            Bus = Convert.ToByte(reader["Bus"]);
            Device = Convert.ToByte(reader["Dev"]);
            Function = Convert.ToByte(reader["Function"]);

            // Desc is never read back, because WriteXml recomputes it from the IDs each time.
            reader.ReadToDescendant("Description");
            DeviceId = Convert.ToUInt16(reader["DeviceId"], 16);
            VendorId = Convert.ToUInt16(reader["VendorId"], 16);

            reader.ReadToNextSibling("Data");
            Data.ReadXml(reader);
        }

        /// <summary>
        /// Writes the layout ReadXml expects: decimal address attributes on the current element,
        /// then a Description element with four-digit uppercase hex IDs and the looked-up Desc,
        /// then a Data element filled by TableData. For example, VendorId 0x8086 is written as
        /// '8086' and parsed back with base 16.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Seg", Segment.ToString());
            writer.WriteAttributeString("Bus", Bus.ToString());
            writer.WriteAttributeString("Dev", Device.ToString());
            writer.WriteAttributeString("Function", Function.ToString());

            writer.WriteStartElement("Description");
            writer.WriteAttributeString("DeviceId", DeviceId.ToString("X4"));
            writer.WriteAttributeString("VendorId", VendorId.ToString("X4"));
            writer.WriteAttributeString("Desc", GetDescription(DeviceId, VendorId));
            writer.WriteEndElement();

            writer.WriteStartElement("Data");
            Data.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
