/*
 * Creates the process-wide processor model once. The first call picks either the hardware
 * ProcessorModel or a SimProcessorModel built from recorded MSRs. Every later call of either
 * overload returns that instance and ignores its argument, until Reset.
 */
using System;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    internal class ProcessorModelFactory
    {
        private static IProcessorModel _processorModel;

        public static void Reset()
        {
            _processorModel = null;
        }

        public static IProcessorModel MakeProcessorModel()
        {
            if (_processorModel != null)
            {
                return _processorModel;
            }
            _processorModel = new ProcessorModel();
            Logger.Write("ProcessorModel set to reading from hardware", "Simulator", (int)EventId.Info);
            return _processorModel;
        }

        public static IProcessorModel MakeProcessorModel(System.Collections.Generic.List<MSR> theMsrs)
        {
            if (_processorModel != null)
            {
                return _processorModel;
            }
            _processorModel = new SimProcessorModel(theMsrs);
            // The log line reports the package, core and thread counts that the simulated model
            // derived from the MSR list.
            Logger.Write(String.Format("Simulating the ProcessorModel: input contains {0} CpuPackages, {1} Cores, and {2} Threads", _processorModel.GetCPUs().Count, _processorModel.GetCores().Count, _processorModel.GetThreads().Count), "Simulator", (int)EventId.Info);
            return _processorModel;
        }
    }
}
