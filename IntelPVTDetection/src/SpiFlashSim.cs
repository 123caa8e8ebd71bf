/*
 * Answers SPI flash queries from recorded regions and chip info instead of the chip. Section
 * getters pick a region by a fixed name, and SFDP tables are gathered from every region that bears
 * their name. The flash count and JEDEC IDs come from SpiFlashInfo. Empty recorded data raises
 * DetectionException with a message naming what the recording lacks. The IPch argument is accepted
 * for the interface and never read.
 */
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.SPI;

namespace Intel.PVT.Detection
{
    public class SpiFlashSim : ISpiFlashApi
    {
        /// <summary>
        /// These names must match the Name attribute of regions in the recording exactly, since
        /// lookups use plain string equality.
        /// </summary>
        public static readonly string XmlNameForSfdpTable = "SFDP Table";
        public static readonly string XmlNameForComponentSection = "Component Section";
        public static readonly string XmlNameForMasterSection = "Master Section";
        public static readonly string XmlNameForRegionSection = "Region Section";
        public static readonly string XmlNameForDescriptorMap = "Descriptor Map";
        private readonly List<SpiFlashRegion> _spiFlashRegions;
        private readonly SpiFlashInfo _spiFlashData;

        public SpiFlashSim(List<SpiFlashRegion> spiFlashRegions, SpiFlashInfo spiFlashData)
        {
            _spiFlashRegions = spiFlashRegions;
            _spiFlashData = spiFlashData;
        }

        /// <summary>
        /// Returns the bytes of every SFDP region in recording order, after three checks that each
        /// abort the whole call: at least one table exists, none is empty, and each passes
        /// SpiHardwareAccessor.IsValidSfdpTable.
        /// </summary>
        public override List<byte[]> GetSfdpData(IPch currentPch)
        {

            var sfdpTablesList = _spiFlashRegions.FindAll(p => p.Name == XmlNameForSfdpTable);
            if (!sfdpTablesList.Any())
            {
                throw new DetectionException("Simulator does not contain any SFDP tables");
            }

            var theReturnSfdpList = sfdpTablesList.Select(sfdpTable => sfdpTable.Data.Bytes).ToList();

            // Checked before the signatures, so an empty table reports the length error instead of
            // a signature failure.
            var zeroLengthTablesIfAny = theReturnSfdpList.FindAll(p => p.Length == 0).Count;
            if (zeroLengthTablesIfAny > 0)
            {
                throw new DetectionException("Simulation of SFDP tables: One of the SFDP Tables has a length of zero bytes");
            }

            foreach (var sfdpTable in theReturnSfdpList)
            {
                if (!SpiHardwareAccessor.IsValidSfdpTable(sfdpTable))
                {
                    throw new DetectionException("Invalid SFDP Table Signature.");
                }
            }

            return theReturnSfdpList;

        }

        public override byte[] GetSpiComponentSection(IPch currentPch)
        {
            // The first region with this name is taken, so a later duplicate is ignored; a missing
            // region, or one whose data is zero-length, is reported as missing.
            var theComponentSection = _spiFlashRegions.Where(p => p.Name == XmlNameForComponentSection).Select(p => p.Data.Bytes).FirstOrDefault() ?? new byte[0];
            if (theComponentSection.Length == 0)
            {
                throw new DetectionException("Simulator does not contain a Component Section for the SPI_Flash");
            }
            return theComponentSection;
        }

        public override byte[] GetSpiMasterSection(IPch currentPch)
        {
            var theMasterSection = _spiFlashRegions.Where(p => p.Name == XmlNameForMasterSection).Select(p => p.Data.Bytes).FirstOrDefault() ?? new byte[0];
            if (theMasterSection.Length == 0)
            {
                throw new DetectionException("Simulator does not contain a Master Section for the SPI_Flash");
            }
            return theMasterSection;
        }

        public override byte[] GetSpiRegionSection(IPch currentPch)
        {
            var theRegionSection = _spiFlashRegions.Where(p => p.Name == XmlNameForRegionSection).Select(p => p.Data.Bytes).FirstOrDefault() ?? new byte[0];
            if (theRegionSection.Length == 0)
            {
                throw new DetectionException("Simulator does not contain a Region Section for the SPI_Flash");
            }
            return theRegionSection;
        }

        public override byte[] GetSpiDescriptorMap(IPch currentPch)
        {
            var theDescriptorMap = _spiFlashRegions.Where(p => p.Name == XmlNameForDescriptorMap).Select(p => p.Data.Bytes).FirstOrDefault() ?? new byte[0];
            if (theDescriptorMap.Length == 0)
            {
                throw new DetectionException("Simulator does not contain a Descriptor Map Section for the SPI_Flash");
            }
            return theDescriptorMap;
        }

        /// <summary>
        /// Taken straight from the recording and not compared with the number of IDs that
        /// GetAllJedecIdData returns.
        /// </summary>
        public override byte GetNumberOfFlashComponents(IPch currentPch)
        {
            return _spiFlashData.NumberOfFlashDevices;
        }

        /// <summary>
        /// Always returns exactly two 3-byte IDs, each ordered manufacturer, capacity, memory type,
        /// whatever NumberOfFlashDevices says; for example, ManufacturerID0 "A1", Capacity0 "B2"
        /// and MemoryType0 "C3" give the first entry {0xA1, 0xB2, 0xC3}.
        /// </summary>
        public override List<byte[]> GetAllJedecIdData(IPch currentPch)
        {
            List<byte[]> jedecIdData = new List<byte[]>();
            byte[] dev0 = new byte[3];
            dev0[0] = _spiFlashData.ManufacturerID0Val;
            dev0[1] = _spiFlashData.Capacity0Val;
            dev0[2] = _spiFlashData.MemoryType0Val;
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("dev0: {0}", System.BitConverter.ToString(dev0)), "SPI", 3);
            byte[] dev1 = new byte[3];
            dev1[0] = _spiFlashData.ManufacturerID1Val;
            dev1[1] = _spiFlashData.Capacity1Val;
            dev1[2] = _spiFlashData.MemoryType1Val;
            jedecIdData.Add(dev0);
            jedecIdData.Add(dev1);

            return jedecIdData;
        }
    }
}
