/*
 * Builds one list of MSR values read from every CPU package and every hardware thread, using two
 * fixed address-to-name tables. The list is created lazily on the first GetMsrList call and then
 * kept in a static field shared by all callers. Each read is isolated: an unsupported or failing
 * MSR is logged and skipped, so the rest of the dump still runs. The combined list is sorted
 * before it is returned.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace PlatformDump
{
    public class MsrListFactory
    {
        /// <summary>
        /// Category passed to Logger.Write for every failed read.
        /// </summary>
        private const string THIS_MODULE = "MsrListCreator";

        /// <summary>
        /// Registers read once per package; their entries carry only the package id.
        /// </summary>
        private static readonly Dictionary<uint, string> PackageScopeMsrMap;

        /// <summary>
        /// Registers read once per thread; their entries carry package, parent and thread ids.
        /// </summary>
        private static readonly Dictionary<uint, string> ThreadScopeMsrMap;

        /// <summary>
        /// Static cache: it is filled by the first GetMsrList call or by the instance constructor,
        /// and after that every caller gets the same list object.
        /// </summary>
        private static List<MSR> _msrList = null;

        #region c'tor

        static MsrListFactory()
        {
            PackageScopeMsrMap =
                new Dictionary<uint, string>
                {
                    {CPU.MSR_0x17_IA32_PLATFORM_ID, "IA32_PLATFORM_ID"},
                    {CPU.MSR_0xCE_PLATFORM_INFO, "PLATFORM_INFO"},
                    {CPU.MSR_0x601_PP0_CURRENT_CONFIG, "PP0_CURRENT_CONFIG"},
                    {CPU.MSR_0x602_PP1_CURRENT_CONFIG, "PP1_CURRENT_CONFIG"},
                    {CPU.MSR_0x610_PACKAGE_POWER_LIMIT, "PACKAGE_POWER_LIMIT"},
                    {CPU.MSR_0x638_PP0_POWER_LIMIT, "PP0_POWER_LIMIT"},
                    {CPU.MSR_0x640_PP1_POWER_LIMIT, "PP1_POWER_LIMIT"},
                    {CPU.MSR_0x2E7_LT_CONTROL_STATUS, "LT_LOCK_MEMORY"},
                    {CPU.MSR_0x2C, "0x2C"},
                    {CPU.MSR_0xCD_FSB_CLOCK_STS, "FSB_CLOCK_STS"},
                    {CPU.MSR_0x110_PLAT_FRMW_PROT_CTRL, "PLAT_FRMW_PROT_CTRL"},
                    {CPU.MSR_0x2F4_UNCORE_EMRR_BASE, "UNCORE_EMRR_BASE"},
                    {CPU.MSR_0x2F5_UNCORE_EMRR_MASK, "UNCORE_EMRR_MASK"},
                    {CPU.MSR_0x4E0_SMM_FEATURE_CONTROL, "SMM_FEATURE_CONTROL"},
                    {CPU.MSR_0xC80_IA32_DEBUG_INTERFACE, "IA32_DEBUG_INTERFACE"},
                    {CPU.MSR_0x4E_PPIN_CTL, "PPIN_CTL"},
                    {CPU.MSR_0x194_FLEX_RATIO, "FLEX_RATIO"},
                    {CPU.MSR_0x1AA_MISC_PWR_MGMT, "MISC_PWR_MGMT"},
                    {CPU.MSR_0x1FC_MSR_POWER_CTL, "POWER_CTL"},
                    {CPU.MSR_0x13A_BOOT_GUARD_SACM_INFO, "BOOT_GUARD_SACM_INFO"},
                };

            ThreadScopeMsrMap =
                new Dictionary<uint, string>
                {
                    {CPU.MSR_0x3A_IA32_FEATURE_CONTROL, "IA32_FEATURE_CONTROL"},
                    {CPU.MSR_0x8B_IA32_BIOS_SIGN_ID, "IA32_BIOS_SIGN_ID"},
                    {CPU.MSR_0xFE_IA32_MTRRCAP, "IA32_MTRRCAP"},
                    {CPU.MSR_0x13C_FEATURE_CONFIG, "FEATURE_CONFIG"},
                    {CPU.MSR_0x1F2_SMRR_PHYSBASE, "SMRR_PHYSBASE"},
                    {CPU.MSR_0x1F3_SMRR_PHYSMASK, "SMRR_PHYSMASK"},
                    {CPU.MSR_0x1F4_EMRR_PHYSBASE, "EMRR_PHYSBASE"},
                    {CPU.MSR_0x1F5_EMRR_PHYSMASK, "EMRR_PHYSMASK"},
                    {CPU.MSR_0x1B_IA32_APIC_BASE, "IA32_APIC_BASE"},
                  {CPU.MSR_0xE2h_PKG_CST_CONFIG_CONTROL,"MSR_PKG_CST_CONFIG_CONTROL"},   
                };
        }

        /// <summary>
        /// Replaces the static cache for every caller, so a later GetMsrList returns this list
        /// without reading any hardware.
        /// </summary>
        public MsrListFactory(List<MSR> msrList)
        {
            _msrList = msrList;
        }

        #endregion

        public static List<MSR> GetMsrList()
        {
            // The list is built only while the cache is null. A non-null list, even an empty one,
            // is returned as it is.
            return _msrList ?? (_msrList = CreateMsrList());
        }

        private static List<MSR> CreateMsrList()
        {
            var result = new List<MSR>();
            IProcessorModel processorModel = DetectionEngine.ProcessorModel;
            // Packages are handled first, then threads. Sorting at the end puts the entries in one
            // order, so the output does not depend on the order in which the dictionaries are
            // enumerated.
            foreach (ICpuPackage cpuPackage in processorModel.GetCPUs())
            {
                foreach (KeyValuePair<uint, string> msrPair in PackageScopeMsrMap)
                {
                    try
                    {
                        // This throw is caught by the handler below, so an undefined MSR only adds
                        // a log line and the loop moves on to the next address.
                        if (!CPU.Instance.IsMsrDefined(msrPair.Key))
                        {
                            throw new DetectionException(
                                string.Format("Platform does not support MSR = 0x{0:X8}", msrPair.Key));
                        }
                        // On Broadwell and Haswell the EMRR names are kept. On other processors
                        // the same address is recorded under a PRMRR name; for example
                        // UNCORE_EMRR_BASE becomes UNCORE_PRMRR_BASE. The value that is read does
                        // not change.
                        if (msrPair.Value.Contains("EMRR"))
                        {
                            if (CPU.Instance.IsBroadwell || CPU.Instance.IsHaswell)
                            {
                                // ReadMsrWithLogicalProcessorAffinity runs the read on the given
                                // package, so each package adds its own entry for the same
                                // address.
                                result.Add(new MSR(msrPair.Key, msrPair.Value,
                                    DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrPair.Key, cpuPackage),
                                    cpuPackage.Id));
                            }
                            else
                            {
                                result.Add(new MSR(msrPair.Key, msrPair.Value.Replace("EMRR", "PRMRR"),
                                    DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrPair.Key, cpuPackage),
                                    cpuPackage.Id));
                            }
                        }
                        else
                        {
                            result.Add(new MSR(msrPair.Key, msrPair.Value,
                                DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrPair.Key, cpuPackage),
                                cpuPackage.Id));
                        }
                    }
                    catch (System.Exception e)
                    {
                        Logger.Write(
                            string.Format("Exception MSR {0} Addr = 0x{1:X}, error = {2}", msrPair.Value, msrPair.Key,
                                e.Message), THIS_MODULE, 1);
                    }
                }
            }

            // With P packages and T threads, the list holds at most P times 20 package entries
            // plus T times 10 thread entries.
            foreach (ICpuThread cpuThread in processorModel.GetThreads())
            {
                foreach (KeyValuePair<uint, string> msrPair in ThreadScopeMsrMap)
                {
                    try
                    {
                        if (!CPU.Instance.IsMsrDefined(msrPair.Key))
                        {
                            throw new DetectionException(
                                string.Format("Platform does not support MSR = 0x{0:X8}", msrPair.Key));
                        }
                        if (msrPair.Value.Contains("EMRR"))
                        {
                            if (CPU.Instance.IsBroadwell || CPU.Instance.IsHaswell)
                            {
                                // Parent.Parent.Id is the package id; Parent.Id and Id identify
                                // the thread within it.
                                result.Add(new MSR(msrPair.Key, msrPair.Value,
                                    DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrPair.Key, cpuThread),
                                    cpuThread.Parent.Parent.Id, cpuThread.Parent.Id,
                                    cpuThread.Id));
                            }
                            else
                            {
                                result.Add(new MSR(msrPair.Key, msrPair.Value.Replace("EMRR", "PRMRR"),
                                    DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrPair.Key, cpuThread),
                                    cpuThread.Parent.Parent.Id, cpuThread.Parent.Id,
                                    cpuThread.Id));
                            }
                        }
                        else
                        {
                            result.Add(new MSR(msrPair.Key, msrPair.Value,
                                DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrPair.Key, cpuThread),
                                cpuThread.Parent.Parent.Id, cpuThread.Parent.Id, cpuThread.Id));
                        }
                    }
                    catch (System.Exception e)
                    {
                        Logger.Write(
                            string.Format("Exception MSR {0} Addr = 0x{1:X}, error = {2}", msrPair.Value, msrPair.Key,
                                e.Message), THIS_MODULE, 1);
                    }
                }
            }
            // Uses MSR's own ordering.
            result.Sort();
            return result;
        }
    }
}
