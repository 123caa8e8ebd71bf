/*
 * Runs firmware-table platform checks, each exposed as a read-only property tagged with a Pvt path
 * and description, and each getter wraps its work in a Tracer named "ACPI". One lazily created
 * shared instance holds the platform library, which is fetched once at construction. The suspend
 * getters go through SuspendResumeFor, which logs the outcome and turns any failure into a
 * TestFailureException. The table getters parse the first table returned for the "FADT" signature.
 * The device getters put Parameter into one slot of GetDeviceCount and leave the other slots
 * empty. Parameter must be set before a device getter is read, and because the instance is shared,
 * the last value set is the one checked.
 */
using System;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;

namespace Intel.PVT.Detection
{
    public class ACPI
    {
        /// <summary>
        /// Lock object used only by Instance, so that two threads reading Instance for the first
        /// time cannot each build an instance.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Stays null until Instance is first read, and after that always returns the same object.
        /// </summary>
        private static ACPI _instance;
        /// <summary>
        /// Assigned once in the constructor and used only by SuspendResumeFor.
        /// </summary>
        private IPlatformLib _PlatformLib;


        #region Constructors
        /// <summary>
        /// The constructor is private, so callers can reach the class only through Instance, and
        /// the factory call runs just once per process.
        /// </summary>
        private ACPI() : base()
        {
            using (Tracer trace = new Tracer("ACPI"))
            {
                _PlatformLib = DetectionLibFactory.GetPlatformLib();
            }
        }
        #endregion Constructors


        #region Singleton

        public static ACPI Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists, and the inner check
                // stops a thread that waited on the lock from building a second instance.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ACPI();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion Singleton

        #region Public methods

        /// <summary>
        /// Input for the DeviceExistsWith getters, which read it at the time of the get. It is
        /// never cleared, so a value stays in effect until it is set again.
        /// </summary>
        public string Parameter { get; set; }

        #endregion Public methods

        #region Private methods

        private const string FADT_TABLE_SIGNATURE = "FADT";
        /// <summary>
        /// Number of seconds used by both 60-second getters.
        /// </summary>
        private const int DEFAULT_SUSPEND_TIME = 60;

        /// <summary>
        /// Either returns true or throws. It never returns false, so a caller that gets a result
        /// knows the suspend and resume succeeded.
        /// </summary>
        private bool SuspendResumeFor(int nSecs, bool connectedStandby)
        {
            StackFrame frame1 = new StackFrame();
            String methodName = frame1.GetMethod().Name;
            // Frame 1 is the method that called this one. When SuspendResume60 calls it, the name
            // is "get_SuspendResume60", because that is the name C# gives a property getter.
            String callingMethodName = new StackTrace().GetFrame(1).GetMethod().Name;
            // Built before the call so that the same text serves the failure log and the success
            // log.
            string message = string.Format("Method: {0} Called from: {1} Error: suspend for {2} seconds and then resume. ", methodName, callingMethodName, nSecs);
            try
            {
                _PlatformLib.AcpiSuspendTemporary(nSecs, connectedStandby);
            }
            catch (Exception exception)
            {
                // The log entry keeps the full exception. The thrown TestFailureException carries
                // only a fixed text, so the cause can be found only in the log.
                Logger.Write("Failed: " + message + exception, "ACPI", 001);
                // The message is chosen by the connectedStandby flag that was passed in, not by
                // anything taken from the exception.
                if (connectedStandby)
                {
                    throw new TestFailureException("Failed: System was unable to enter the S4 hibernate state");
                }
                else
                {
                    throw new TestFailureException("Failed: System was unable to enter the S3 sleep state");
                }
            }
            // Reached only when AcpiSuspendTemporary returns without throwing.
            Logger.Write("SUCCESS " + message, "ACPI", 004);
            return true;
        }
        #endregion Private methods

        #region Public getters

