/*
 * Runs a test policy on a simulation file through the conformance engine, blocking, and prints the
 * number of failed and passed test groups and the results XML:
 *
 *   mono RunPolicy.exe [policy.xml [simulation.xml]]
 *
 * Without arguments it runs the policy.xml and simulation.xml that ship beside the program. The
 * policy's folder is the data directory, where /File/… and /Xpath/… paths find their files.
 */
using System;
using System.IO;
using System.Xml;
using Intel.PVT.Conformance;

namespace Intel.PVT.Examples.RunPolicy
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string policy = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(dir, "policy.xml"));
            string simulation = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(dir, "simulation.xml"));

            using (var engine = new ConformanceEngine())
            {
                engine.UseSimulator = true;
                engine.SimulatorDataFile = simulation;
                engine.UvtDataDir = Path.GetDirectoryName(policy);
                using (XmlReader reader = XmlReader.Create(policy))
                {
                    engine.Initialize(reader, Path.GetFileName(policy), false);
                }

                int failed, passed;
                engine.RunAllTests(out failed, out passed);
                Console.WriteLine("Test groups failed: " + failed + ", passed: " + passed);
                Console.WriteLine(engine.Results);
            }
        }
    }
}
