/*
 * The class of the detection resources (Resources.resx beside this file, embedded as
 * Intel.PVT.Detection.Properties.Resources), in the shape the resource designer generates. The two
 * strings are the PCI name tables PCIDevice loads: VendorIdMapping (Resources/VendorIdMapping.csv,
 * lines "id,name") and PCIDeviceIDMapping (Resources/PCIDeviceIDMapping.csv, a header line and
 * then "device h,vendor h,revision,class,name,SKU,platform" rows). The files keep Windows line ends,
 * which PCIDevice splits on.
 */
using System.Globalization;
using System.Resources;

namespace Intel.PVT.Detection.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Intel.PVT.Detection.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// PCI device names of vendor 8086h, one "device h,vendor h,revision,class,name,SKU,platform"
        /// row per device after a header line.
        /// </summary>
        internal static string PCIDeviceIDMapping
        {
            get { return ResourceManager.GetString("PCIDeviceIDMapping", resourceCulture); }
        }

        /// <summary>
        /// PCI vendor names, one "id,name" line per vendor.
        /// </summary>
        internal static string VendorIdMapping
        {
            get { return ResourceManager.GetString("VendorIdMapping", resourceCulture); }
        }
    }
}
