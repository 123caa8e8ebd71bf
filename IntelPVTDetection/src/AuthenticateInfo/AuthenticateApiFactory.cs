/*
 * Keeps one shared ME authentication query object. The first overload called after Reset picks
 * hardware (AuthenticateHw) or recorded data (AuthenticateSim), and every later call returns that
 * object regardless of its argument.
 */
using Intel.PVT.Detection.Platform.PlatformLib.Authenticate;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.AuthenticateInfo
{
    public class AuthenticateApiFactory
    {
        private static IAuthenticateApi _authenticateApi;

        public static void Reset()
        {
            _authenticateApi = null;
        }

        public static IAuthenticateApi MakeAuthenticateInfoApi()
        {
            if (_authenticateApi != null)
                return _authenticateApi;

            _authenticateApi = new AuthenticateHw();
            Logger.Write("Authenticate info reading from hardware", "Simulator", (int)Priority.Information);

            return _authenticateApi;
        }

        public static IAuthenticateApi MakeAuthenticateInfoApi(AuthenticateData authenticateData)
        {
            if (_authenticateApi != null)
                return _authenticateApi;

            _authenticateApi = new AuthenticateSim(authenticateData);
            Logger.Write("Simulating Authenticate info", "Simulator", (int)Priority.Information);

            return _authenticateApi;
        }
    }
}
