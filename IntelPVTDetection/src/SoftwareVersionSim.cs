/*
 * Serves recorded software version entries to the detection code, and reads the machine when the
 * recording lacks an entry. Each getter looks up the entries whose Description equals a key
 * constant from SoftwareVersionHw and uses the first match. When there is no match, it passes the
 * call to a SoftwareVersionHw instance. If a matched entry has a null or empty Version, the getter
 * rewrites it to an empty string in the shared list before returning it, so later calls see the
 * changed entry. The Wi-Fi presence check is the only lookup with no hardware fallback.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    public class SoftwareVersionSim : ISoftwareVersion
    {
        private readonly List<SoftwareVersion> _softwareVersionList;
        /// <summary>
        /// Created even when every lookup is served from the recording; it is only called for keys
        /// absent from the list.
        /// </summary>
        private readonly SoftwareVersionHw _softwareVersionHw = new SoftwareVersionHw();

        /// <summary>
        /// The list is held by reference, so the Version rewrites made by the getters land in the
        /// caller's list.
        /// </summary>
        public SoftwareVersionSim(List<SoftwareVersion> softwareVersionList)
        {
            _softwareVersionList = softwareVersionList;
        }

        /// <summary>
        /// Returns false both when no Wi-Fi driver entry is recorded and when the first such entry
        /// has a null or empty version; the hardware is never read here.
        /// </summary>
        public bool IsWifiPresentAndEnabled()
        {
            var lanDriverListing =
                _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.IntelWifiDriverVersion);
            if (lanDriverListing.Count == 0)
            {
                return false;
            }
            // With duplicate entries only the first counts: versions "" then "x" under the same
            // description yield false.
            return !string.IsNullOrEmpty((string)lanDriverListing[0].Version);
        }

        public SoftwareVersion GetIntelWifiDriverVersion()
        {
            var lanDriverListing =
                _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.IntelWifiDriverVersion);
            if (lanDriverListing.Count == 0)
            {
                return _softwareVersionHw.GetIntelWifiDriverVersion();
            }
            // Normalizing null to empty means callers never get a null Version from a recorded
            // entry; this changes the stored object itself.
            if (string.IsNullOrEmpty((string)lanDriverListing[0].Version))
            {
                lanDriverListing[0].Version = string.Empty;
            }
            return lanDriverListing[0];
        }

        public SoftwareVersion GetIntelGraphicsDriverVersion()
        {
            var graphicsDriverListing =
                _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.IntelGraphicsDriverVersion);
            if (graphicsDriverListing.Count == 0)
            {
                return _softwareVersionHw.GetIntelGraphicsDriverVersion();
            }
            if (string.IsNullOrEmpty((string)graphicsDriverListing[0].Version))
            {
                graphicsDriverListing[0].Version = string.Empty;
            }
            return graphicsDriverListing[0];
        }

        public SoftwareVersion GetWirelessDeviceDriverVersion()
        {
            var wirelessDeviceDriverVersionList =
                _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.WirelessDeviceDriverVersion);
            if (wirelessDeviceDriverVersionList.Count == 0)
            {
                return _softwareVersionHw.GetWirelessDeviceDriverVersion();
            }
            if (string.IsNullOrEmpty((string) wirelessDeviceDriverVersionList[0].Version))
            {
                wirelessDeviceDriverVersionList[0].Version = string.Empty;
            }
            return wirelessDeviceDriverVersionList[0];
        }

        public SoftwareVersion GetOsVersion()
        {
            var osVersionListing = _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.OsVersionString);
            if (osVersionListing.Count == 0)
            {
                return _softwareVersionHw.GetOsVersion();
            }
            if (string.IsNullOrEmpty((string) osVersionListing[0].Version))
            {
                osVersionListing[0].Version = string.Empty;
            }
            return osVersionListing[0];
        }

        public SoftwareVersion GetOsBuildVersion()
        {
            var osBuildVersionListing = _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.OsBuildVersion);
            if(osBuildVersionListing.Count == 0)
            {
                return _softwareVersionHw.GetOsBuildVersion();
            }
            if(string.IsNullOrEmpty((string)osBuildVersionListing[0].Version))
            {
                osBuildVersionListing[0].Version = string.Empty;
            }
            return osBuildVersionListing[0];         
        }

        public SoftwareVersion GetOsServicePackVersion()
        {
            var osServicePackVersionListing = _softwareVersionList.FindAll(p => p.Description == SoftwareVersionHw.OsServicePackVersion);
            if (osServicePackVersionListing.Count == 0)
            {
                return _softwareVersionHw.GetOsServicePackVersion();
            }
            if (string.IsNullOrEmpty((string)osServicePackVersionListing[0].Version))
            {
                osServicePackVersionListing[0].Version = string.Empty;
            }
            return osServicePackVersionListing[0];        
        }
    }
}