        /// <summary>
        /// Suspend for Default time, then resume.
        /// </summary>
        [Pvt("/ACPI/SuspendResume_60", "Suspend system for default time (60 seconds), and then resume.")]
        public bool SuspendResume60
        {
            get
            {
                using (Tracer trace = new Tracer("ACPI"))
                {
                    // If the suspend fails, the exception leaves this getter before VTd.Flush
                    // runs, so the flush happens only after a successful resume.
                    bool result = SuspendResumeFor(DEFAULT_SUSPEND_TIME, false);

                    //Flush VTd History after resume
                    VTd.Flush();
                    return result;
                }
            }
        }

        /// <summary>
        /// Connected Standby/Suspend for Default time, then resume.
        /// </summary>
        [Pvt("/ACPI/ConnectedStandbyResume_60", "Enter ConnectedStandy/Suspend for default time (60 seconds), and then resume.")]
        public bool ConnectedSuspendResume60
        {
            get
            {
                using (Tracer trace = new Tracer("ACPI"))
                {
                    bool result = SuspendResumeFor(DEFAULT_SUSPEND_TIME, true);
                    //Flush VTd History after resume
                    VTd.Flush();
                    return result;
                }
            }
        }

        /// <summary>
        /// Suspend for 5 seconds, then resume.
        /// </summary>
        [Pvt("/ACPI/SuspendFor5Seconds", "Suspend system for 5 seconds, and then resume.")]
        public bool SuspendFor5Seconds
        {
            get
            {
                using (Tracer trace = new Tracer("ACPI"))
                {
                    // Unlike the 60-second getters, this one does not call VTd.Flush after resume.
                    return SuspendResumeFor(5, false);
                }
            }
        }

        /// <summary>
        /// Get the revision information for the FADT ACPI table
        /// </summary>
        [Pvt("/ACPI/FADT/Revision", "Get the revision information for the FADT ACPI table")]
        public ulong FADTRevision
        {
            get
            {
                using (Tracer trace = new Tracer("ACPI"))
                {
                    // Fetches and parses the table again on every read, with nothing cached. It
                    // uses only the first entry, [0], of the tables returned for the signature.
                    return (new FadtTable(DetectionEngine.AcpiRegistryApi.GetTable(FADT_TABLE_SIGNATURE)[0].RawBytes).Revision);
                }
            }

        }

        /// <summary>
        /// Determines whether the LOW_POWER_S0_IDLE_CAPABLE flag is set in the FADT ACPI table
        /// </summary>
        [Pvt("/ACPI/FADT/LowPowerS0IdleCapable", "Determines whether the LOW_POWER_S0_IDLE_CAPABLE flag is set in the FADT ACPI table")]
        public bool FADTLowPowerS0IdleCapable
        {
            get
            {
                using (Tracer trace = new Tracer("ACPI"))
                {
                    // Unlike the other FADT getters, this one asks PowerInfoApi instead of parsing
                    // the table bytes.
                    return DetectionEngine.PowerInfoApi.IsLowPowerCapable;
                }
            }
        }

        /// <summary>
        /// Determines whether the FADT ACPI table checksum is valid
        /// </summary>
        [Pvt("/ACPI/FADT/ChecksumValid", "Determines whether the FADT ACPI table checksum is valid")]
        public bool FADTChecksumValid
        {
            get
            {
                using (Tracer trace = new Tracer("ACPI"))
                {
                    // Fetches the table the same way as FADTRevision, again taking entry [0].
                    return (new FadtTable(DetectionEngine.AcpiRegistryApi.GetTable(FADT_TABLE_SIGNATURE)[0].RawBytes).IsChecksumValid);
                }
            }

        }

