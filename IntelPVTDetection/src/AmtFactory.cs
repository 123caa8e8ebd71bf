/*
 * Keeps one static IAmtCmdResponseApi, either an AmtCommand for hardware or an AmtSim replaying
 * recorded command/response pairs. The first Make call after Reset chooses, and later calls return
 * that cached object regardless of arguments, so switching between hardware and simulation needs a
 * Reset in between.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.ME;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class AmtFactory
    {
        public static IAmtCmdResponseApi _amt;

        public static void Reset()
        {
            _amt = null;
        }
        public static IAmtCmdResponseApi MakeAmtCmdRspApi()
        {
            if (_amt != null)
            {
                return _amt;
            }
            else
            {
                _amt = new AmtCommand();
                Logger.Write("AmtCmdRsp set to reading from hardware", "Simulator", 3);
                return _amt;
            }
        }
        public static IAmtCmdResponseApi MakeAmtCmdRspApi(List<AMTData> cmdRsp)
        {
            if (_amt != null)
            {
                return _amt;
            }
            _amt = new AmtSim(cmdRsp);
            Logger.Write(String.Format("Simulating AmtCmdRsp calls: input contains {0} cmdRsp pairs", cmdRsp.Count),
                "Simulator", 3);
            return _amt;
        }
    }
}
