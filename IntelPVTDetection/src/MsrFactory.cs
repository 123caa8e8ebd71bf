/*
 * Keeps one shared IMsr for the process, made on the first MakeMsr call either as a hardware
 * reader or as a simulator over the given records; every later call until Reset returns that first
 * instance, whichever overload is used.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
 using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class MsrFactory
    {
        private static IMsr _msr;

        public static void Reset()
        {
            _msr = null;
        }

        public static IMsr MakeMsr()
        {
            if (_msr != null)
                return _msr;

            _msr = new MsrHw();
            Logger.Write("MSRs set to reading from hardware", "Simulator", 3);
            return _msr;
        }

        public static IMsr MakeMsr(List<MSR> msrStuff)
        {
            if (_msr != null)
                return _msr;

            _msr = new MsrSim(msrStuff);
            Logger.Write(string.Format("Simulating MSR calls: input contains {0} MSR values", msrStuff.Count), "Simulator", 3);
            return _msr;
        }

    }
}
