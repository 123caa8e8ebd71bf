/*
 * Reports on the first and second battery using two WMI classes in the root\WMI namespace: static
 * data for names and design capacity, and a class for full-charge capacity. GetBatteryInfo runs
 * both queries and pairs their results by position into private records, dividing both capacities
 * by 1000. Each public getter reruns the whole query and picks its battery by index. Any failure
 * becomes a "False" report with zero capacities, so callers never see an exception.
 */
using System.Collections.Generic;
using System.Management;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class BatteryInfoHw : IBatteryInfo
    {
        private const string WMI_NAMESPACE = @"root\WMI";
        private const string THIS_MODULE = "BatteryInfoHw.CS";

        /// <summary>
        /// Uses the first record; with no battery, the report says "False" with capacities of "0"
        /// and empty names.
        /// </summary>
        public BatteryInfo GetBatteryOneData()
        {
            try
            {
                decimal batteryCapacity = 0;
                decimal batteryFullChargeCapacity = 0;

                List<BatteryInfoStruct> batteryInfoStructList = GetBatteryInfo();

                if (batteryInfoStructList.Count != 0)
                {
                    BatteryInfoStruct batteryInfoStruct = batteryInfoStructList[0];
                    batteryCapacity = batteryInfoStruct.BatteryCapacity;
                    batteryFullChargeCapacity = batteryInfoStruct.BatteryFullChargeCapacity;
                    // Capacities become text through System.Convert.ToString, which uses the
                    // current culture, so 45.5 may read as "45,5" on some systems.
                    return new BatteryInfo("True", BatteryOneDataName, System.Convert.ToString(batteryCapacity), batteryInfoStruct.BatteryManufacturer, batteryInfoStruct.BatteryName, System.Convert.ToString(batteryFullChargeCapacity));
                }

                return new BatteryInfo("False", BatteryOneDataName, System.Convert.ToString(batteryCapacity), string.Empty, string.Empty, System.Convert.ToString(batteryFullChargeCapacity));
            }
            catch(System.Exception)
            {
                // Any failure, including the DetectionException from GetBatteryInfo, gives the
                // same report as having no battery.
                return new BatteryInfo("False", BatteryOneDataName, "0", string.Empty, string.Empty, "0");
            }
        }

        public BatteryInfo GetBatteryTwoData()
        {
            try
            {
                decimal batteryCapacity = 0;
                decimal batteryFullChargeCapacity = 0;

                List<BatteryInfoStruct> batteryInfoStructList = GetBatteryInfo();

                // Needs at least two records; with only one battery, this reports "False".
                if (batteryInfoStructList.Count >= 2)
                {
                    BatteryInfoStruct batteryInfoStruct = batteryInfoStructList[1];
                    batteryCapacity = batteryInfoStruct.BatteryCapacity;
                    batteryFullChargeCapacity = batteryInfoStruct.BatteryFullChargeCapacity;

                    return new BatteryInfo("True", BatteryTwoDataName, System.Convert.ToString(batteryCapacity), batteryInfoStruct.BatteryManufacturer, batteryInfoStruct.BatteryName, System.Convert.ToString(batteryFullChargeCapacity));
                }

                return new BatteryInfo("False", BatteryTwoDataName, System.Convert.ToString(batteryCapacity), string.Empty, string.Empty, System.Convert.ToString(batteryFullChargeCapacity));
            }
            catch (System.Exception)
            {
                return new BatteryInfo("False", BatteryTwoDataName, "0", string.Empty, string.Empty, "0");
            }
        }

        /// <summary>
        /// Used as the Description in every report, whether or not the battery exists.
        /// </summary>
        public static readonly string BatteryOneDataName = "Battery 1 Design Capacity";
        public static readonly string BatteryTwoDataName = "Battery 2 Design Capacity";

        /// <summary>
        /// Private record for one battery, with both capacities already divided by 1000.
        /// </summary>
        private class BatteryInfoStruct
        {
            public BatteryInfoStruct(decimal batteryFullChargeCapacity, decimal batteryCapacity, 
                                                 string batteryManufacturer, string batteryName)
            {
                BatteryName = batteryName;
                BatteryManufacturer = batteryManufacturer;
                BatteryCapacity = batteryCapacity;
                BatteryFullChargeCapacity = batteryFullChargeCapacity;
            }

            public string BatteryName { get; set; }
            public string BatteryManufacturer { get; set; }
            public decimal BatteryCapacity { get; set; }
            public decimal BatteryFullChargeCapacity { get; set; }
        }

        /// <summary>
        /// Runs one query and returns its results; the searcher is disposed once Get has returned
        /// the collection.
        /// </summary>
        private ManagementObjectCollection GetWMIMgmtObject(string wmiNamespace, SelectQuery query)
        {
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(wmiNamespace), query))
            {
                collection = searcher.Get();
            }

            return collection;
        }

        private List<BatteryInfoStruct> GetBatteryInfo()
        {
            List<BatteryInfoStruct> batteryInfoStructList = new List<BatteryInfoStruct>();
            ManagementObjectCollection staticDataMgmntCol = null;
            ManagementObjectCollection fullChargeCapacityMgmntCol = null;

            try
            {
                // Only class names are given, so every property of every instance is selected.
                SelectQuery batteryStaticDataQuery = new SelectQuery("BatteryStaticData");

                SelectQuery fullChargeCapacityQuery = new SelectQuery("BatteryFullChargedCapacity");

                staticDataMgmntCol = GetWMIMgmtObject(WMI_NAMESPACE, batteryStaticDataQuery);
                fullChargeCapacityMgmntCol = GetWMIMgmtObject(WMI_NAMESPACE, fullChargeCapacityQuery);

                // Copied into an array so the full-charge results can be indexed in step with the
                // static-data loop.
                ManagementBaseObject[] fullChargeManagementBaseObjs = new ManagementBaseObject[fullChargeCapacityMgmntCol.Count];
                fullChargeCapacityMgmntCol.CopyTo(fullChargeManagementBaseObjs, 0);

                int counter = 0;

                // The nth static-data object is paired with the nth full-charge object. If the
                // second query returns fewer objects, the index throws and the whole call fails.
                foreach (ManagementObject managementObject in staticDataMgmntCol)
                {
                    string batteryManufacturer = string.Empty;
                    string batteryName = string.Empty;
                    decimal batteryCapacity = 0;
                    decimal batteryFullChargeCapacity = 0;

                    if (managementObject.Properties["ManufactureName"].Value != null)
                    {
                        batteryManufacturer = managementObject.Properties["ManufactureName"].Value.ToString();
                    }
                    if (managementObject.Properties["DeviceName"].Value != null)
                    {
                        batteryName = managementObject.Properties["DeviceName"].Value.ToString();
                    }
                    if (managementObject.Properties["DesignedCapacity"].Value != null)
                    {
                        // Parsed from text and divided by 1000, so 45000 becomes 45 and 45600
                        // becomes 45.6.
                        batteryCapacity = decimal.Divide(decimal.Parse(managementObject.Properties["DesignedCapacity"].Value.ToString()), 1000);
                    }

                    // A missing full-charge value leaves 0 for this battery, the same as for the
                    // other missing properties.
                    if (fullChargeManagementBaseObjs[counter].Properties["FullChargedCapacity"].Value != null)
                    {
                        batteryFullChargeCapacity = decimal.Divide(decimal.Parse(fullChargeManagementBaseObjs[counter].Properties["FullChargedCapacity"].Value.ToString()), 1000);
                    }

                    counter++;
                    batteryInfoStructList.Add(new BatteryInfoStruct(batteryFullChargeCapacity, batteryCapacity, batteryManufacturer, batteryName));
                }
            }
            catch (System.Exception e)
            {
                // Every failure is logged and rethrown as DetectionException, which the public
                // getters catch.
                const string Msg = "An error occurred while querying for WMI battery data: ";
                Logger.Write(Msg + e.Message, THIS_MODULE, (int)Log.LoggingCategory.Error);
                throw new DetectionException(Msg + e.Message);
            }
            finally
            {
                if (staticDataMgmntCol != null)
                {
                    staticDataMgmntCol.Dispose();
                }
                if (fullChargeCapacityMgmntCol != null)
                {
                    fullChargeCapacityMgmntCol.Dispose();
                }
            }

            return batteryInfoStructList;
        }
    }
}
