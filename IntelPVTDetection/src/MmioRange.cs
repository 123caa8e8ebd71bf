/*
 * Models a block of memory-mapped bytes at one start address and moves it to and from the
 * simulation XML. The data-taking constructor wraps raw bytes read from the driver, ReadXml fills
 * an instance from an input element, and WriteXml emits attributes and then a Data child. When the
 * running engine's MMIO reader is the simulator, WriteXml asks it whether the start address came
 * from the input, so a recorded output shows which ranges had to be read from hardware.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Class representing the model for all tables with memory address ranges
    /// contains the list of registers and their value/content. 
    /// </summary>
    [XmlRoot("Mmio_Range")]
    public class MmioRange : Mmio
    {
        /// <summary>
        /// Default constructor required by XML serialization
        /// </summary>
        public MmioRange()
        {
            // Data is never null after construction, so ReadXml can call Data.ReadXml straight
            // away without allocating it first.
            Data = new TableData();
        }

        /// <summary>
        /// Custom constructor used by chucker
        /// </summary>
        /// <param name="address">register address</param>
        /// <param name="name">register name</param>
        /// <param name="rawData">raw bytes returned by driver</param>
        /// <param name="packageNumber">optional package number</param>
        /// <param name="errorMessage">optional error message</param>
        public MmioRange(ulong address, string name, byte[] rawData, uint? packageNumber = null, string errorMessage = null)
        {
            Address = address;
            RegisterName = name;
            PackageNum = packageNumber;
            Data = new TableData(rawData);
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Method to deserialize
        /// </summary>
        /// <param name="reader">Reader</param>
        public override void ReadXml(XmlReader reader)
        {
            // Address is parsed as base-16 text with no prefix, matching WriteXml, which writes
            // Address.ToString("X"); for example "FED30000" reads back as 0xFED30000.
            Address = Convert.ToUInt64(reader["Address"], 16);
            //Bug : #357 -> MMIo Range register name empty. For TXT register name was getting called with 
            //TXT_ at first which was a typecast and it was showing up blank as some other attr1, attr2 was reading it
            RegisterName = reader["Name"] ?? reader["RegisterName"] ?? reader["TXT_DataName"];

            reader.ReadToFollowing("Data");
            Data.ReadXml(reader);
            reader.ReadEndElement();

            // move it to after the end element
            while (reader.NodeType != XmlNodeType.EndElement && reader.Name != "MmioRange")
                reader.Read();
        }

        /// <summary>
        /// Method to serialize
        /// </summary>
        /// <param name="writer">Writer</param>
        public override void WriteXml(XmlWriter writer)
        {
            if (PackageNum != null)
                writer.WriteAttributeString("PackageNumber", PackageNum.ToString());

            writer.WriteAttributeString("Address", Address.ToString("X"));
            writer.WriteAttributeString("Name", RegisterName);

            //if running sim, check if it's present, if not write that it's read from hw
            var mmioAsSim = DetectionEngine.Mmio as MmioSim;
            // Only the start address is checked, so a range counts as simulated when its first
            // byte is in the input.
            if (mmioAsSim != null && !mmioAsSim.IsPresentInSimulationInput(Address))
            {
                writer.WriteAttributeString("ReadFromHardware", "true");
            }

            if (ErrorMessage != null)
            {
                writer.WriteAttributeString("ErrorMessage", ErrorMessage);
            }

            writer.WriteStartElement("Data");
            if (Data.Bytes.Length == 0)
            {
                Data.Tabs = "";
            }
            Data.WriteXml(writer);
            writer.WriteEndElement();
        }

    }
}
