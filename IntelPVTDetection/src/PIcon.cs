/*
 * Collects the captions of all running processes through WMI and exposes them, together with their
 * count and two fixed true/false results, from a single lazily created PIcon object. Reading Count
 * runs the WMI query and stores the resulting ProcessName array. PIcons returns that stored array,
 * so it yields null until Count has been read at least once. After that it reflects the most
 * recent Count call.
 */
using System.Collections.Generic;
using System.Management;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    internal class PIcon
    {
        private static object syncRoot = new object();
        private static PIcon _instance = null;

        /// <summary>
        /// Wraps one process caption. Its constructors are private, so instances come only from
        /// GetProcessNames.
        /// </summary>
        public class ProcessName
        {
            /// <summary>
            /// Queries Win32_Process under root\CIMV2 and turns each returned object's Caption into
            /// a ProcessName, in the order WMI yields them. An empty process list gives an empty
            /// array, not null.
            /// </summary>
            public static ProcessName[] GetProcessNames()
            {
                ManagementObjectSearcher wmiChecker;
                
                List<ProcessName> pList = new List<ProcessName>();

                try
                {
                    // Building the searcher does not run the query; WMI executes it when Get() is
                    // enumerated below.
                    wmiChecker = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Process");
                    using (wmiChecker)
                    using (ManagementObjectCollection results = wmiChecker.Get())
                    {
                        foreach (ManagementBaseObject wmiObj in results)
                        {
                            using (wmiObj)
                            {
                                // Caption is cast straight to string, so a missing Caption gives a ProcessName
                                // whose Process is null rather than the empty-string default.
                                ProcessName pname = new ProcessName((string)((ManagementObject)wmiObj)["Caption"]);
                                pList.Add(pname);
                            }
                        }
                    }
                }
                catch (ManagementException e)
                {
                    // WMI failures raised while building the searcher or running the query are
                    // rethrown as DetectionException carrying the original message.
                    throw new DetectionException("An error occurred while querying for WMI data: " + e.Message);
                }

                return pList.ToArray();
            }

            private ProcessName()
            {
            }

            private ProcessName(string name)
            {
                _processName = name;
            }

            private string _processName = string.Empty;

            [Pvt("/Process", "Returns Process name")]
            public string Process
            {
                get
                {
                    return _processName;
                }
            }
        }

        #region SingeltonAccess

        private PIcon()
        {
            using (new Tracer("PIcon"))
            {
            }
        }

        // This implementation is lock safe.
        public static PIcon Instance
        {
            get
            {
                // The outer test skips locking once the instance exists. The inner test, under the
                // lock, stops two racing threads from each building a PIcon.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new PIcon();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        [Pvt("/PIcon/PIcons", "Gets a list of processors", Countable = true)]
        public ProcessName[] PIcons
        {
            get
            {
                using (new Tracer("PIcon"))
                {
                    return _processNames;
                }
            }
        }

        private ProcessName[] _processNames;

        [Pvt("/PIcon/PIcons/Count", "Returns a count of the number of process names")]
        public ulong Count
        {
            get
            {
                using (new Tracer("PIcon"))
                {
                    // Each read re-runs the WMI query and replaces the array that PIcons returns,
                    // so the list and the count agree only when PIcons is read after this getter.
                    _processNames = ProcessName.GetProcessNames();
                    return (ulong)_processNames.Length;
                }
            }
        }

        [Pvt("/PIcon/True", "Always passes.")]
        public bool PITrue
        {
            get
            {
                using (new Tracer("PIcon"))
                {
                    return true;
                }
            }
        }

        [Pvt("/PIcon/False", "Always fails.")]
        public bool PIFalse
        {
            get
            {
                using (new Tracer("PIcon"))
                {
                    return false;
                }
            }
        }
    }
}
