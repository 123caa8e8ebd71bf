/*
 * Hands out one shared IACMData instance, kept in a static field, that reads either from hardware
 * or from deserialized simulation input. The first Make call after Reset decides which, and later
 * calls return that same object whatever arguments they pass.
 */
using System;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class ACMDataFactory
    {
        public static IACMData _acmData;

        public static void Reset()
        {
            _acmData = null;
        }
        public static IACMData MakeAcmDataApi()
        {
            if (_acmData != null)
            {
                return _acmData;
            }
            else
            {
                _acmData = new ACMDataHw();
                Logger.Write("ACMData set to reading from hardware", "Simulator", 3);
                return _acmData;
            }
        }
        /// <summary>
        /// When the input has no ACM data this falls back to the hardware overload, which also
        /// keeps any instance already cached; otherwise a simulator is built only if nothing is
        /// cached yet.
        /// </summary>
        public static IACMData MakeAcmDataApi(DeserializedACMData acmData)
        {
            if (acmData.AcmDataAccessor.AcmDataInfoPresentInSimulationInput == false)
            {
                _acmData = MakeAcmDataApi();
            }
            else
            {
                if (_acmData == null)
                {
                    _acmData = new ACMDataSim(acmData);
                    Logger.Write(String.Format("Simulating ACMData: value = {0:X}", 
                        acmData.AcmDataAccessor.AcmDate), "Simulator", 3);
                }
                else
                {
                    return _acmData;
                }
            }
            return _acmData;
        }
    }
}
