/*
 * Holds the recorded flash device count and the JEDEC ID bytes of two chips. Each byte lives in an
 * XmlIgnore field. A string property exposes it, and the XML serializer maps that property to a
 * hexadecimal attribute. The simulator reads the numeric fields while the file stores text.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class SpiFlashInfo
    {
        /// <summary>
        /// Unlike the ID bytes, this byte has no hex property, so the serializer writes it as a
        /// plain decimal attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "NumberOfFlashDevices")]
        public byte NumberOfFlashDevices;

        /// <summary>
        /// Suffix 0 belongs to the first flash device and suffix 1 to the second; SpiFlashSim packs
        /// each triple into one ID array.
        /// </summary>
        [XmlIgnore] public byte ManufacturerID0Val;

        [XmlIgnore] public byte ManufacturerID1Val;

        [XmlIgnore] public byte Capacity0Val;
    
        [XmlIgnore] public byte Capacity1Val;

        [XmlIgnore] public byte MemoryType0Val;

        [XmlIgnore] public byte MemoryType1Val;

        [XmlAttribute(AttributeName = "ManufacturerID0")]
        public string ManufacturerID0
        {           
            get
            {
                // Hex without zero padding, uppercased: 10 becomes "A" and 171 becomes "AB", and
                // Convert.ToByte("A", 16) reads "A" back as 10.
                return ManufacturerID0Val.ToString("x").ToUpper();
            }
            set
            {
                // Takes up to two hex digits, optionally after a 0x prefix; text above FF throws
                // OverflowException and non-hex text throws FormatException.
                ManufacturerID0Val = Convert.ToByte(value, 16);
            }
        }

        [XmlAttribute(AttributeName = "MemoryType0")]
        public string MemoryType0
        {
            get
            {
              
                return MemoryType0Val.ToString("x").ToUpper();
            }
            set
            {
                MemoryType0Val = Convert.ToByte(value, 16);
            }
        }

        [XmlAttribute(AttributeName = "Capacity0")]
        public string Capacity0
        {
            get
            {
              
                return Capacity0Val.ToString("x").ToUpper();
            }
            set
            {
                Capacity0Val = Convert.ToByte(value, 16);
            }
        }

        [XmlAttribute(AttributeName = "ManufacturerID1")]
        public string ManufacturerID1
        {
            get
            {
              
                return ManufacturerID1Val.ToString("x").ToUpper();
            }
            set
            {
                ManufacturerID1Val = Convert.ToByte(value, 16);
            }
        }

        [XmlAttribute(AttributeName = "MemoryType1")]
        public string MemoryType1
        {
            get
            {
              
                return MemoryType1Val.ToString("x").ToUpper();
            }
            set
            {
                MemoryType1Val = Convert.ToByte(value, 16);
            }
        }

        [XmlAttribute(AttributeName = "Capacity1")]
        public string Capacity1
        {
            get
            {
              
                return Capacity1Val.ToString("x").ToUpper();
            }
            set
            {
                Capacity1Val = Convert.ToByte(value, 16);
            }
        }


    }
}
