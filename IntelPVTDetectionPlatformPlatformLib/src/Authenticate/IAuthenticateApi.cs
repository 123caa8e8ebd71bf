/*
 * Declares yes/no checks of management-engine features and services, plus a raw capabilities word
 * returned as a uint.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;
using Intel.PVT.Common.CommonTools;

namespace Intel.PVT.Detection.Platform.PlatformLib.Authenticate
{
    /// <summary>
    /// Interface to check ME Authentication features
    /// </summary>
    public interface IAuthenticateApi
    {
        bool IsDalEnabled();

        bool IsPtdEnabled();
        
        bool IsTlsEnabledInMe();

        bool IsJhiRunning();

        uint GetMeCapabilities();
    }
}
