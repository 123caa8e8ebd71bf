/*
 * Exposes the controller's presence, device and subsystem IDs, driver version, description and
 * force-power commands as Pvt paths, read through the lazily created Thunderbolt singleton. Every
 * getter calls DetectionEngine.TbApi again on each read, so each result reflects the controller at
 * that moment. When data the controller did not report is needed, getters throw
 * TestFailureException. Presence is answered as a bool, and the force-power paths return a message
 * string. Only the presence and ID paths wrap their work in a Tracer.
 */
using Intel.PVT.Common.Exceptions; //These exceptions can be called in API class files.
using Intel.PVT.Detection.Platform.PlatformLib;
using TbControllerInfo = Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData.TbControllerInfo;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Thunderbolt specific Information using teAPI.
    /// </summary>
    public class Thunderbolt
    {
        /// <summary>
        /// Lock object for the double-checked creation in Instance.
        /// </summary>
        private static readonly object SyncRoot = new Object();

        static Thunderbolt()
        {
        }

        private Thunderbolt()
        {
        }

        private static Thunderbolt _instance = null;

        /// <summary>
        /// Provide instance of the class
        /// </summary>
        public static Thunderbolt Instance
        {
            get
            {
                // The outer check avoids locking after creation. The inner check, under the lock,
                // keeps racing first callers from building two instances.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new Thunderbolt();
                    }
                }

                return _instance;
            }
        }

        [Pvt("/Thunderbolt/HostControllerPresent", "Determines if Thunderbolt controller is present")]
        public bool ThunderboltControllerPresent
        {
            get
            {
                // The Enterprise Library Tracer writes start and end trace entries under the
                // category "Thunderbolt". Disposal at the end of the using block writes the end
                // entry even if the getter throws.
                using (Tracer Trace = new Tracer("Thunderbolt"))
                {
                    // Absence is reported through a zero DeviceID rather than an exception. The ID
                    // paths instead call IsEmpty and throw.
                    TbControllerInfo TbInfo = DetectionEngine.TbApi.GetThunderboltInfo();
                    //if the device id is 0, then there is no thunderbolt controller present
                    return TbInfo.DeviceID != 0;
                }
            }
        }

        [Pvt("/Thunderbolt/HostControllerDeviceID", "Returns Thunderbolt controller device ID")]
        public string ThunderboltDeviceID
        {
            get
            {
                using (Tracer Trace = new Tracer("Thunderbolt"))
                {
                    TbControllerInfo TbInfo = DetectionEngine.TbApi.GetThunderboltInfo();
                    // An empty info fails the path, so no ID string is ever formatted for a
                    // missing controller.
                    if (TbInfo.IsEmpty())
                    {
                        throw new TestFailureException("Thunderbolt device not available");
                    }

                    // BitConverter gives bytes in machine order, low byte first on little-endian
                    // hosts, and reversing puts the high byte first. For a 32-bit 0x15EA:
                    // EA-15-00-00 reversed is 00-00-15-EA, returned as 000015EA. The width follows
                    // the type of DeviceID.
                    byte[] RevInt = BitConverter.GetBytes(TbInfo.DeviceID);
                    Array.Reverse(RevInt);
                    return BitConverter.ToString(RevInt).Replace("-", string.Empty);
                }
            }
        }

        [Pvt("/Thunderbolt/HostControllerSubSystemID", "Returns Thunderbolt controller subsystem ID")]
        public string ThunderboltSubsystemID
        {
            get
            {
                using (Tracer Trace = new Tracer("Thunderbolt"))
                {
                    TbControllerInfo TbInfo = DetectionEngine.TbApi.GetThunderboltInfo();
                    if (TbInfo.IsEmpty())
                    {
                        throw new TestFailureException("Thunderbolt device not available");
                    }

                    // Uses the same byte reversal and hex formatting as the device ID, so both
                    // read high byte first.
                    byte[] RevInt = BitConverter.GetBytes(TbInfo.SubSystemID);
                    Array.Reverse(RevInt);
                    return BitConverter.ToString(RevInt).Replace("-", string.Empty);
                }
            }
        }

        [Pvt("/Thunderbolt/DriverVersion", "Returns Thunderbolt controller driver version")]
        public string ThunderboltDriverVersion
        {
            get
            {
                // No IsEmpty check or Tracer here. Only a null or empty DriverVersion counts as
                // unavailable.
                TbControllerInfo TbInfo = DetectionEngine.TbApi.GetThunderboltInfo();

                if (!string.IsNullOrEmpty(TbInfo.DriverVersion))
                {
                    return TbInfo.DriverVersion;
                }
                else
                {
                    throw new TestFailureException("Thunderbolt driver version not available.");
                }
            }
        }

        [Pvt("/Thunderbolt/DriverVersionTernary", "Returns Thunderbolt controller driver version, in ternary format")]
        public Version ThunderboltDriverVersionTernary
        {
            get
            {
                TbControllerInfo TbInfo = DetectionEngine.TbApi.GetThunderboltInfo();

                if (!string.IsNullOrEmpty(TbInfo.DriverVersion))
                {
                    // System.Version needs two to four dot-separated numeric parts. Any other
                    // non-empty string throws from this constructor, not as TestFailureException.
                    return new Version(TbInfo.DriverVersion);
                }
                else
                {
                    throw new TestFailureException("Thunderbolt driver version not available.");
                }
            }
        }

        [Pvt("/Thunderbolt/Description", "Returns Thunderbolt controller description")]
        public string ThunderboltDescription
        {
            get
            {
                TbControllerInfo TbInfo = DetectionEngine.TbApi.GetThunderboltInfo();
                
                // A null or empty description fails the path even when a controller was found.
                if (!string.IsNullOrEmpty(TbInfo.Description))
                {
                    return TbInfo.Description;
                }
                else
                {
                    throw new TestFailureException("Thunderbolt description not available.");
                }
            }
        }

        [Pvt("/Thunderbolt/ForcePowerUp", "Force power up on Thunderbolt controller")]
        public string ThunderboltForcePowerUp
        {
            get
            {
                // The command runs only when IsThunderboltForcePowerSetToSkip is true. Otherwise
                // nothing is sent to the controller and a fixed message is returned.
                if (DetectionEngine.TbApi.IsThunderboltForcePowerSetToSkip)
                {
                    //power = true represents a power up event
                    return DetectionEngine.TbApi.ExecutePowerCommand("true");
                }
                else
                {
                    return "Run Thunderbolt force_power disabled";
                }
            }
        }

        [Pvt("/Thunderbolt/ForcePowerDown", "Force power down on Thunderbolt controller")]
        public string ThunderboltForcePowerDown
        {
            get
            {
                // Same as ForcePowerUp but with "false". Both read the same flag, so they are
                // enabled or disabled together.
                if (DetectionEngine.TbApi.IsThunderboltForcePowerSetToSkip)
                {
                    //power = false represents a power down event
                    return DetectionEngine.TbApi.ExecutePowerCommand("false");
                }
                else
                {
                    return "Run Thunderbolt force_power disabled";
                }
            }
        }
    }
}
