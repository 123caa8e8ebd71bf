/*
 * Answers platform checks about the management engine through one lazily created object, whose
 * properties the Pvt attribute exposes under /ME/... paths. Each check runs inside a Tracer scope
 * and turns failures into a logged false result instead of an exception. The exceptions are three
 * checks that always throw NotImplementedException. The HECI driver and NFC checks go through
 * MECommunication, and the provider check connects to a WMI namespace.
 */
using System;
using System.Linq.Expressions;
using System.ServiceProcess;
using Microsoft.Win32;

using System.Management;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using System.Runtime;
using Intel.PVT.Detection.Driver;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib.ME;

namespace Intel.PVT.Detection
{
    class ME
    {
        private string THIS_MODULE = "ME";

        private IDriverLibAPI _drvLib;
        private IPlatformLib _platLib;

        /// <summary>
        /// Lock object for creating the single instance; it is static so that all threads share it.
        /// </summary>
        private static object syncRoot = new object();
        private static ME _instance = null;
        public static ME Instance
        {
            get
            {
                // Double-checked creation: the outer test skips locking once an instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // one. If the constructor throws, _instance stays null and the next access tries
                // again.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ME();
                        }
                    }
                }
                return _instance;
            }
        }

        private ME()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    // A driver library failure is logged and leaves _drvLib null, so the object is
                    // still created.
                    _drvLib = DetectionLibFactory.GetPvtDriverLib();
                }
                catch (Exception ex)
                {
                    Logger.Write(@"ME constructor:DriverLib initialization failure: " + ex.Message + " type:" + ex.GetType().ToString(),
                                    THIS_MODULE, (int)SeverityType.Critical);
                    _drvLib = null;
                }
                // Unlike the driver library, a failure here is not caught and propagates out of
                // Instance.
                _platLib = DetectionLibFactory.GetPlatformLib();
            }
        }

        /// <summary>
        /// Verifies HECI driver is installed.
        /// </summary>
        [Pvt("/ME/HECIDriverInstalled", "Verifies HECI driver is installed on the system")]
        public bool HECIDriverInstalled
        {
            get
            {
                using (new Tracer(this.THIS_MODULE))
                {
                    try {
                        // Any exception, including one from creating MECommunication, is logged
                        // and reported as false, so false can mean either an absent driver or a
                        // failed query.
                        MECommunication MeComm = new MECommunication("EndOfPostState");
                        bool isInstalled = MeComm.IsHeciDriverInstalled();
                        return isInstalled;
                    }
                    catch (Exception ex) {
                        Logger.Write(@"HECIDriverInstalled exception, ex = " + ex.Message,
                                          THIS_MODULE, (int)SeverityType.Critical);
                        return false;
                    }                     
                }
            }
        }

        [Pvt("/ME/WMIDllPresent", "NotImplemented")]
        public bool WMIDllPresent
        {
            get
            {
                using (new Tracer(this.THIS_MODULE))
                {
                    // This check and the next two always throw NotImplementedException from inside
                    // the Tracer scope, so callers must expect an exception instead of a result.
                    throw new NotImplementedException("/ME/WMIDllPresent");
                }
            }
        }

        [Pvt("/ME/WMIProviderLoaded", "NotImplemented")]
        public bool WMIProviderLoaded
        {
            get
            {
                using (new Tracer(this.THIS_MODULE))
                {
                    throw new NotImplementedException("/ME/WMIProviderLoaded");
                }
            }
        }

        [Pvt("/ME/WMIProviderFunctional", "NotImplemented")]
        public bool WMIProviderFunctional
        {
            get
            {
                using (new Tracer(this.THIS_MODULE))
                {
                    throw new NotImplementedException("/ME/WMIProviderFucntional");
                }
            }
        }

        /// <summary>
        /// Verifies the WMI Provider is present.
        /// </summary>
        [Pvt("/ME/WMIProviderPresent", "Verifies the WMI Provider is present")]
        public bool WMIProviderPresent
        {
            get
            {
                using (new Tracer(this.THIS_MODULE))
                {
                    try
                    {
                        ManagementPath newManagementPath = new ManagementPath(@"\\.\root\Intel_ME");
                        ManagementScope meWmiScope = new ManagementScope
                        {
                            Path = newManagementPath
                        };

                        // Connect throws if the namespace cannot be reached, and the catch turns
                        // that into false.
                        meWmiScope.Connect();

                        // This branch and the statement after the try both return true, so the
                        // result depends only on Connect finishing without an exception.
                        if (meWmiScope.IsConnected)
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Write("ME WMI provider error. Could not obtain an instance of ME_System class" + e.Message + " type:" + e.GetType(),
                           THIS_MODULE, (int)SeverityType.Critical);
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true if NFC is present and enabled, false otherwise
        /// </summary>
        [Pvt("/ME/NFCPresentAndEnabled", "Returns true if NFC is present and enabled, false otherwise")]
        public bool NFCPresentAndEnabled
        {
            get
            {
                using (new Tracer(this.THIS_MODULE))
                {
                    try
                    {
                        MECommunication MeComm = new MECommunication("NFCInterfaceVersionQuery");
                        NfcInterfaceVersionCommand nfcInterfaceVersionComand = new NfcInterfaceVersionCommand();

                        // The same NfcInterfaceVersionCommand object is sent and then checks its
                        // own response; the result is whatever VerifyResponse reports, and any
                        // exception along the way is logged and returns false.
                        byte[] response = MeComm.ExecuteCommand(nfcInterfaceVersionComand);

                        bool success = nfcInterfaceVersionComand.VerifyResponse(response);

                        return success;
                    }
                    catch (Exception e)
                    {
                        Logger.Write(string.Format("NFCPresentAndEnabled error: {0}, {1}.", e.GetType().Name, e.Message),
                            THIS_MODULE, (int)SeverityType.Critical);
                        return false;
                    }
                }
            }
        }
    }
}
