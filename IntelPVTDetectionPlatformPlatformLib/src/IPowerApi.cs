/*
 * Declares power capability queries. Two read-only flags report low-power capability and S3
 * support, and two methods check the connected and modern standby forms of S0 idle. The flags are
 * properties and the standby checks are methods, so only the latter can do work on each call
 * without looking like a field read.
 */
using System;
using SysState = System.Windows.Forms.PowerState;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using LOG = Intel.PVT.Common.CommonTools.Constants;


namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface IPowerApi
    {
        /// <summary>
        /// Gets LowPowerCapable bit. true if system is 0hm capable
        /// </summary>
        bool IsLowPowerCapable { get; }

        /// <summary>
        /// Gets HasS3State bit. True if System supports S3 as one of the system states (regardless of it's current state)
        /// </summary>
        bool HasS3State { get; }

        /// <summary>
        /// Gets if system supports Connected Standby
        /// Type S0ConnectedStandy
        /// </summary>
        /// <returns>true of false</returns>
        bool IsConnectedStandbySupported();

        /// <summary>
        /// Gets if system supports Modern Standby
        /// Type S0 Low Power Idle
        /// </summary>
        /// <returns>true of false</returns>
        bool IsModernStandbySupported();
    }
}
