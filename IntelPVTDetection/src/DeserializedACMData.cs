/*
 * Reads the optional ACM Data section of the simulation input into one AcmDataClass that
 * ACMDataSim then serves. The outer ReadXml moves the reader to the ACMData element and hands it
 * to the inner reader, which takes the ACMDate attribute and then, if present, an ACMHeader with
 * its start address and header bytes and an ACMChipsetTable with revision, table version and table
 * bytes. Neither class supports writing, and equality compares only the ACM date.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Model for ACM Data section read from simulation input xml
    /// </summary>
    public class DeserializedACMData : IXmlSerializable
    {
        public AcmDataClass AcmDataAccessor { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public DeserializedACMData()
        {
            // Gives a ready object with empty tables and zero values, so ACMDataSim can be used
            // even when ReadXml is never called.
            AcmDataAccessor = new AcmDataClass();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// custom reader, because we need to support variable data (xml with tables and no acmData or with
        /// acmData and tables, or with no acmData and no tables)
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // If no ACMData element exists, the reader ends at the end of the input;
            // Convert.ToUInt64 then turns the missing ACMDate attribute into 0, so ACMDataSim
            // later reports the date as not found.
            reader.ReadToFollowing("ACMData");
            var acmDataAccessor = new AcmDataClass();
            acmDataAccessor.ReadXml(reader);
            AcmDataAccessor = acmDataAccessor;
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }



        /// <summary>
        /// Inner class that acts as a helper class to hold the 3 KEY PIECES of acm data
        /// ACM Data Info Only = (ACM Date/Header/ChipsetTable)
        /// ACM Data/Html Only = (ACM Date/Revision/ChipsetTableVersion)
        /// Data and Html = ALL VARIABLES SET
        /// </summary>
        public class AcmDataClass : IXmlSerializable, IEquatable<AcmDataClass>
        {
            #region Xml Members
            public TableData AcmHeaderDump { get; set; }
            public ulong AcmDate { get; set; }
            public ulong AcmStartAddress { get; set; }
            public ulong AcmRevision { get; set; }
            public ulong AcmChipsetTableVersion { get; set; }
            public TableData AcmChipsetTableDump { get; set; }
            #endregion

            /// <summary>
            /// Set to true as soon as ReadXml starts, whether or not parsing succeeds.
            /// </summary>
            public bool AcmDataInfoPresentInSimulationInput { get; private set; }

            public AcmDataClass()
            {
                AcmHeaderDump = new TableData();
                AcmChipsetTableDump = new TableData();
                // The chipset table starts as 64 zero bytes, which is what GetAcmChipsetTableDump
                // returns when the input has no ACMChipsetTable.
                AcmChipsetTableDump.Bytes = new byte[64];
            }

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                AcmDataInfoPresentInSimulationInput = true;
                // Any parse failure inside, such as a non-hex attribute, lands in the catch, which
                // zeroes the date and start address and skips the rest of the section.
                try
                {
                    //Read the hex ACM date into the acmDate
                    AcmDate = Convert.ToUInt64(reader["ACMDate"], 16);

                    //move to the next item in the file
                    reader.Read();

                    //scan thorugh file to find the next element (acmheader or acmchipsettable)
                    //in case there are nonelement whitespace chars or document endelements
                    while ((reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement) && reader.Read())
                    {
                    }

                    //scanned to the end of the ACMData element, done reading
                    if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "ACMData")
                    {
                        //scan thorugh file to  the end of the data element
                        do
                        {
                        } while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement && reader.LocalName != "ACMDataInfo"));
                        // Only a date was given: the reader is stepped past the end of the
                        // section, and the header and table keep their defaults.
                        reader.Read();
                        return;
                    }

                    //read the acm header into the table
                    if (reader.LocalName == "ACMHeader")
                    {
                        // StartAddress is hex text; after the Header bytes are read, the reader is
                        // moved past the closing tags so the next scan starts after ACMHeader.
                        AcmStartAddress = Convert.ToUInt64(reader["StartAddress"], 16);
                        reader.ReadToFollowing("Header");
                        AcmHeaderDump.ReadXml(reader);
                        reader.ReadEndElement();
                        reader.Read();
                    }

                    //scan thorugh file to find the next element (acmheader or acmchipsettable)
                    //in case there are nonelement whitespace chars or document endelements
                    do
                    {
                    } while (reader.Read() && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement));

                    //read the acm table into the table
                    if (reader.LocalName == "ACMChipsetTable")
                    {
                        // Revision and ChipsetTableVersion are hex text; ChipsetTableVersion="6"
                        // gives 6, the lowest version for which ACMDataSim reports the revision.
                        AcmRevision = Convert.ToUInt64(reader["Revision"], 16);
                        AcmChipsetTableVersion = Convert.ToUInt64(reader["ChipsetTableVersion"], 16);
                        reader.ReadToFollowing("Table");
                        AcmChipsetTableDump.ReadXml(reader);
                        reader.ReadEndElement();
                    }

                }
                catch (Exception e)
                {
                    Logger.Write("Failure to read ACM Date from simulation input (Cannot be parsed as a hex value), msg: " + e.Message);
                    // Revision, table version and the dumps are not reset here, so values read
                    // before the failure remain.
                    AcmStartAddress = 0;
                    AcmDate = 0;

                    //scan thorugh file to  the end of the data element
                    do
                    {
                    } while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.LocalName != "ACMDataInfo"));
                    reader.Read();
                }
            }

            public void WriteXml(XmlWriter writer)
            {
                throw new NotSupportedException();
            }

            public bool Equals(AcmDataClass other)
            {
                // Two instances are equal when their dates match, even if header, table, revision
                // or address differ; GetHashCode uses the same single field, so hashing agrees
                // with equality.
                if (AcmDate != other.AcmDate)
                    return false;

                return true;
            }

            public override bool Equals(Object obj)
            {
                return obj is AcmDataClass && Equals(obj as AcmDataClass);
            }

            public override int GetHashCode()
            {
                return AcmDate.GetHashCode();
            }
        }
    }
}
