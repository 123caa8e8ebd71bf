/*
 * Counts the machine's disk drives through WMI and exposes the model and size of the first two as
 * test-tool properties. Every getter runs a fresh Win32_DiskDrive query in root\cimv2 through
 * GetWMIMgmtObject, and nothing is cached, so each read reflects the hardware at that moment. The
 * model list and the size list come from separate runs of the same query. Each list skips drives
 * that lack its value, and the numbered properties index into these lists through the shared
 * singleton.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using System;
using System.Collections.Generic;
using Intel.PVT.Detection.Chuck.Platform;
using System.Management;
using System.Globalization;

namespace Intel.PVT.Detection
{
    public class Drives
    {
        #region Private Variables
        private readonly Chuck.IPlatformLib _platformLib;
        private readonly string _langFolder = "en-US";
        #endregion

        #region Members
        private const string CIMV2_NAMESPACE = @"root\cimv2";
        private const string WMI_NAMESPACE = @"root\WMI";
        /// <summary>
        /// Bytes per megabyte as 2^20, so sizes are reported in binary megabytes.
        /// </summary>
        private const ulong MEGABYTES = 1048576;

        #endregion

        #region Constructor
        private static readonly object SyncRoot = new object();
        private static Drives _instance;

        private Drives()
        {
            _platformLib = PlatformLib.Instance;
        }

        // Mock or Unit Test override
        internal Drives(Chuck.IPlatformLib platformLib)
        {
            _platformLib = platformLib;
            _langFolder = CultureInfo.CurrentCulture.IetfLanguageTag;
        }

        /// <summary>
        /// Double-checked locking. The outer null test avoids taking the lock once the instance
        /// exists, and the inner test stops two threads that both passed the outer test from
        /// creating two instances.
        /// </summary>
        public static Drives Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Drives();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Integer division truncates. For example, 1,000,000,000 bytes gives 953, because 953 ×
        /// 1048576 = 999,292,928 and the remaining 707,072 bytes are dropped.
        /// </summary>
        private ulong BytesToMegabytes(ulong bytes)
        {
            return bytes / MEGABYTES;
        }

        /// <summary>
        /// Runs the query in a scope built from the given namespace path and returns the result
        /// collection. Callers either enumerate it or read its Count.
        /// </summary>
        private ManagementObjectCollection GetWMIMgmtObject(string wmiNamespace, SelectQuery query)
        {
            ManagementObjectCollection mgmtObject;
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(wmiNamespace), query))
            {
                mgmtObject = searcher.Get();
            }
            return mgmtObject;
        }

        private List<string> DrivesModel
        {
            get
            {
                var drivesModelList = new List<string>();
                int driveNum = 0;
                var selectQuery = new SelectQuery("Win32_DiskDrive");
                using (var results = GetWMIMgmtObject(CIMV2_NAMESPACE, selectQuery))
                foreach (var mo in results)
                {
                    // Drives that report no model are skipped, so index n is the n-th drive that
                    // has a model, not necessarily the n-th drive WMI lists.
                    if (mo.Properties["Model"].Value != null)
                        drivesModelList.Add(mo.Properties["Model"].Value.ToString());
                    driveNum++;
                }
                return drivesModelList;
            }
        }

        private List<ulong> DrivesSize
        {
            get
            {
                var drivesSizeList = new List<ulong>();
                var selectQuery = new SelectQuery("Win32_DiskDrive");
                using (var results = GetWMIMgmtObject(CIMV2_NAMESPACE, selectQuery))
                foreach (var mo in results)
                {
                    // Size must be present and must parse as an unsigned integer. A drive that
                    // fails either test is skipped, so positions in this list can differ from
                    // positions in DrivesModel.
                    if (mo.Properties["Size"].Value != null)
                       if(UInt64.TryParse(mo.Properties["Size"].Value.ToString(), out ulong localDiskByteSizeULong))
                        drivesSizeList.Add(BytesToMegabytes(localDiskByteSizeULong));
                }
                return drivesSizeList;
            }
        }
        #endregion

        #region Public Properties

        [Pvt("/Drives/DrivesCount", ("Returns a BVT defined OS version string"))]
        public ulong DrivesCount
        {
            get
            {
                ulong driveCount = 0;

                try
                {
                    var selectQuery = new SelectQuery("Win32_DiskDrive");
                    // Zero drives returns 0 without throwing. Any exception from the query is
                    // replaced by a TestFailureException, and the original details are dropped.
                    using (var results = GetWMIMgmtObject(CIMV2_NAMESPACE, selectQuery))
                        driveCount = (ulong)results.Count;
                }
                catch (Exception)
                {
                    throw new TestFailureException("Drives not found");
                }
                return driveCount;
            }
        }

        [Pvt("/Drives/DrivesModel1", ("Returns a BVT defined OS version string"))]
        public String DrivesModel1
        {
            get
            {
                // Needs at least one drive with a model. When the list is empty, the index throws
                // ArgumentOutOfRangeException.
                return Drives.Instance.DrivesModel[0];
            }
        }

        [Pvt("/Drives/DrivesModel2", ("Returns a BVT defined OS version string"))]
        public String DrivesModel2
        {
            get
            {
                string returnDrivesModel2 = string.Empty;
                // Each read of DrivesModel runs a new WMI query, so this getter queries twice.
                // With fewer than two models it returns an empty string.
                if (Drives.Instance.DrivesModel.Count > 1)
                {
                    returnDrivesModel2 = Drives.Instance.DrivesModel[1];
                }
                return returnDrivesModel2;
            }
        }

        [Pvt("/Drives/DrivesSize1", ("Returns a BVT defined OS version string"))]
        public ulong DrivesSize1
        {
            get
            {
                // Needs at least one drive with a parsable size; otherwise the index throws
                // ArgumentOutOfRangeException.
                return Drives.Instance.DrivesSize[0];              
            }
        }

        [Pvt("/Drives/DrivesSize2", ("Returns a BVT defined OS version string"))]
        public ulong DrivesSize2
        {
            get
            {
                ulong returnDrivesSize2 = 0;
                // Returns 0 when fewer than two drives report a parsable size. As with
                // DrivesModel2, the count check and the read each run their own query.
                if (Drives.Instance.DrivesSize.Count > 1)
                {
                    returnDrivesSize2 = (ulong) Drives.Instance.DrivesSize[1];
                }

                return returnDrivesSize2;
                
            }
        }

        #endregion

    }
}
