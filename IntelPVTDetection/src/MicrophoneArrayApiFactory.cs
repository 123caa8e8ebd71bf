/*
 * Supplies the IMicrophoneArrayApi used for microphone array detection. The hardware variant is
 * created once and cached until Reset. The simulated variant wraps the given device list and is
 * built afresh on every call without touching the cache, so a later parameterless call still
 * yields the hardware container.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class MicrophoneArrayApiFactory
    {
        private const string THIS_MODULE = "MicrophoneArrayApiFactory";

        public static void Reset()
        {
            _micArrayApi = null;
        }


        private static IMicrophoneArrayApi _micArrayApi;

		 /// <summary>
        /// makes an IMicrophoneArrayApi that reads from hardware
        /// </summary>
        /// <returns>IMicrophoneArrayApi</returns>
        public static IMicrophoneArrayApi MakeMicrophoneArrayApi()
        {
            if (_micArrayApi == null)
            {
                Logger.Write("MicrophoneArray detection set to reading from hardware", THIS_MODULE, 3);
                _micArrayApi = new MicrophoneArrayContainer();
            }
            return _micArrayApi;
        }

        /// <summary>
        /// makes and IMicrophoneArrayApi based off of simulation input, microphoneArrayDevices
        /// </summary>
        /// <param name="microphoneArrayDevices"></param>
        /// <returns>IMicrophoneArrayApi</returns>
        public static IMicrophoneArrayApi MakeMicrophoneArrayApi(List<MicrophoneArrayDevice> microphoneArrayDevices)
        {

            Logger.Write(string.Format("Simulating MicrophoneArray: input contains {0} entries", microphoneArrayDevices.Count), THIS_MODULE, 3);
            // Each call returns a new container, and an empty list still produces a simulated one.
            return new MicrophoneArrayContainer(microphoneArrayDevices);
        }

    }
}
