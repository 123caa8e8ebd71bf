/*
 * Answers the ME authentication checks from a recorded AuthenticateData. A flag is used when it
 * reads "true" or "false" in any case (the dump writes "True", "False", or "false" for a failed
 * query); anything else, such as a missing attribute, is read from the hardware, like PowerInfoSim
 * does. The capabilities word is always the recorded one.
 */
using System;
using Intel.PVT.Detection.Platform.PlatformLib.Authenticate;

namespace Intel.PVT.Detection.AuthenticateInfo
{
    public class AuthenticateSim : IAuthenticateApi
    {
        private readonly AuthenticateData _authenticateData;
        private readonly AuthenticateHw _authenticateHw = new AuthenticateHw();

        public AuthenticateSim(AuthenticateData authenticateData)
        {
            _authenticateData = authenticateData;
        }

        public bool IsDalEnabled()
        {
            return ReadFlag(_authenticateData.DalEnabled, _authenticateHw.IsDalEnabled);
        }

        public bool IsPtdEnabled()
        {
            return ReadFlag(_authenticateData.PtdEnabled, _authenticateHw.IsPtdEnabled);
        }

        public bool IsTlsEnabledInMe()
        {
            return ReadFlag(_authenticateData.TlsEnabledInMe, _authenticateHw.IsTlsEnabledInMe);
        }

        public bool IsJhiRunning()
        {
            return ReadFlag(_authenticateData.JhiEnabled, _authenticateHw.IsJhiRunning);
        }

        public uint GetMeCapabilities()
        {
            return _authenticateData.MeCapabilities;
        }

        private static bool ReadFlag(string recorded, Func<bool> hardware)
        {
            if (recorded != null && (recorded.ToLower() == "true" || recorded.ToLower() == "false"))
                return Convert.ToBoolean(recorded);
            return hardware();
        }
    }
}
