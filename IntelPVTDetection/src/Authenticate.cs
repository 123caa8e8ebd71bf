/*
 * Exposes four yes/no platform checks through one shared instance, each check a property tagged
 * with a PvtAttribute path and description. Every getter forwards to
 * DetectionEngine.AuthenticateApi and returns its answer unchanged. Any exception from that call
 * is written to the log under the "Authenticate" category with priority 1, then rethrown as a
 * TestFailureException built from the original message alone.
 */
using System;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class Authenticate
    {
        /// <summary>
        /// Lock object used only while the shared instance is first created.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static Authenticate _instance;

        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private Authenticate()
        {
        }

        public static Authenticate Instance
        {
            get
            {
                // The outer null test skips the lock once the instance exists. The inner test,
                // made while holding the lock, stops a thread that waited on the lock from
                // building a second instance after another thread already built one.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Authenticate();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Checks whether or not DAL is installed and enabled.
        /// </summary>
        [PvtAttribute("/Authenticate/DALEnabled", "Determines whether or not DAL is installed and enabled.")]
        public bool IsDalEnabled
        {
            get
            {
                try
                {
                    // The result comes straight from the engine call; nothing is cached, so each
                    // read queries the platform again.
                    return DetectionEngine.AuthenticateApi.IsDalEnabled();
                }
                catch (Exception e)
                {
                    // The log entry is written before the rethrow because only e.Message is passed
                    // to TestFailureException, not the exception itself.
                    Logger.Write("Authenticate exception: " + e.Message, "Authenticate", 1);
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Checks if the Java Host Interface is installed and running.
        /// </summary>
        [PvtAttribute("/Authenticate/JHIRunning", "Determines whether or not Java Host Interface is installed and running.")]
        public bool IsJhiRunning
        {
            get
            {
                try
                {
                    return DetectionEngine.AuthenticateApi.IsJhiRunning();
                }
                catch (Exception e)
                {
                    Logger.Write("Authenticate exception: " + e.Message, "Authenticate", 1);
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Checks if the Protected Transaction Display is enabled.
        /// </summary>
        [PvtAttribute("/Authenticate/PTDEnabled", "Determines whether or not Protected Transaction Display is enabled.")]
        public bool IsPtdEnabled
        {
            get
            {
                try
                {
                    return DetectionEngine.AuthenticateApi.IsPtdEnabled();
                }
                catch (Exception e)
                {
                    Logger.Write("Authenticate exception: " + e.Message, "Authenticate", 1);
                    throw new TestFailureException(e.Message);
                }
            }
        }

        /// <summary>
        /// Checks whether or not TLS is enabled in ME.
        /// </summary>
        [PvtAttribute("/Authenticate/TlsEnabledInMe", "Checks if TLS has been enabled in ME")]
        public bool IsTlsEnabledInMe
        {
            get
            {
                try
                {
                    return DetectionEngine.AuthenticateApi.IsTlsEnabledInMe();
                }
                catch (Exception e)
                {
                    // The distinct "TLS" prefix sets this check's failures apart in the log from
                    // the other three, which share one message text.
                    Logger.Write("Authenticate TLS exception: " + e.Message, "Authenticate", 1);
                    throw new TestFailureException(e.Message);
                }
            }
        }
    }
}
