/*
 * Hands out one process-wide IPowerApi. The first Make call decides whether it reads hardware
 * (PowerHW) or recorded data (PowerInfoSim). Later calls of either overload return that same
 * instance until Reset clears it.
 */
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class PowerInfoApiFactory
    {
        private static IPowerApi _iPowerInfoApi;

        public static void Reset()
        {
            _iPowerInfoApi = null;
        }

        public static IPowerApi MakePowerInfoApi()
        {
            if (_iPowerInfoApi != null)
            {
                return _iPowerInfoApi;
            }
            _iPowerInfoApi = new PowerHW();
            Logger.Write("Power info reading from hardware", "Simulator", (int)EventId.Info);
            return _iPowerInfoApi;
        }

        /// <summary>
        /// The PowerInfo argument is ignored when an instance already exists.
        /// </summary>
        public static IPowerApi MakePowerInfoApi(AlwaysOnAlwaysConnected PowerInfo)
        {
            if (_iPowerInfoApi != null)
            {
                return _iPowerInfoApi;
            }
            _iPowerInfoApi = new PowerInfoSim(PowerInfo);
            return _iPowerInfoApi;
        }
    }
}
