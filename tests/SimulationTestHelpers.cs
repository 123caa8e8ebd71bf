/*
 * What the tests that run detection code on a simulation file share: pieces of a simulation file
 * (the MCFG table, the LPC and host bridges, SMBIOS type 1, IA32_FEATURE_CONTROL of four threads,
 * a PCI device from its registers), the smallest whole file, a fresh AppDomain per job, and the
 * dispatcher as the conformance engine joins it. DetectionEngine, its factories (the MSR, CPUID and processor model factories
 * have no Reset) and the category singletons keep their state in static fields for the whole
 * process, so each job runs in a fresh AppDomain and hands back what it read as name/value text.
 * Only strings cross back: the project's exceptions are not serializable, and one crossing the
 * domain can bring Mono's test host down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Intel.PVT.Detection;
using Intel.PVT.DetectionEngineDispatcher;
using Xunit;

// Test collections run one after another: Mono's test host can crash when several collections
// create and unload AppDomains at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.PVT.Tests
{
    internal static class SimulationTestHelpers
    {
        #region simulation files

        /// <summary>
        /// An MCFG table, inside AcpiTables: base E0000000, segment 0, buses 0-FF, valid checksum.
        /// Indented, as the section readers need.
        /// </summary>
        internal const string McfgTable = @"
		<AcpiTable TableName=""MCFG"">
			<Data numBytes=""60"">
				4D 43 46 47 3C 00 00 00 01 76 49 4E 54 45 4C 20
				4B 42 4C 2D 55 4C 54 20 01 00 00 00 49 4E 54 4C
				27 05 16 20 00 00 00 00 00 00 00 00 00 00 00 E0
				00 00 00 00 00 00 00 FF 00 00 00 00
			</Data>
		</AcpiTable>";

        /// <summary>
        /// The Sunrise Point-LP LPC bridge 0:31:0 (8086:9D58), inside PciConfig. With an MCFG table
        /// and one PCI device the engine reads PCI config space from the file, not the hardware.
        /// </summary>
        internal const string LpcBridge = @"
		<PCIDevice Seg=""0"" Bus=""0"" Dev=""31"" Function=""0"">
			<Description DeviceId=""9D58"" VendorId=""8086"" />
			<Data numBytes=""16"">
				86 80 58 9D 07 00 10 02 21 00 01 06 00 00 00 00
			</Data>
		</PCIDevice>";

        /// <summary>
        /// The Kaby Lake host bridge 0:0:0 (8086:5904), inside PciConfig.
        /// </summary>
        internal static readonly string KabyLakeHostBridge = Pci(0, 0, 16, 0, 0x59048086, 4, 4, 0x20900006, 4, 8, 0x06000002, 4);

        /// <summary>
        /// The MCFG table and the LPC bridge: what the detection engine needs to set up its
        /// simulated interfaces without hardware.
        /// </summary>
        internal const string LpcSimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + McfgTable + @"
	</AcpiTables>
	<PciConfig>" + LpcBridge + @"
	</PciConfig>
</PlatformDumpContainer>";

        /// <summary>
        /// SMBIOS 3.1 with one type 1 table whose strings are "Intel" and "PVT".
        /// </summary>
        internal const string SmbiosType1 = @"
	<SMBIOSTables MajorVersion=""3"" MinorVersion=""1"">
		<SMBIOSTable TableType=""1"">
			<Data numBytes=""19"">
				01 08 01 00 01 02 00 00 49 6E 74 65 6C 00 50 56 54 00 00
			</Data>
		</SMBIOSTable>
	</SMBIOSTables>";

        /// <summary>
        /// IA32_FEATURE_CONTROL (3Ah) of one package of two cores of two threads, inside MSRs: 5
        /// (locked, VMX outside SMX) but for the last thread's value.
        /// </summary>
        internal static string FeatureControlMsrs(string lastThread)
        {
            return @"
		<MSR CpuPackage=""0"" Core=""0"" Thread=""0"" Address=""3A"" Value=""5"" MSR_Name=""IA32_FEATURE_CONTROL"" />
		<MSR CpuPackage=""0"" Core=""0"" Thread=""1"" Address=""3A"" Value=""5"" MSR_Name=""IA32_FEATURE_CONTROL"" />
		<MSR CpuPackage=""0"" Core=""1"" Thread=""0"" Address=""3A"" Value=""5"" MSR_Name=""IA32_FEATURE_CONTROL"" />
		<MSR CpuPackage=""0"" Core=""1"" Thread=""1"" Address=""3A"" Value=""" + lastThread + @""" MSR_Name=""IA32_FEATURE_CONTROL"" />";
        }

        /// <summary>
        /// A PCIDevice on bus 0 with size bytes of configuration space, zero but for the
        /// little-endian registers given as offset, value, width triples (the IDs at offset 0 too).
        /// </summary>
        internal static string Pci(int device, int function, int size, params ulong[] registers)
        {
            var bytes = new byte[size];
            for (int i = 0; i < registers.Length; i += 3)
            {
                for (int b = 0; b < (int)registers[i + 2]; b++)
                {
                    bytes[(int)registers[i] + b] = (byte)(registers[i + 1] >> (8 * b));
                }
            }
            return string.Format(@"
		<PCIDevice Seg=""0"" Bus=""0"" Dev=""{0}"" Function=""{1}"">
			<Description DeviceId=""{2:X4}"" VendorId=""{3:X4}"" />
			<Data numBytes=""{4}"">{5}</Data>
		</PCIDevice>", device, function, bytes[2] | bytes[3] << 8, bytes[0] | bytes[1] << 8, size, Hex(bytes));
        }

        /// <summary>
        /// The bytes as a simulation file's data: two hex digits each, separated by spaces.
        /// </summary>
        internal static string Hex(byte[] bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        #endregion

        #region fresh domain

        /// <summary>
        /// Called in the fresh domain: records a value that RunInFreshDomain hands back.
        /// </summary>
        internal static void Report(string name, string value)
        {
            var read = (List<string>)AppDomain.CurrentDomain.GetData("read") ?? new List<string>();
            read.Add(name + "=" + value);
            AppDomain.CurrentDomain.SetData("read", read);
        }

        /// <summary>
        /// Runs job in a new AppDomain, with content (if any) written to a file whose path the job
        /// reads as the "file" datum, and returns what the job reported.
        /// </summary>
        internal static Dictionary<string, string> RunInFreshDomain(CrossAppDomainDelegate job, string content)
        {
            return RunInFreshDomain(job, content, null);
        }

        private static Dictionary<string, string> RunInFreshDomain(CrossAppDomainDelegate job, string content, string[] paths)
        {
            string file = Path.GetTempFileName();
            AppDomain domain = AppDomain.CreateDomain("SimulationTestHelpers", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                File.WriteAllText(file, content ?? string.Empty);
                domain.SetData("file", file);
                domain.SetData("paths", paths);
                domain.DoCallBack(job);
                var read = new Dictionary<string, string>();
                foreach (string line in (List<string>)domain.GetData("read") ?? new List<string>())
                {
                    read[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
                return read;
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        /// <summary>
        /// The dispatcher as the conformance engine joins it, answering the [Pvt] paths of the
        /// Detection assembly.
        /// </summary>
        internal static DetectionEngineDispatcher.DetectionEngineDispatcher NewDispatcher()
        {
            var dispatcher = new DetectionEngineDispatcher.DetectionEngineDispatcher();
            dispatcher.AddDetector(new SystemInstrumentationDetector());
            return dispatcher;
        }

        /// <summary>
        /// Loads the simulation file in a fresh AppDomain and asks the dispatcher for each path.
        /// An answer is the value as a string, or "Type: message" of what the getter threw; the
        /// file must load.
        /// </summary>
        internal static Dictionary<string, string> AskPaths(string simFile, params string[] paths)
        {
            Dictionary<string, string> read = RunInFreshDomain(AskPathsInDomain, simFile, paths);
            string error;
            Assert.False(read.TryGetValue("initialize", out error), error);
            return read;
        }

        private static void AskPathsInDomain()
        {
            try
            {
                DetectionEngine.InitializeInterfaces((string)AppDomain.CurrentDomain.GetData("file"));
            }
            catch (Exception e)
            {
                Report("initialize", e.ToString());
                return;
            }
            ReportPaths((string[])AppDomain.CurrentDomain.GetData("paths"));
        }

        /// <summary>
        /// Called in the fresh domain: asks the dispatcher for each path and records the value,
        /// or "Type: message" of what the getter threw.
        /// </summary>
        internal static void ReportPaths(IEnumerable<string> paths)
        {
            var dispatcher = NewDispatcher();
            foreach (string path in paths)
            {
                try
                {
                    Report(path, dispatcher.DetectIngredient<string>(path));
                }
                catch (Exception e)
                {
                    Exception thrown = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Report(path, thrown.GetType().Name + ": " + thrown.Message);
                }
            }
        }

        #endregion
    }
}
