/*
 * Base type for the remapping structures found in the DMA remapping (DMAR) ACPI table. Each
 * instance holds the structure's raw bytes and its offset inside the table. Type and Length are
 * decoded on demand from the first four bytes. The hex string properties carry those values into
 * XML output, while the raw fields are marked XmlIgnore. ParseDeviceScopes lets derived types
 * split a run of bytes into DeviceScope entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;


namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    public enum RemappingStructureType
    {
        Drhd,
        Rmrr,
        Atsr,
        Rhsa,
        Andd
    }
    
    public abstract class RemappingStructure
    {
        //
        // Bytes in remapping structures - common offsets
        //
        protected const int REMAPPING_STRUCT_OFFSET_TYPE = 0;
        /// <summary>
        /// The common header holds a 16-bit Type at offset 0 and a 16-bit Length at offset 2, so it
        /// covers bytes 0 to 3.
        /// </summary>
        protected const int REMAPPING_STRUCT_OFFSET_LENGTH = 2;

        [XmlIgnore]
        public RemappingStructureType StructureType
        {
            get;
            set;
        }

        /// <summary>
        /// returns the RawBytes in HEX form
        /// </summary>
         [XmlElement(ElementName = "RawBytes")]
        public string RemappingStructRawBytesInHex
        {
            get
            {
                return AcpiTable.BytesToString(RawBytes);
            }
            // XmlSerializer only serializes read/write properties, so the setter must exist; a
            // deserialized value is thrown away and the text is always recomputed from RawBytes.
            set
            {
            }
        }

        [XmlIgnore]
        public byte[] RawBytes
        {
            get;
            set;
        }

        
        /// <summary>
        /// Offset-in-hex of the structure in the DMAR table
        /// </summary>
        [XmlAttribute]
        public string HexOffsetInDmar
        {
            get
            {
                // Written as uppercase hex with no prefix; for example, a StartOffset of 48 is
                // written as 30.
                return StartOffset.ToString("X");
            }
            set
            {
                //do nothing
            }
        }

        [XmlIgnore]
        public int StartOffset
        {
            get;
            set;
        }
      
        [XmlIgnore]
        public ushort Type
        {
            get
            {
                // Returns 0 when RawBytes is null or has fewer than 3 bytes, instead of letting
                // BitConverter throw.
                if (RawBytes == null ||
                    RawBytes.Length < 3)
                {
                    return 0;
                }
                return BitConverter.ToUInt16(RawBytes, REMAPPING_STRUCT_OFFSET_TYPE);
            }
        }

        [XmlIgnore]
        public virtual ushort Length
        {
            get
            {
                // Uses the same guard with a 5-byte minimum; Length is virtual, so a derived type
                // can decode it another way.
                if (RawBytes == null ||
                    RawBytes.Length < 5)
                {
                    return 0;
                }
                return BitConverter.ToUInt16(RawBytes, REMAPPING_STRUCT_OFFSET_LENGTH);
            }
        }

        [XmlElement(ElementName = "Type")]
        public string TypeInHex
        {
            get
            {
                return Type.ToString("X");
            }
            set
            {
            }
        }

        [XmlElement(ElementName = "Length")]
        public virtual string LengthInHex
        {
            get
            {
                return Length.ToString("X");
            }
            set { }
        }

        /// <summary>
        /// Parses Device Scopes and returns them as a list
        /// </summary>
        /// <param name="remappingStructureRawBytes"></param>
        /// <param name="startOffsetDeviceScope"></param>
        /// <returns></returns>
        protected static List<DeviceScope> ParseDeviceScopes(
           byte[] remappingStructureRawBytes,
           int startOffsetDeviceScope,
           int offsetInDmar)
        {
            // Scopes are returned in byte order, and if parsing fails partway, the entries found
            // so far are still returned.
            List<DeviceScope> deviceScopesToReturn = new List<DeviceScope>();

            try
            {
                int i = startOffsetDeviceScope;
                // Stops one byte before the end so that the length byte at i + 1 is always inside
                // the array.
                while (i < remappingStructureRawBytes.Length - 1)
                {
                    int deviceScopeLength = remappingStructureRawBytes[i + 1];

                    // check if the deviceScopeLength = 0. If yes, throw the exception
                    if (deviceScopeLength == 0)
                    {
                        // A zero length would leave i unchanged and loop forever, so parsing stops
                        // here; the catch below turns this into a log entry.
                        throw new Exception(string.Format("Invalid number of device scopes in DMAR table at offset 0x{0:X} in the DMAR Table", i + 1));
                    }

                    byte[] deviceScopeRawBytes = new byte[deviceScopeLength];
                    //copy into deviceScopeRawBytes values from the remappingStructureRawBytes, starting at offset i, deviceScopeLength bytes
                    Array.ConstrainedCopy(remappingStructureRawBytes, i, deviceScopeRawBytes, 0, deviceScopeLength);

                    // OffsetInDmar adds the scope's position within the structure to the
                    // structure's own offset; for example, a structure at 0x30 with a scope at i =
                    // 16 gives 0x40.
                    DeviceScope aDeviceScope = new DeviceScope
                    {
                        RawBytes = deviceScopeRawBytes,
                        OffsetInDmar = offsetInDmar + i
                    };

                    deviceScopesToReturn.Add(aDeviceScope);
                    i += deviceScopeLength;
                }
            }
            catch (Exception)
            {
                // Also catches the ArgumentException that ConstrainedCopy throws when a scope's
                // declared length runs past the end of the bytes; the logged offset is the
                // structure's start, not the scope's.
                Logger.Write(string.Format("Failed to parse a Device Scope at offset 0x{0:X} in the DMAR Table", offsetInDmar), "ParseDeviceScopes");
            }

            return deviceScopesToReturn;
        }

    }
}
