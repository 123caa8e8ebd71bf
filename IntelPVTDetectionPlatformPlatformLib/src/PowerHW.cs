/*
 * Answers sleep and standby questions from native power calls and the ACPI FADT. Modern standby is
 * not queried directly. It is inferred from the S3, connected standby and low-power answers plus
 * the operating system name.
 */
using System;
using System.Linq;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class PowerHW : IPowerApi
    {
        /// <summary>
        /// Checks to see if ConnectedStandby has been enabled in the system
        /// </summary>
        /// <returns>true if ConnectedStandby is enabled</returns>
        public bool IsConnectedStandbySupported()
        {
            return Pinvoke.IsConnectedStandbySupported();
        }

        /// <summary>
        /// Checks to see if ModernStandby has been found in the system.
        /// Modern Standby is assumed true when the system does not have ConnectedStandby nor does it
        /// have S3 available, yet it has low-power capability with Windows 10 installed. This
        /// combination assumes newer low-power states (Modern Standby)
        /// </summary>
        /// <returns>true if ModernStandby is assumed present in the system</returns>
        public bool IsModernStandbySupported()
        {
            string OSVersion = OsData.OsHW.OsName;
            // Evaluates left to right and stops at the first false, so the FADT is read only when
            // neither S3 nor connected standby is present. The name test is a substring match, so
            // a name such as "Microsoft Windows 10 Pro" passes.
            return !HasS3State && !IsConnectedStandbySupported() && IsLowPowerCapable && OSVersion.Contains("Windows 10");
        }

        /// <summary>
        /// Checks to see if the Suspend S3 state is present
        /// </summary>
        /// <returns>true if S3 has been detected</returns>
        public bool HasS3State
        {
            get
            {
                return Pinvoke.IsPwrSuspendAllowed();
            }
        }

        /// <summary>
        /// Checks to see if the firmware indicates Low power capability
        /// through bit 21 of the FADT flags
        /// </summary>
        /// <returns>true if Low Power Capability is found</returns>
        public bool IsLowPowerCapable
        {
            get
            {
                try
                {
                    // Uses the first FADT in the registry list.
                    var fadt = new FadtTable(ACPIRegistryTables.Instance.GetTable("FADT")[0].RawBytes);

                    return ((fadt.Flags & (uint)FadtFlags.LOW_POWER_S0_IDLE_CAPABLE) != 0);
                }
                catch (DetectionException)
                {
                    return false;
                }
                catch(Exception)
                {
                    return false;
                }
            }
        }
    }
}
