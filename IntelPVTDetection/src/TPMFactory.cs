/*
 * Caches one TPM command source for the process. It is either the hardware reader or a simulator
 * built from recorded command and reply pairs. The first call chooses it, and every later call
 * returns it until Reset.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class TPMFactory
    {
        /// <summary>
        /// Public, so other code can also replace or clear the cached source directly.
        /// </summary>
        public static ITpmCmdRsp _tpm;

        public static void Reset()
        {
            _tpm = null;
        }

        public static ITpmCmdRsp GetTpmCmdRsp()
        {
            if (_tpm != null)
                return _tpm;

            _tpm = new TpmHw();
            Logger.Write("TpmCmdRsp set to reading from hardware", "Simulator", 3);
            return _tpm;
        }

        public static ITpmCmdRsp GetTpmCmdRsp(List<TPMData> cmdRsp)
        {
            if (_tpm != null)
                return _tpm;

            _tpm = new TpmSim(cmdRsp);
            Logger.Write(string.Format("Simulating TpmCmdRsp calls: input contains {0} cmdRsp pairs", cmdRsp.Count), "Simulator", 3);
            return _tpm;
        }
    }
}
