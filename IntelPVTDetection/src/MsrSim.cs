/*
 * Answers MSR reads from the records in the simulation input rather than hardware, and throws when
 * no record fits. ReadMSR picks among records with the requested address by checking which
 * simulated package or thread currently has affinity in the engine's processor model.
 * ReadMsrWithLogicalProcessorAffinity instead matches records against an explicitly given package
 * or thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using ILogicalProcessor = Intel.PVT.Common.ILogicalProcessor;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Class for simulating MSR reads using the sim input xml
    /// </summary> 
    public class MsrSim : IMsr
    {
        private readonly List<MSR> _msrList;
 
        public MsrSim(List<MSR> msrs)
        {
            // The list is kept by reference, so later changes the caller makes to it are seen by
            // reads.
            _msrList = msrs;
        }

        public ulong ReadMSR(uint msrAddress)
        {
            var msrsWithMatchingAddress = _msrList.FindAll(m => m.Address == msrAddress);
            if (msrsWithMatchingAddress.Count == 0)
            {
                throw new Exception(
                        string.Format("Simulator -> MsrSim.ReadMSR(): no MSRS with address 0x{0:X} exists in the simulation input", msrAddress));
            }

            // Every package from the processor model is cast to SimCpuPackage, so a model holding
            // other package types throws InvalidCastException here.
            var simulatedPackagesWithAffinity = DetectionEngine.ProcessorModel.GetCPUs().Cast<SimCpuPackage>().ToList().FindAll(m => m.HasAffinity);
            if (simulatedPackagesWithAffinity.Count > 1)
            { 
                throw new Exception("Simulator, MsrSim.ReadMSR(): More than 1 Simulated CpuPackages have affinity");
            }

            // With exactly one package having affinity, the first record with that package id
            // wins; if none matches, the search goes on to thread affinity.
            if (simulatedPackagesWithAffinity.Count == 1)
            {
                foreach (MSR msr in msrsWithMatchingAddress)
                {
                    if (msr.CpuPackageId == simulatedPackagesWithAffinity[0].Id)
                    {
                        return msr.Value;
                    }
                }
            }

            var simulatedThreadsWithAffinity = DetectionEngine.ProcessorModel.GetThreads().Cast<SimCpuThread>().ToList().FindAll(m => m.HasAffinity);
            if (simulatedThreadsWithAffinity.Count == 0)
            {
                Logger.Write(string.Format("Simulator->MsrSim.ReadMSR(): No threads have affinity for MSR with address=0x{0:X}", msrAddress), "Simulator", 3);
                // With no package match and no thread affinity, the first record in input order is
                // returned, whatever its package, core or thread.
                return msrsWithMatchingAddress[0].Value;
            }

            if (simulatedThreadsWithAffinity.Count == 1)
            {
                var thread = simulatedThreadsWithAffinity[0];
                foreach (var msr in msrsWithMatchingAddress)
                {
                    // A thread's Parent is matched against the core id and the Parent's Parent
                    // against the package id, so all three must match; thread 1 on core 2 of
                    // package 0 needs a record with Thread=1, Core=2 and CpuPackage=0.
                    if(msr.CpuHyperThreadId == thread.Id && msr.CpuPackageId == thread.Parent.Parent.Id && msr.CpuCoreId == thread.Parent.Id)
                    {
                        return msr.Value;
                    }
                }
            }

            // Reached when more than one thread has affinity, or when the single thread with
            // affinity has no matching record.
            throw new Exception(string.Format("Simulator->MsrSim.ReadMSR(): Failure MSR address={0:X}, packagesWithAffinity={1}, threads with Affinity={2}", 
                msrAddress, simulatedPackagesWithAffinity.Count, simulatedThreadsWithAffinity.Count));
        }

        public ulong ReadMsrWithLogicalProcessorAffinity(uint msrAddress, ILogicalProcessor logicalProcessorToReadFrom)
        {
            var msrsWithMatchingAddress = _msrList.FindAll(m => m.Address == msrAddress);
            if (msrsWithMatchingAddress.Count == 0)
            {
                throw new Exception(
                        string.Format("Simulator -> MsrSim.ReadMSR(): no MSRS with address 0x{0:X} exists in the simulation input", msrAddress));
            }

            var matchingMsrs = new List<MSR>();
            // The type comparison is exact: only a SimCpuPackage or SimCpuThread can match
            // records, and any other type, including a subclass, leaves matchingMsrs empty and
            // ends in the exception below.
            if (logicalProcessorToReadFrom.GetType() == typeof(SimCpuPackage))
            {
                matchingMsrs.AddRange(msrsWithMatchingAddress.FindAll(m => m.CpuPackageId == logicalProcessorToReadFrom.Id));
            }
            else if (logicalProcessorToReadFrom.GetType() == typeof(SimCpuThread))
            {
                SimCpuThread thread = logicalProcessorToReadFrom as SimCpuThread;
                if(thread == null)
                {
                    throw new Exception("invalid cast of ILogicalProcessor to SimCpuThread");
                }
                matchingMsrs.AddRange(msrsWithMatchingAddress.FindAll(m => m.CpuPackageId == thread.Parent.Parent.Id 
                                                                            && m.CpuCoreId == thread.Parent.Id
                                                                            && m.CpuHyperThreadId == thread.Id));
            }

            if (matchingMsrs.Count == 0)
            {
                //This exception is throw out for now, but this method could be used by more than
                //just SMT and SMX checks... so if that ever becomes true the exception should be removed
                //and instead we should return the value of whatevery matched.
                throw new Exception(
                    string.Format("Simulator -> MsrSim.ReadMsrWithLogicalProcessorAffinity(): no MSRS with address 0x{0:X} exists in the simulation input that matches logicalProcess type={1}, id={2}", 
                        msrAddress, logicalProcessorToReadFrom.GetType(), logicalProcessorToReadFrom.Id));
            }

            // When several records match, for example a package match over records for many cores,
            // the first in input order is returned.
            return matchingMsrs[0].Value;
        }
    }
}
