/*
 * Collects device data through WMI and writes it to three CSV files in a fixed folder. The files
 * hold plug-and-play entities, USB hubs, and the links between USB controllers and the devices on
 * them. GetUSBDeviceList drives all three steps in order and returns only a fixed word, so the
 * files are the only output. Each step queries one WMI class and copies the needed properties into
 * an immutable holder, PnPDeviceInfo or USBHubInfo. A storeDatainFile overload then writes a
 * header and one row per holder. Every write appends, so each call adds another header and another
 * full set of rows to any existing file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.PVT.Detection.Driver.USBDecode;
using Intel.PVT.Common;
using Intel.PVT.Common.VisualTrace;
using System.Management;
using System.IO;



namespace Intel.PVT.Detection
{
    public class USBList
    {
        #region Singleton Code
        static readonly object SyncRoot = new object();
        static USBList _instance = null;

        // Static constructor; guarantees singleton initialization at an appropriate time
        static USBList()
        { }

        private USBList()
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer("Battery"))
            {
                // No initialization reqired
            }
        }

        public static USBList Instance
        {
            get
            {
                // Double-checked locking: the outer check avoids the lock once created, and the
                // inner one stops two threads from each building an instance.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new USBList();
                    }
                }
                return _instance;
            }
        }
        #endregion

        [PvtAttribute("/USBList/GetUSBDeviceList", "Provides List of USB devices")]
        public string GetUSBDeviceList
        {
            // Runs three independent steps in order: plug-and-play, USB hubs, then controller
            // links. An exception in one step stops the later ones. Files already written stay as
            // they are.
            get
            {
                // Get the Plug n Play device list
                List<PnPDeviceInfo> pnplist = GetPnPDevices();

                //store the retrieved Plug n Play device list
                // Content File Location and name
                string filePath = @"C:\BCPD" + Path.DirectorySeparatorChar + @"ecc" + Path.DirectorySeparatorChar + "pnplist.csv";

                // store the Plug n Play list in ecc folder
                storeDatainFile(pnplist, filePath);


                // Get the USB device list
                List<USBHubInfo> usblist = GetUSBDevices();
                // store the USB device list
                // Content File Location and name
                string filePathUsb = @"C:\BCPD" + Path.DirectorySeparatorChar + @"ecc" + Path.DirectorySeparatorChar + "usblist.csv";

                // store the USB device list in ecc folder
                storeDatainFile(usblist, filePathUsb);


                // Get the usb connected devices list
                string filePathUsbControllerDeviceList = @"C:\BCPD" + Path.DirectorySeparatorChar + @"ecc" + Path.DirectorySeparatorChar + "usbdeviceslist.csv";
                // Get the USB Controller Device List
                GetUSBControllerDevices(filePathUsbControllerDeviceList);

                // Returned whenever no step throws, whatever was found. Callers get the data only
                // from the files.
                return "Done";
            }
        }

        /// <summary>
        /// hold the information about all the USB devices.
        /// </summary>
        /// <returns> List of all USB device info </returns>
        private static List<USBHubInfo> GetUSBDevices()
        {
            //Create list to hold the usb device info
            List<USBHubInfo> usbDevices = new List<USBHubInfo>();

            // The searcher is disposed once Get returns. The collection it produced is enumerated
            // afterwards and disposed separately at the end.
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
            {
                collection = searcher.Get();
            }

            // compile the data
            foreach (var device in collection)
            {
                // A property that WMI reports as null is written as "0", so a missing value looks
                // the same as a real zero.
                ushort numberofconfigs= 0;
                ushort numberofports = 0;
                uint usbVersion= 0;

                if (device.GetPropertyValue("NumberOfConfigs") != null)
                {
                    // The boxed WMI value is converted, so any numeric type that fits is accepted,
                    // ushort here and uint for USBVersion.
                    numberofconfigs = Convert.ToUInt16(device.GetPropertyValue("NumberOfConfigs"));
                }

                if (device.GetPropertyValue("NumberOfPorts") != null)
                {
                    numberofports = Convert.ToUInt16(device.GetPropertyValue("NumberOfPorts"));
                }

                if (device.GetPropertyValue("USBVersion") != null)
                {
                    usbVersion = Convert.ToUInt32(device.GetPropertyValue("USBVersion"));
                }
                // The constructor takes PNPDeviceID before Description, while the CSV puts
                // Description first. Keep both orders in mind when changing either one.
                usbDevices.Add(new USBHubInfo(
                     (string)device.GetPropertyValue("DeviceID"),
                     (string)device.GetPropertyValue("PNPDeviceID"),
                     (string)device.GetPropertyValue("Description"),
                     (string)device.GetPropertyValue("Status"),
                     numberofconfigs.ToString(),
                     numberofports.ToString(),
                     usbVersion.ToString() )
                    );
            }

            // housekeeping
            collection.Dispose();

            return usbDevices;
        }


        /// <summary>
        /// Appends the information about all the USB Controller devices to a csv file.
        /// </summary>
        /// <param name="filename">The csv file to append to</param>
        private  void GetUSBControllerDevices(string filename)
        {
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
            {
                collection = searcher.Get();
            }

            // Rows are gathered here and written with one append after the loop. The header is
            // written before it.
            StringBuilder willstore = new StringBuilder();

            // Generate csv format data
            string header = string.Format("{0},{1}{2}", "Antecedent", "Dependent", Environment.NewLine);
            // Store the header

            File.AppendAllText(filename, header.ToString());


            foreach (var device in collection)
            {
                // Antecedent and Dependent are WMI reference paths. They are written through
                // string.Format, which renders a null value as an empty field.
                object Antecedent = device.GetPropertyValue("Antecedent");
                object Dependent = device.GetPropertyValue("Dependent");

                
                // Generate csv format data
                string newLine = string.Format("{0},{1}{2}", Antecedent , Dependent, Environment.NewLine);
                willstore.Append(newLine);
            }

            // housekeeping
            collection.Dispose();

            // Write the data to the file
            File.AppendAllText(filename, willstore.ToString());
        }

        /// <summary>
        /// Writes USB hub rows, with the columns in the order the header lists them.
        /// </summary>
        private void storeDatainFile(List<USBHubInfo> devices, string filename)
        {
            StringBuilder willstore = new StringBuilder();
            string header = string.Format("{0},{1},{2},{3},{4},{5},{6}{7}", "DeviceID", "Description", "PnPDeviceId", "Status", "NumberOfConfigs", "NumberOfPorts", "USBVersion", Environment.NewLine);
            // The header goes to disk first. If building the rows fails afterwards, the file ends
            // with a header and no rows.
            File.AppendAllText(filename, header.ToString());

            foreach (USBHubInfo device in devices)
            {
                // Generate csv format data
                string deviceId = device.DeviceID;
                string description = device.Description;
                string pnpDeviceId = device.PnpDeviceID;
                string status = device.Status;
                string numberofconfigs = device.NumberOfConfigs;
                string numberofports = device.NumberOfPorts;
                string usbVersion = device.USBVersion;


                // Numeric fields are already strings, converted when the holder was built, so they
                // are written unchanged.
                string newLine = string.Format("{0},{1},{2},{3},{4},{5},{6}{7}", deviceId, description, pnpDeviceId, status,numberofconfigs, numberofports,usbVersion, Environment.NewLine);
                willstore.Append(newLine);
            }

            // Write the data to the file
            File.AppendAllText(filename, willstore.ToString());
        }



        /// <summary>
        /// hold the information about all the plug and play based instances like pcie, cardrader, wwan, wifi card reader etc
        /// </summary>
        private static List<PnPDeviceInfo> GetPnPDevices()
        {
            List<PnPDeviceInfo> deviceList = new List<PnPDeviceInfo>();

            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_PnPEntity"))
            {
                collection = searcher.Get();
            }

            // compile the data
            foreach (var device in collection)
            {
                // HardwareID and CompatibleID are string arrays in WMI. A device without them
                // yields null, which becomes an empty field.
                string[] hwids = (string[])device.GetPropertyValue("HardwareID");
                // The IDs are joined with spaces rather than commas, so the whole list stays in
                // one CSV column.
                string hwidsString;
                if (hwids != null)
                    hwidsString = string.Join("         ", hwids);
                else
                    hwidsString = "";

                string[] cids = (string[])device.GetPropertyValue("CompatibleID");
                string cidsString;
                if (cids != null)
                    cidsString = string.Join("         ", cids);
                else
                    cidsString = "";

                // Manufacturer may be null. It is passed on as-is and written as an empty field.
                string manufacturerstring = (string)device.GetPropertyValue("Manufacturer");

                // Argument order here is DeviceID, PNPDeviceID, Description, Service and Status,
                // which differs from the CSV column order written later.
                deviceList.Add(new PnPDeviceInfo(
             (string)device.GetPropertyValue("DeviceID"),
             (string)device.GetPropertyValue("PNPDeviceID"),
             (string)device.GetPropertyValue("Description"),
             (string)device.GetPropertyValue("Service"),
             (string)device.GetPropertyValue("Status"),
             hwidsString,
             cidsString,
             manufacturerstring
            )
        );
            }


            // housekeeping
            collection.Dispose();

            return deviceList;
        }

        /// <summary>
        /// Overload for plug-and-play entities. Like the USB one, it appends one header and then
        /// all rows.
        /// </summary>
        void storeDatainFile (List<PnPDeviceInfo> devices, string filename )
        {
            StringBuilder willstore = new StringBuilder();
            // Generate csv format data
            string header = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}{8}", 
                "DeviceID",
                "Description",
                "PnPDeviceId",
                "Status",
                "Service",
                "HardwareIds",
                "ComaptibleIds",
                "Manufacturer", 
                Environment.NewLine);
            File.AppendAllText(filename, header.ToString());


            foreach (var device in devices)
            {
                // Generate csv format data
                string deviceId = device.DeviceID;
                string description = device.Description;
                string pnpDeviceId = device.PnpDeviceID;
                string status = device.Status;
                string service = device.Service;
                string hwids = device.HardwareIds;
                string cids = device.CompatibleIds;
                string manufacturer = device.Manufacturer;

                // Service is placed after Status here to match the header, even though the
                // constructor takes Service before Status.
                string newLine = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}{8}",
                    deviceId, 
                    description, 
                    pnpDeviceId,
                    status,
                    service,
                    hwids,
                    cids,
                    manufacturer,
                    Environment.NewLine);
                willstore.Append(newLine);
            }

            // Write the data to the file
            File.AppendAllText(filename, willstore.ToString());
        }


    }

    /// <summary>
    /// Immutable holder for one Win32_PnPEntity row. HardwareIds and CompatibleIds are the joined
    /// strings built in GetPnPDevices, not arrays.
    /// </summary>
    public class PnPDeviceInfo
    {
        public PnPDeviceInfo(string deviceID, string pnpDeviceID, string description, string service, string status, string hardwareids, string compatibleids, string manufacturer)
        {
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;
            Service = service;
            Status = status;
            HardwareIds = hardwareids;
            CompatibleIds = compatibleids;
            Manufacturer = manufacturer;
        }

        public string HardwareIds { get; private set; }

        public string CompatibleIds { get; private set; }

        public string Manufacturer { get; private set; }

        public string Status { get; private set; }

        public string Service { get; private set; }

        public string DeviceID { get; private set; }

        public string PnpDeviceID { get; private set; }

        public string Description { get; private set; }
    }

    /// <summary>
    /// Immutable holder for one Win32_USBHub row. The numeric WMI values are stored as strings
    /// already formatted for the CSV.
    /// </summary>
    public class USBHubInfo
    {
        public USBHubInfo(string deviceID, string pnpDeviceID, string description,string status, string numberofconfigs, string numberofports, string usbversion)
        {
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;
            Status = status;
            NumberOfConfigs = numberofconfigs;
            NumberOfPorts = numberofports;
            USBVersion = usbversion;
        }

        public string USBVersion { get; private set; }

        public string NumberOfPorts { get; private set; }

        public string NumberOfConfigs { get; private set; }

        public string Status { get; private set; }

        public string DeviceID { get; private set; }

        public string PnpDeviceID { get; private set; }

        public string Description { get; private set; }
    }

}
