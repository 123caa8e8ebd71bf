/*
 * Takes a system fingerprint through the detection code: the SMBIOS tables (system, baseboard,
 * BIOS), CPUID (processor vendor, brand string, signature) and the operating system data, read
 * through DetectionEngine's interfaces as the detection classes read them. With SimulatorFilename
 * set the interfaces are those of the simulation file, and the fingerprint names the file;
 * otherwise they are the machine's own. A value that cannot be read is recorded as "Not
 * available", never guessed.
 */
using System;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Chuck;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.ApplicationModel.SystemFingerprint
{
    public class SystemFingerprintFactory
    {
        private const string THIS_MODULE = "SystemFingerprintFactory";
        private const string NOT_AVAILABLE = "Not available";

        // SMBIOS structure types, and the offsets of the string numbers in them
        private const uint BIOS_INFORMATION = 0;
        private const uint SYSTEM_INFORMATION = 1;
        private const uint BASEBOARD_INFORMATION = 2;
        private const int TABLE_LENGTH_OFFSET = 0x1;
        private const int TYPE0_BIOS_VENDOR = 0x4;
        private const int TYPE0_BIOS_VERSION = 0x5;
        private const int TYPE0_RELEASE = 0x8;
        private const int TYPE1_MANUFACTURER = 0x4;
        private const int TYPE1_PRODUCT_NAME = 0x5;
        private const int TYPE1_VERSION = 0x6;
        private const int TYPE2_MANUFACTURER = 0x4;
        private const int TYPE2_PRODUCT = 0x5;

        /// <summary>
        /// The simulation file the wizard runs on, or null on the machine itself.
        /// </summary>
        public static string SimulatorFilename { get; set; }

        /// <summary>
        /// Takes a fingerprint named name. Returns null when the simulation file cannot be loaded.
        /// </summary>
        public SystemFingerprintInfo Create(string name)
        {
            using (new Tracer(THIS_MODULE))
            {
                string simulationFile = SimulatorFilename;
                try
                {
                    if (string.IsNullOrEmpty(simulationFile))
                    {
                        DetectionEngine.InitializeInterfaces(true);
                    }
                    else
                    {
                        DetectionEngine.InitializeInterfaces(simulationFile);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("Unable to set up the detection interfaces: " + e.Message, THIS_MODULE, 1);
                    if (!string.IsNullOrEmpty(simulationFile))
                    {
                        return null;
                    }
                    // On the machine, what the interfaces set up so far can read is still read.
                }

                var fingerprint = new SystemFingerprintInfo
                    {
                        Name = name,
                        CreationDate = DateTime.Now,
                        SimulationFile = string.IsNullOrEmpty(simulationFile) ? null : simulationFile
                    };
                Add(fingerprint, "System", "Manufacturer", () => SmbiosString(SYSTEM_INFORMATION, TYPE1_MANUFACTURER));
                Add(fingerprint, "System", "Product Name", () => SmbiosString(SYSTEM_INFORMATION, TYPE1_PRODUCT_NAME));
                Add(fingerprint, "System", "Version", () => SmbiosString(SYSTEM_INFORMATION, TYPE1_VERSION));
                Add(fingerprint, "Baseboard", "Manufacturer", () => SmbiosString(BASEBOARD_INFORMATION, TYPE2_MANUFACTURER));
                Add(fingerprint, "Baseboard", "Product", () => SmbiosString(BASEBOARD_INFORMATION, TYPE2_PRODUCT));
                Add(fingerprint, "BIOS", "Vendor", () => SmbiosString(BIOS_INFORMATION, TYPE0_BIOS_VENDOR));
                Add(fingerprint, "BIOS", "Version", () => SmbiosString(BIOS_INFORMATION, TYPE0_BIOS_VERSION));
                Add(fingerprint, "BIOS", "Release Date", () => SmbiosString(BIOS_INFORMATION, TYPE0_RELEASE));
                Add(fingerprint, "BIOS", "SMBIOS Version", () => string.Format(PvtConstants.AppCulture, "{0}.{1}",
                    DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion(), DetectionEngine.SmbiosApi.GetSMBIOSMinorVersion()));
                Add(fingerprint, "Processor", "Vendor", ProcessorVendor);
                Add(fingerprint, "Processor", "Brand String", ProcessorBrandString);
                Add(fingerprint, "Processor", "Signature", () =>
                    DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Type).A.ToString("X", PvtConstants.AppCulture));
                Add(fingerprint, "Operating System", "Name", () => DetectionEngine.OsInfoApi.GetOsName());
                Add(fingerprint, "Operating System", "Language", () => DetectionEngine.OsInfoApi.GetOsLanguage());
                Add(fingerprint, "Operating System", "Bit Size", () => DetectionEngine.OsInfoApi.GetOsBitSize());
                return fingerprint;
            }
        }

        /// <summary>
        /// Reads one value; one that cannot be read is logged and recorded as not available.
        /// </summary>
        private static void Add(SystemFingerprintInfo fingerprint, string category, string name, Func<string> read)
        {
            string value;
            try
            {
                value = read();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} {1} not read: {2}", category, name, e.Message), THIS_MODULE, 2);
                value = NOT_AVAILABLE;
            }
            fingerprint.Items.Add(new SystemFingerprintItem { Category = category, Name = name, Value = value });
        }

        /// <summary>
        /// A string of the first SMBIOS structure of a type: the byte at offset gives its number
        /// in the strings that follow the structure's formatted area (as long as its byte 1 says).
        /// </summary>
        private static string SmbiosString(uint tableType, int offset)
        {
            int stringStart = DetectionEngine.SmbiosApi.GetTableByte(tableType, 0, TABLE_LENGTH_OFFSET);
            int stringNumber = DetectionEngine.SmbiosApi.GetTableByte(tableType, 0, offset);
            return DetectionEngine.SmbiosApi.GetTableString(tableType, 0, stringStart, stringNumber) ?? string.Empty;
        }

        /// <summary>
        /// The vendor string, which CPUID leaf 0 spells across EBX, EDX and ECX.
        /// </summary>
        private static string ProcessorVendor()
        {
            string leaf0 = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.ZeroCall).ToString();
            return leaf0.Substring(4, 4) + leaf0.Substring(12, 4) + leaf0.Substring(8, 4);
        }

        /// <summary>
        /// The 48 characters of leaves 0x80000002 to 0x80000004, without their padding.
        /// </summary>
        private static string ProcessorBrandString()
        {
            if (DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.UnlockedCall).A < (uint)CpuQueryType.BrandStringPart3)
            {
                throw new DetectionException("Brand String not supported by this CPU");
            }
            string brand = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.BrandStringPart1).ToString() +
                           DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.BrandStringPart2).ToString() +
                           DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.BrandStringPart3).ToString();
            return brand.TrimEnd('\0').Trim();
        }
    }
}
