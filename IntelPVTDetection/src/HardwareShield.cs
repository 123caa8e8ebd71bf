/*
 * Validates log files produced by protected-firmware test and dump apps, and fails the platform
 * test on any unexpected content. Each Pvt property reads a log through GetPpamFileContents and
 * passes its text to a public Test method, which can also be called directly with prepared text.
 * The Test methods scan the text with regular expressions that expect uppercase hex digits and
 * CRLF line endings. On failure they log at priority 1 and throw TestFailureException instead of
 * returning false. Apart from the singleton and the two static resource-name lists, the checks
 * share no state, and every property read reopens its log file.
 */
using System;
using System.IO;
using System.Reflection;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Common;
using System.Text.RegularExpressions;
using Intel.PVT.Common.Interfaces;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class HardwareShield
    {
        private static readonly object SyncRoot = new object();
        private static HardwareShield _instance;

        /// <summary>
        /// Category passed to every Logger.Write call, so this component's entries can be filtered
        /// together.
        /// </summary>
        private const string MODULE_NAME = "HardwareShield";
        /// <summary>
        /// When running from the command line, these application names are used as directory names
        /// under the common application data folder; see GetPpamFileContents.
        /// </summary>
        private const string BVT_APP_NAME = "Intel(R) Brand Verification Tool";
        private const string TVT_APP_NAME = "Intel(R) Technology Verification Tool";
        private const string EVT_APP_NAME = "Intel(R) Embedded Verification Tool";
        /// <summary>
        /// Log file names looked up inside the attachments directory. The test-app log feeds most
        /// checks, and the other two feed only the hash comparison.
        /// </summary>
        private const string PPAM_TEST_APP_LOG_NAME = "LogPpamTestApp.txt";
        private const string PPAM_MANIFEST_DUMP_APP_LOG_NAME = "LogPpamManifestDumpApp.txt";
        private const string TXT_DUMP_LOG_APP_NAME = "LogTxtDumpLogApp.txt";

        /// <summary>
        /// Resource names that must appear in the test-app log. Each name is used as a regex
        /// pattern, which works because the names contain only letters and underscores. The Dgr
        /// list adds the IO range, MSR and CPU register entries to the Nr list.
        /// </summary>
        public static string[] ResourcesListNr = new string[]{"PPAM_SCRATCH_RESOURCE",
                                                              "PPAM_PHYS_MEM_RANGE",
                                                              "PPAM_META_PROPERTY_BITMAP",
                                                              "PPAM_RSC_VALID_INDICATOR",
                                                              "PPAM_END_OF_RESOURCES"};

        public static string[] ResourcesListDgr = new string[]{"PPAM_SCRATCH_RESOURCE",
                                                               "PPAM_PHYS_MEM_RANGE",
                                                               "PHYS_IO_RANGE",
                                                               "PHYS_MSR",
                                                               "PHYS_CPU_STATE_SAVE_REG",
                                                               "PHYS_CPU_OTHER_REG",
                                                               "PPAM_META_PROPERTY_BITMAP",
                                                               "PPAM_RSC_VALID_INDICATOR",
                                                               "PPAM_END_OF_RESOURCES"};
        
        private HardwareShield() { }

        /// <summary>
        /// Same double-checked locking as the other singletons: the outer test skips the lock after
        /// creation, and the inner test prevents a second instance.
        /// </summary>
        public static HardwareShield Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new HardwareShield();
                        }
                    }
                }
                return _instance;
            }
        }

        [Pvt("/HardwareShield/PpamLoadedAndRuns", ("Returns output of whether PPAM is loaded and able to run"))]
        public bool PpamLoadedAndRuns
        {
            get
            {
                return TestPpamLoadedAndRuns(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME), Intel.PVT.Detection.CPU.Instance);
            }
        }

        // Method broken out for unit testing
        public bool TestPpamLoadedAndRuns(string ppamFileContents, ICpu cpu)
        {
            // Reused for two searches. After the second assignment it holds the valid-indicator
            // blocks, and the final thread-count comparison uses those, not the GetResource lines.
            MatchCollection matches;

            // Check for correct output of PPAM_GET_RESOURCES_VMCALL; the number of GetResource elements can vary 
            matches = Regex.Matches(ppamFileContents, @"GetResource\[\d+\] - 0x0*([0-9A-F]+)\r\n");
            // Values are captured without leading zeros but keep at least one digit. For example,
            // "GetResource[2] - 0x00000000" captures "0" and passes, while "0x0000001A" captures
            // "1A", parses to 26 and fails. Every entry must be zero.
            if (matches.Count == 0)
            {
                Logger.Write("PPAM_GET_RESOURCES_VMCALL no GetResource values found", MODULE_NAME, 1);
                throw new TestFailureException("PPAM_GET_RESOURCES_VMCALL no GetResource values found");
            }
            foreach (Match match in matches)
            {
                ulong getRsrc = ulong.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
                if (getRsrc != 0x0)
                {
                    string failMessage = string.Format("PPAM_GET_RESOURCES_VMCALL GetResource value is non-zero [0x{0:X}]", getRsrc);
                    Logger.Write(failMessage, MODULE_NAME, 1);
                    throw new TestFailureException(failMessage);
                }
            }

            // Check for correct status (ACTIVE) flag in PPAM_RSC_VALID_INDICATOR
            string rgx = @"PPAM_RSC_VALID_INDICATOR:\r\n"
                       + @"\s*RscType\s*: ([\dA-F]+)\r\n"
                       + @"\s*RscLength\s*: ([\dA-F]+)\r\n"
                       + @"\s*Flags\s*: ([\dA-F]+)\r\n"
                       + @"\s*ApicId\s*: ([\dA-F]+)\r\n";
            // Each match is one four-line block. The groups are RscType, RscLength, Flags and
            // ApicId in that order, so group 3 is Flags.
            matches = Regex.Matches(ppamFileContents, rgx);
            if (matches.Count == 0)
            {
                Logger.Write("No PPAM_RSC_VALID_INDICATOR Flags values found", MODULE_NAME, 1);
                throw new TestFailureException("No PPAM_RSC_VALID_INDICATOR Flags values found");
            }
            foreach (Match match in matches)
            {
                ulong flags = ulong.Parse(match.Groups[3].Value.ToUpper(), System.Globalization.NumberStyles.HexNumber);
                // Bit 0 must be set in every block. For example, Flags 3 passes (3 & 1 = 1) and
                // Flags 2 fails.
                if ((flags & 0x1) != 0x1)
                {
                    Logger.Write("PPAM_RSC_VALID_INDICATOR Flags bit [0] unset", MODULE_NAME, 1);
                    throw new TestFailureException("PPAM_RSC_VALID_INDICATOR Flags bit [0] unset");
                }
            }

            // Check that a PPAM_RSC_VALID_INDICATOR ApicId exists for each thread in each core
            if (matches.Count == (int)cpu.NumberOfThreads)
            {
                // One block is expected per logical processor. A CPU reporting 8 threads needs
                // exactly 8 blocks; 7 or 9 blocks fall through to the mismatch failure below.
                return true;
            }
            else
            {
                string failString = string.Format("Mismatch in logical CPU (thread) count [{0}] and number of ",
                                                  (int)cpu.NumberOfThreads) +
                                    string.Format("corresponding APICID's found in PPAM_RSC_VALID_INDICATOR [{0}]",
                                                  matches.Count);
                Logger.Write(failString, MODULE_NAME, 1);
                throw new TestFailureException(failString);
            }
        }

        [Pvt("/HardwareShield/PpamPhysicalResourcesIdentified", ("Returns true if CapabilityPhysicalResourceBitmap is set to 0x1"))]
        public ulong CapabilityPhysicalResourceBitmapCorrect
        {
            get
            {
                return TestCapabilityPhysicalResourceBitmap(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME));
            }
        }

        // Method broken out for unit testing
        public ulong TestCapabilityPhysicalResourceBitmap(string ppamFileContents)
        {
            // Only the first occurrence is used. The dash is optional and the leading zeros stay
            // in the group, so "CapabilityPhysicalResourceBitmap - 0x00000001" parses to 1. The
            // raw value is returned for the caller to compare.
            Match match = Regex.Match(ppamFileContents, @"CapabilityPhysicalResourceBitmap\s*-?\s*0x(0*[0-9A-F]+)");
            if (!match.Success)
            {
                Logger.Write("CapabilityPhysicalResourceBitmap not found", MODULE_NAME, 1);
                throw new TestFailureException("CapabilityPhysicalResourceBitmap not found");
            }
            return ulong.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
        }

        [Pvt("/HardwareShield/PpamResourcesDefined", ("Returns true if PPAM_RSC_VALID_INDICATOR RscType is 0x1 and RscLength is 0x10"))]
        public bool PpamResourcesDefined
        {
            get
            {
                return TestPpamResourcesDefined(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME));
            }
        }

        // Method broken out for unit testing
        public bool TestPpamResourcesDefined(string ppamFileContents)
        {
            string rgx = @"PPAM_RSC_VALID_INDICATOR:\r\n"
                       + @"\s*RscType\s*: ([\dA-F]+)\r\n"
                       + @"\s*RscLength\s*: ([\dA-F]+)\r\n"
                       + @"\s*Flags\s*: ([\dA-F]+)\r\n"
                       + @"\s*ApicId\s*: ([\dA-F]+)\r\n";
            // Uses the same four-line block pattern as TestPpamLoadedAndRuns. Every block must
            // pass, not just the first.
            MatchCollection matches = Regex.Matches(ppamFileContents, rgx);
            if (matches.Count == 0)
            {
                Logger.Write("No PPAM_RSC_VALID_INDICATOR RscType and RscLength values found", MODULE_NAME, 1);
                throw new TestFailureException("No PPAM_RSC_VALID_INDICATOR RscType and RscLength values found");
            }
            foreach (Match match in matches)
            {
                ulong rscType = ulong.Parse(match.Groups[1].Value.ToUpper(), System.Globalization.NumberStyles.HexNumber);
                ulong rscLength = ulong.Parse(match.Groups[2].Value.ToUpper(), System.Globalization.NumberStyles.HexNumber);
                // RscType must be 1 and RscLength must be 0x10 (16). A block with RscLength 10
                // passes; one with 0C fails, and the message reports both values in hex.
                if (rscType != 0x1 || rscLength != 0x10)
                {
                    string failMessage = string.Format("PPAM_RSC_VALID_INDICATOR Invalid value for RscType [0x{0:X}] or RscLength [0x{1:X}]",
                                                       rscType,
                                                       rscLength);
                    Logger.Write(failMessage, MODULE_NAME, 1);
                    throw new TestFailureException(failMessage);
                }
            }
            return true;
        }

        [Pvt("/HardwareShield/PpamMetaPropertiesAsserted", ("Returns true if PPAM meta properties are asserted correctly"))]
        public bool PpamMetaPropertiesAsserted
        {
            get
            {
                return TestPpamMetaPropertiesAsserted(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME));
            }
        }

        // Method broken out for unit testing
        public bool TestPpamMetaPropertiesAsserted(string ppamFileContents)
        {
            // Regex.Match takes only the first occurrence of each pattern, so any later bitmap
            // lines or property blocks in the log are ignored.
            Match capPpamMetaResBitmapMatch = Regex.Match(ppamFileContents, @"CapabilityMetaResourceBitmap\s*-?\s*0x(0*[\dA-F]+)");
            string rgx = @"PPAM_META_PROPERTY_BITMAP:\r\n"
                       + @"\s*RscType\s*: ([\dA-F]+)\r\n"
                       + @"\s*RscLength\s*: ([\dA-F]+)\r\n"
                       + @"\s*Properties\s*: ([\dA-F]+)\r\n";
            Match match = Regex.Match(ppamFileContents, rgx);
            // If either value is missing, the test fails before any parsing is attempted.
            if (!capPpamMetaResBitmapMatch.Success || !match.Success)
            {
                Logger.Write("CapabilityMetaResourceBitmap value or PPAM_META_PROPERTY_BITMAP Properties value not found", MODULE_NAME, 1);
                throw new TestFailureException("CapabilityMetaResourceBitmap value or PPAM_META_PROPERTY_BITMAP Properties value not found");
            }
            ulong capabilityMetaResourceBitmap = ulong.Parse(capPpamMetaResBitmapMatch.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
            ulong properties = ulong.Parse(match.Groups[3].Value, System.Globalization.NumberStyles.HexNumber);
            // The values are compared as numbers, so leading zeros don't matter: 0x00000003 equals
            // a Properties value of 3.
            if (capabilityMetaResourceBitmap == properties) return true;
            string failMessage = string.Format("Mismatch in CapabilityMetaResourceBitmap value [0x{0:X}] ", capabilityMetaResourceBitmap) +
                                 string.Format("and PPAM_META_PROPERTY_BITMAP Properties value [0x{0:X}]", properties);
            Logger.Write(failMessage, MODULE_NAME, 1);
            throw new TestFailureException(failMessage);
        }

        [Pvt("/HardwareShield/PpamMemoryRangeAttributesSet", ("Returns true if PPAM memory range attributes are correctly set"))]
        public bool PpamMemoryRangeAttributesSet
        {
            get
            {
                return TestPpamMemoryRangeAttributesSet(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME));
            }
        }

        // Method broken out for unit testing
        public bool TestPpamMemoryRangeAttributesSet(string ppamFileContents)
        {
            // Matches any RWXAttributes line anywhere in the file and takes the rest of that line,
            // up to the CRLF, as the value.
            MatchCollection matches = Regex.Matches(ppamFileContents, @"RWXAttributes\s*: (.*)\r\n");
            if (matches.Count == 0)
            {
                Logger.Write("PPAM_PHYS_MEM_RANGE no RWXAttributes values found", MODULE_NAME, 1);
                throw new TestFailureException("PPAM_PHYS_MEM_RANGE no RWXAttributes values found");
            }
            foreach (Match match in matches)
            {
                string rwxAttributes = match.Groups[1].Value;
                ulong rwxAttributesUlong;
                try
                {
                    // NumberStyles.HexNumber allows surrounding whitespace but no 0x prefix, so
                    // the text must be bare hex digits. Anything else raises FormatException,
                    // which is reported as an unrecognized value.
                    rwxAttributesUlong = ulong.Parse(rwxAttributes, System.Globalization.NumberStyles.HexNumber);
                }
                catch (FormatException)
                {
                    string failMessage = string.Format("PPAM_PHYS_MEM_RANGE RWXAttributes contains unrecognized value [{0}]",
                                                       rwxAttributes);
                    Logger.Write(failMessage, MODULE_NAME, 1);
                    throw new TestFailureException(failMessage);
                }
                // A value of 7 has all three low bits set, and that value fails. Any other parsed
                // value, such as 3 or 5, is accepted.
                if (rwxAttributesUlong == 0x00000007)
                {
                    Logger.Write("PPAM_PHYS_MEM_RANGE RWXAttributes value equal to 0x00000007", MODULE_NAME, 1);
                    throw new TestFailureException("PPAM_PHYS_MEM_RANGE RWXAttributes value equal to 0x00000007");
                }
            }
            return true;
        }

        [Pvt("/HardwareShield/PpamHashesMatch", ("Returns true if PPAM hash matches PpamManifest hash"))]
        public bool PpamHashesMatch
        {
            get
            {
                return TestPpamHashesMatch(GetPpamFileContents(PPAM_MANIFEST_DUMP_APP_LOG_NAME), GetPpamFileContents(TXT_DUMP_LOG_APP_NAME));
            }
        }

        // Method broken out for unit testing
        public bool TestPpamHashesMatch(string ppamManifestDumpFileContents, string txtDumpLogAppFileContents)
        {
            // Manifest lines look like PPAM_SHA256 or PPAM_SM3_256, optionally followed by a
            // colon. Group 2 keeps the hash text, leading zeros included, for the text comparison
            // later.
            MatchCollection ppamManifestHashes;
            // Check for correct output of PPAM_SHAxxx
            string rgx = @"PPAM_(SHA|SM3_)\d+\s*:?\s*(0*[\dA-F]+)";
            ppamManifestHashes = Regex.Matches(ppamManifestDumpFileContents, rgx);
            if (ppamManifestHashes.Count == 0)
            {
                Logger.Write("Hash value not found in PPAM Manifest log", MODULE_NAME, 1);
                throw new TestFailureException("Hash value not found in PPAM Manifest log");
            }
            string ppamManifestHash = "";
            // All-zero entries are ignored, so algorithms that are listed but unset don't count,
            // and exactly one non-zero hash must remain. For example, a zero SHA1 entry and a
            // non-zero SHA256 entry select the SHA256 value, while two non-zero entries fail.
            foreach (Match match in ppamManifestHashes)
            {
                string currentHash = match.Groups[2].Value;
                if (currentHash.TrimStart('0').Length != 0)
                {
                    if (ppamManifestHash != "")
                    {
                        Logger.Write("More than one hash value found in PPAM Manifest log", MODULE_NAME, 1);
                        throw new TestFailureException("More than one hash value found in PPAM Manifest log");
                    }
                    ppamManifestHash = currentHash;
                }
            }
            if (ppamManifestHash == "")
            {
                Logger.Write("No hash value is set in PPAM Manifest log", MODULE_NAME, 1);
                throw new TestFailureException("No hash value is set in PPAM Manifest log");
            }

            // The block must be the PCR 17 event of type 0x40E. The repeated inner group takes one
            // HashAlgo/Digest pair per iteration, and its trailing whitespace pattern absorbs the
            // indentation before the next pair.
            Match txtLogBlockMatch;
            // Check for correct output of txt dump app log
            rgx = @"PCRIndex\s*-? 17\r\n"
                + @"\s*EventType\s*-? 0x0*40E \(STM_HASH\)\r\n"
                + @"\s*DigestCount\s*:? 0x0*[\dA-F]+\r\n"
                + @"\s*(HashAlgo\s*:? 0x0*[\dA-F]+\r\n"
                + @"\s*Digest\(\d\)\s*:? ([\dA-F]+)\r\n"
                + @"\s*)+";
            // Regex.Match returns only the first such block in the TXT dump log, so later PCR 17
            // events are never examined.
            txtLogBlockMatch = Regex.Match(txtDumpLogAppFileContents, rgx);
            if (!txtLogBlockMatch.Success)
            {
                Logger.Write("Hash value not found in TXTdump log", MODULE_NAME, 1);
                throw new TestFailureException("Hash value not found in TXTdump log");
            }
            string txtLogHash = "";
            // Groups[2].Captures holds every Digest value from the repeated group, not only the
            // last one. Zero digests are skipped, and the first non-zero digest whose text equals
            // the manifest hash returns true. The comparison is on the text, so leading zeros and
            // length must agree as well.
            foreach (Capture currentDigest in txtLogBlockMatch.Groups[2].Captures)
            {
                if (currentDigest.Value.TrimStart('0').Length != 0)
                {
                    txtLogHash = currentDigest.Value;
                    if (txtLogHash == ppamManifestHash)
                    {
                        return true;
                    }
                }
            }
            // Reaching here with no hash recorded means every digest was all zeros. Otherwise at
            // least one non-zero digest existed and none matched the manifest.
            if (txtLogHash == "")
            {
                Logger.Write("Hash value is not set in TXTdump log", MODULE_NAME, 1);
                throw new TestFailureException("Hash value is not set in TXTdump log");
            }

            Logger.Write("Hash values found in PPAM Manifest log and TXTdump log do not match", MODULE_NAME, 1);
            throw new TestFailureException("Hash values found in PPAM Manifest log and TXTdump log do not match");
        }

        [Pvt("/HardwareShield/PpamAllResourcesReportedNr", ("Returns true if all expected resources are listed under PPAM_GET_RESOURCES_VMCALL in PPAM Test App log"))]
        public bool PpamAllResourcesReportedNr
        {
            get
            {
                return TestPpamAllResourcesReported(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME), ResourcesListNr);
            }
        }

        [Pvt("/HardwareShield/PpamAllResourcesReportedDgr", ("Returns true if all expected resources are listed under PPAM_GET_RESOURCES_VMCALL in PPAM Test App log"))]
        public bool PpamAllResourcesReportedDgr
        {
            get
            {
                return TestPpamAllResourcesReported(GetPpamFileContents(PPAM_TEST_APP_LOG_NAME), ResourcesListDgr);
            }
        }

        // Method broken out for unit testing
        public bool TestPpamAllResourcesReported(string ppamTestAppFileContents, string[] resourcesToFind)
        {
            // Stops at the first missing name, and an empty list returns true. A name counts as
            // found anywhere in the text, not only under the resources section.
            foreach (string resource in resourcesToFind)
            {
                Match match = Regex.Match(ppamTestAppFileContents, resource);
                if (!match.Success)
                {
                    string failString = string.Format("Expected resource missing from PPAM_GET_RESOURCES_VMCALL [{0}]", resource);
                    Logger.Write(failString, MODULE_NAME, 1);
                    throw new TestFailureException(failString);
                }
            }
            return true;
        }

        // Get run directory based on whether being run from the OQM Tool or stand-alone directly from logtool
        // Note: The PpamHashesMatch method is dependent on this working correctly
        private string GetPpamFileContents(string fileName = PPAM_TEST_APP_LOG_NAME)
        {
            // The process module name decides where the logs live. A name containing OQMTool
            // selects the Attachments folder beside this assembly; any other name, or none at all,
            // selects the per-application folder under the common application data path.
            string currentProcess = Process.GetCurrentProcess().MainModule?.ModuleName;
            string rootDirectory;
            string currentExecDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // An empty assembly directory fails before either branch, because the first branch
            // builds on it and the second branch tests it.
            if (string.IsNullOrEmpty(currentExecDirectory))
            {
                Logger.Write("Found null or empty working directory", MODULE_NAME, 1);
                throw new TestFailureException("Found null or empty working directory");
            }
            if (!string.IsNullOrEmpty(currentProcess) && (currentProcess.Contains("OQMTool") || currentProcess == ""))
            {
                // Run as part of OQM Tool
                rootDirectory = Path.Combine(currentExecDirectory, "Attachments");
            }
            else
            {
                // Run from command line
                string commonAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string appName;
                string appNamePartial = "";
                // The assembly's directory path is checked for BVT, TVT and EVT in that order, so
                // a path containing more than one takes the first, and a path containing none
                // fails below. For example, an assembly under a BVT\bin folder reads from the
                // common application data folder, then Intel, then Intel(R) Brand Verification
                // Tool, then Attachments.
                if (currentExecDirectory.Contains("BVT"))
                {
                    appNamePartial = BVT_APP_NAME;
                }
                else if (currentExecDirectory.Contains("TVT"))
                {
                    appNamePartial = TVT_APP_NAME;
                }
                else if (currentExecDirectory.Contains("EVT"))
                {
                    appNamePartial = EVT_APP_NAME;
                }
                if (string.IsNullOrEmpty(appNamePartial))
                {
                    Logger.Write("Found null or empty app name", MODULE_NAME, 1);
                    throw new TestFailureException("Found null or empty app name");
                }
                appName = appNamePartial;
                rootDirectory = Path.Combine(commonAppData, "Intel", appName, "Attachments");
            }
            // A missing directory or file is logged at priority 2, unlike the priority 1 used for
            // content failures.
            if (!Directory.Exists(rootDirectory))
            {
                Logger.Write("Attachment directory not present", MODULE_NAME, 2);
                throw new TestFailureException("Attachment directory not present");
            }
            string fileToRead = Path.Combine(rootDirectory, fileName);
            if (!File.Exists(fileToRead))
            {
                string failMessage = string.Format("Log file [{0}] not present in attachments directory", fileName);
                Logger.Write(failMessage, MODULE_NAME, 2);
                throw new TestFailureException(failMessage);
            }

            string fileContents;
            // Read the whole file in one shot
            using (var reader = new StreamReader(fileToRead))
            {
                // The whole file is read into memory because the multi-line patterns need the full
                // text with its CRLF line endings intact.
                fileContents = reader.ReadToEnd();
            }
            // An empty file fails here, so the Test methods never receive empty text when called
            // through the properties.
            if (String.IsNullOrEmpty(fileContents))
            {
                string failMessage = string.Format("Attachment file null or empty [{0}]", fileName);
                Logger.Write(failMessage, MODULE_NAME, 2);
                throw new TestFailureException(failMessage);
            }
            return fileContents;
        }
    }
}
