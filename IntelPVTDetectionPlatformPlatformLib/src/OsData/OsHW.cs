/*
 * Collects operating system facts for reporting: the machine name, the OS caption and architecture
 * from WMI's Win32_OperatingSystem class, and the current culture name. Every getter logs any
 * exception at error level and returns null. So null means failure, while an empty string from the
 * WMI getters means no instance supplied the property. OsInfo holds the same four values as XML
 * attributes.
 */
using System;
using System.Globalization;
using System.Management;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.OsData
{
    public class OsHW : IOsApi
    {
        public static readonly string OsName = "OsName";
        public static readonly string OsLanguage = "OsLanguage";
        public static readonly string OsBitSize = "OsBitSize";

        private const string CIMV2_NAMESPACE = @"root\cimv2";

        private const string THIS_MODULE = "OsHW.CS";
        /// <summary>
        /// Set as a side effect of GetOsLanguage; it stays null until that method has run.
        /// </summary>
        public string language;

        /// <summary>
        /// Runs the query in the given WMI namespace and returns the result collection, which
        /// callers enumerate to read properties by name.
        /// </summary>
        private ManagementObjectCollection GetWMIMgmtObject(String wmiNamespace, SelectQuery query)
        {
            ManagementObjectCollection coll;

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(wmiNamespace), query))
            {
                coll = searcher.Get();
            }

            return coll;
        }

        /// <summary>
        /// Returns the computer name.
        /// </summary>
        public string GetComputerName()
        {
            try
            {
                return Environment.MachineName;
            }
            catch (System.Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("An error occurred while getting comuter name: " + ex.Message, THIS_MODULE, (int)Common.LogLevel.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Gets the computer operating system name
        /// </summary>
        public string GetOsName()
        {
            try
            {
                var osCaption = String.Empty;
                SelectQuery query1 = new SelectQuery("Win32_OperatingSystem");
                // Every returned instance is visited, so if several report a Caption the last
                // non-null one wins.
                using (ManagementObjectCollection coll = GetWMIMgmtObject(CIMV2_NAMESPACE, query1))
                {
                    foreach (ManagementObject os in coll)
                    {
                        using (os)
                        {
                            if (os.Properties["Caption"].Value != null)
                            {
                                osCaption = os.Properties["Caption"].Value.ToString();
                            }
                        }
                    }
                }

                return osCaption;
            }
            catch (System.Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("An error occurred while getting OS info: " + ex.Message, THIS_MODULE, (int)Common.LogLevel.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Gets the OS Language.
        /// </summary>
        public string GetOsLanguage()
        {
            try
            {
                // Name is the calling thread's culture in language-region form, for example
                // "en-US". It follows the thread's culture and is not read from WMI.
                language = CultureInfo.CurrentCulture.Name;
                return language;
            }
            catch (System.Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("An error occurred while getting OS info: " + ex.Message, THIS_MODULE, (int)Common.LogLevel.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Gets the OS Architecture.
        /// </summary>
        public string GetOsBitSize()
        {
            try
            {
                var osBitSize = string.Empty;
                SelectQuery query1 = new SelectQuery("Win32_OperatingSystem");
                using (ManagementObjectCollection coll = GetWMIMgmtObject(CIMV2_NAMESPACE, query1))
                {
                    foreach (ManagementObject os in coll)
                    {
                        using (os)
                        {
                            if (os.Properties["OSArchitecture"].Value != null)
                            {
                                osBitSize = os.Properties["OSArchitecture"].Value.ToString();

                                // EndsWith here ignores case, so values such as "64-bit" or "64 Bit" are
                                // kept unchanged.
                                if (!osBitSize.EndsWith("bit", true, CultureInfo.CurrentCulture))
                                {
                                    // Any other value is rebuilt from its first two characters, so "32
                                    // bits" becomes "32-bit". A value shorter than two characters throws
                                    // here, and the method returns null.
                                    osBitSize = string.Format("{0}-bit", os.Properties["OSArchitecture"].Value.ToString().Substring(0, 2));
                                }
                            }
                        }
                    }
                }
                return osBitSize;
            }
            catch (System.Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("An error occurred while getting OS info: " + ex.Message, THIS_MODULE, (int)Common.LogLevel.ERROR);
                return null;
            }
        }
    }

    public class OsInfo
    {
        /// <summary>
        /// Serialized names come from these attributes, not the property names; for example, OSName
        /// is written as OsName.
        /// </summary>
        [XmlAttribute(AttributeName = "ComputerName")]
        public string ComputerName { get; set; }
        [XmlAttribute(AttributeName = "OsName")]
        public string OSName { get; set; }
        [XmlAttribute(AttributeName = "OSLanguage")]
        public string OSLanguage { get; set; }
        [XmlAttribute(AttributeName = "OSBitSize")]
        public string OSBitSize { get; set; }
    }
}