        /// <summary>
        /// Determines whether the ACPI device with 'Name' exists in ACPI namespace.
        /// </summary>
        [Pvt("/ACPI/DeviceExistsWithName", "Determines whether the ACPI device with 'Name' exists in ACPI namespace.")]
        public bool DeviceExistsWithName
        {
            get
            {
                try
                {
                    using (Tracer trace = new Tracer("ACPI"))
                    {
                        // Parameter goes in the first of the nine slots and every other slot is
                        // empty. A count of 2 gives true, and 0 gives false.
                        return DetectionEngine.AcpiRegistryApi.GetDeviceCount(Parameter, string.Empty, string.Empty, string.Empty,
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) != 0;
                    }
                }
                catch (Exception e)
                {
                    // The using block sits inside the try, so the Tracer is disposed before this
                    // line runs. Only the message is kept, and the original exception type and
                    // stack are lost.
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Determines whether the ACPI device with HidEisaid exists in ACPI namespace.
        /// </summary>
        [Pvt("/ACPI/DeviceExistsWithHidEisaid", "Determines whether the ACPI device with HidEisaid exists in ACPI namespace.")]
        public bool DeviceExistsWithHidEisaid
        {
            get
            {
                try
                {
                    using (Tracer trace = new Tracer("ACPI"))
                    {
                        // Parameter goes in the sixth slot. As in the other device getters, any
                        // nonzero count means the device exists.
                        return DetectionEngine.AcpiRegistryApi.GetDeviceCount(string.Empty, string.Empty, string.Empty, string.Empty,
                            string.Empty, Parameter, string.Empty, string.Empty, string.Empty) != 0;
                    }
                }
                catch (Exception e)
                {
                    // Wraps a lookup failure in a TestFailureException in the same way as
                    // DeviceExistsWithName.
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Determines whether the ACPI device with HidString exists in ACPI namespace.
        /// </summary>
        [Pvt("/ACPI/DeviceExistsWithHidString", "Determines whether the ACPI device with HidString exists in ACPI namespace.")]
        public bool DeviceExistsWithHidString
        {
            get
            {
                try
                {
                    using (Tracer trace = new Tracer("ACPI"))
                    {
                        // Parameter goes in the third slot, and all the others are empty.
                        return DetectionEngine.AcpiRegistryApi.GetDeviceCount(string.Empty, string.Empty, Parameter, string.Empty,
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) != 0;
                    }
                }
                catch (Exception e)
                {
                    // Only the text of the lookup error is kept in the thrown
                    // TestFailureException.
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Determines whether the ACPI device with CidEisaid exists in ACPI namespace.
        /// </summary>
        [Pvt("/ACPI/DeviceExistsWithCidEisaid", "Determines whether the ACPI device with CidEisaid exists in ACPI namespace.")]
        public bool DeviceExistsWithCidEisaid
        {
            get
            {
                try
                {
                    using (Tracer trace = new Tracer("ACPI"))
                    {
                        // Parameter goes in the eighth slot, and all the others are empty.
                        return DetectionEngine.AcpiRegistryApi.GetDeviceCount(string.Empty, string.Empty, string.Empty, string.Empty,
                            string.Empty, string.Empty, string.Empty, Parameter, string.Empty) != 0;
                    }
                }
                catch (Exception e)
                {
                    // Wraps any lookup error in the same way as the other device getters.
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Determines whether the ACPI device with CidString exists in ACPI namespace.
        /// </summary>
        [Pvt("/ACPI/DeviceExistsWithCidString", "Determines whether the ACPI device with CidString exists in ACPI namespace.")]
        public bool DeviceExistsWithCidString
        {
            get
            {
                try
                {
                    using (Tracer trace = new Tracer("ACPI"))
                    {
                        // Parameter goes in the fourth slot, and all the others are empty.
                        return DetectionEngine.AcpiRegistryApi.GetDeviceCount(string.Empty, string.Empty, string.Empty, Parameter,
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) != 0;
                    }
                }
                catch (Exception e)
                {
                    // Keeps only the message of the lookup error, matching the other device
                    // getters.
                    throw new TestFailureException(e.Message);
                }
            }
        }
        #endregion Public getters
    }
}
