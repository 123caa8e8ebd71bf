/*
 * Runs ConformanceEngine end to end in simulator mode: each test writes a policy of TestGroup and
 * TestTerm elements into its own temporary folder, points the engine at the LPC simulation file,
 * runs it and parses the XML results to check pass flags, warnings, errors and detected values.
 * Start writes the files and initializes the engine, StartAndRun also runs every group, and Named
 * and Passed find result elements by their Name attribute. Every engine is disposed by a using
 * block before the next is made, because only one may exist at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Intel.Cryptography;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Conformance;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// The engine holds a named mutex and the detection engine's static state, so its tests run
    /// alone.
    /// </summary>
    [CollectionDefinition("Conformance engine", DisableParallelization = true)]
    public class ConformanceEngineCollection
    {
    }

    /// <summary>
    /// The conformance engine's jobs and the evaluation rules they rest on, run through
    /// ConformanceEngine on a simulation file and policies written here. Paths are those of the
    /// detection Test.cs fixture: /Test/TestUlong = 42, /Test/InstanceArray has 10 elements whose testUlong
    /// is 43 and whose own elements' testUlong is 44.
    /// </summary>
    [Collection("Conformance engine")]
    public class ConformanceTests : IDisposable
    {
        /// <summary>
        /// Most terms compare this path with 42, which passes, or 7, which fails, so ReqVal alone
        /// decides a term's outcome.
        /// </summary>
        private const string TestUlong = "/Test/TestUlong";

        /// <summary>
        /// xUnit makes a new instance per test, and the GUID gives each one its own folder, so one
        /// test's policy, simulation, data and forms files never meet another's.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ConformanceTests" + Guid.NewGuid().ToString("N"));

        public ConformanceTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive, because a test writes several files into the folder.
            Directory.Delete(_dir, true);
        }

        #region Helpers

        /// <summary>
        /// Overwrites any file of that name and returns its full path, ready to hand to the engine
        /// or an XmlReader.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static string Group(string name, string attributes, params string[] terms)
        {
            // Attributes are pasted in raw, so callers pass whole fragments such as "Op='OR'";
            // Group("One", "", t) gives "<TestGroup Name='One' >t</TestGroup>".
            return "<TestGroup Name='" + name + "' " + attributes + ">" + string.Concat(terms) + "</TestGroup>";
        }

        private static string Query(string type, string name, string attributes, string term)
        {
            // The type becomes xsi:type, such as QueryAll or QuerySome, and the group walks
            // /Test/InstanceArray, so the term inside uses a path relative to each element, such
            // as ./testUlong.
            return Group(name, "xsi:type='" + type + "' Path='/Test/InstanceArray' " + attributes, term);
        }

        private static string Ulong(string name, string path, string op, string reqVal, string attributes = "")
        {
            // Builds a BinaryTestOfUInt64 term; reqVal may also be a path, which
            // RequiredValuesByPathAndDetectionErrors relies on.
            return "<TestTerm xsi:type='BinaryTestOfUInt64' Name='" + name + "' Path='" + path + "' Op='" + op + "' ReqVal='" + reqVal + "' " + attributes + "/>";
        }

        /// <summary>
        /// Writes the simulation file and a policy of the given groups, and initializes an engine
        /// on them (the data directory and the forms database are this test's folder).
        /// </summary>
        private ConformanceEngine Start(string groups, string op = "AND")
        {
            // The root declares the xsi prefix that every xsi:type in the groups needs; op becomes
            // the TestSpec Operator that combines the group results, AND unless a test passes OR.
            string policy = Write("policy.xml",
                "<TestPolicy xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' ProductionStatus='BETA' TargetApp='BVT'>" +
                "<ConfigFileVersion>1</ConfigFileVersion><TestSpec El='Gold' Operator='" + op + "'>" + groups + "</TestSpec></TestPolicy>");
            var engine = new ConformanceEngine();
            // If any setup step or Initialize throws, the engine is disposed before rethrowing,
            // since a live engine stops the next test from creating one; on success the caller's
            // using takes ownership.
            try
            {
                // All settings are made before Initialize reads the policy.
                engine.UseSimulator = true;
                engine.SimulatorDataFile = Write("sim.xml", LpcSimFile);
                // Relative /Xpath and /File paths such as data.xml are looked up in this folder,
                // which is why tests write their data files into it.
                engine.UvtDataDir = _dir;
                engine.FormsDatabaseFilePath = Path.Combine(_dir, "FormsDB.xml");
                using (XmlReader reader = XmlReader.Create(policy))
                {
                    engine.Initialize(reader, "policy.xml", false);
                }
                return engine;
            }
            catch
            {
                engine.Dispose();
                throw;
            }
        }

        private ConformanceEngine StartAndRun(string groups, string op = "AND")
        {
            // The counts are dropped; callers read engine.Results instead.
            ConformanceEngine engine = Start(groups, op);
            int failed, passed;
            engine.RunAllTests(out failed, out passed);
            return engine;
        }

        /// <summary>
        /// The result element (group or term) of the given name.
        /// </summary>
        internal static XElement Named(XDocument results, string name)
        {
            // First throws when no element matches, so a misspelled name fails the test outright;
            // with duplicate names the earliest in document order wins.
            return results.Descendants().First(e => e.Name.LocalName.StartsWith("Test") && (string)e.Attribute("Name") == name);
        }

        private static bool Passed(XDocument results, string name)
        {
            // The explicit bool cast parses "true" or "false" and throws if the element has no
            // TestPass attribute.
            return (bool)Named(results, name).Attribute("TestPass");
        }

        /// <summary>
        /// Reverses AESCrypto: the key is the SHA-256 of the key text, the IV leads the output.
        /// </summary>
        private static string Decrypt(byte[] cipher, string key)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                // SHA-256 of the UTF-8 key text yields 32 bytes, so this is AES-256.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // The first 16 bytes, one AES block, are the IV.
                aes.IV = cipher.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // The ciphertext starts after the IV; with Aes.Create's CBC and PKCS7
                    // defaults, a 48-byte input decrypts its last 32 bytes and strips the padding.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 16, cipher.Length - 16));
                }
            }
        }

        #endregion

        #region Jobs

        [Fact]
        public void RunsAPolicyBlocking()
        {
            // Pass and Count pass and Fail fails, so the counts below are per group: one failed,
            // two passed.
            using (ConformanceEngine engine = Start(
                Group("Pass", "", Ulong("Ulong", TestUlong, "EQ", "42")) +
                Group("Fail", "", Ulong("Wrong", TestUlong, "EQ", "7")) +
                Group("Count", "", Ulong("Instances", "/Test/InstanceArray/Count", "EQ", "10"))))
            {
                int failed, passed;
                engine.RunAllTests(out failed, out passed);

                Assert.Equal(1, failed);
                Assert.Equal(2, passed);
                Assert.False(engine.SimulatorInputSigValid);     // the simulation file is not signed
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal("false", (string)results.Root.Element("TestSpec.Results").Attribute("Pass"));
                // A failing term still records what it detected, here 42.
                Assert.Equal("42", (string)Named(results, "Wrong").Attribute("DetectedValue"));
            }
        }

        [Fact]
        public void RunsOnAWorkerThreadWithProgressAndStops()
        {
            string term = Ulong("Ulong", TestUlong, "EQ", "42");
            using (ConformanceEngine engine = Start(Group("One", "", term) + Group("Two", "", term) + Group("Three", "", term)))
            {
                var calls = new List<string>();
                var finished = new ManualResetEvent(false);
                // The callback runs on the worker thread once when each group starts and once when
                // it ends; the list is only read after that thread has finished.
                engine.RunAllTests_start(this, (name, pass, continueRunning, started) =>
                {
                    calls.Add(started ? "start " + name : "end " + name + " " + pass + " " + continueRunning);
                    if (started && name == "Two")
                    {
                        engine.RunAllTests_stop();      // seen when the group in progress ends
                    }
                    // The last end callback carries continueRunning false, which is what releases
                    // the wait below.
                    if (!started && !continueRunning)
                    {
                        finished.Set();
                    }
                });
                // The 60-second limit keeps a hung worker from blocking the run; after the signal
                // the private worker thread is joined, so calls and Results are complete before
                // the asserts.
                Assert.True(finished.WaitOne(60000));
                ((Thread)typeof(ConformanceEngine).GetField("_pvtThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine)).Join();

                // Two still runs to its end with continueRunning false, and Three never starts.
                Assert.Equal(new[] { "start One", "end One True True", "start Two", "end Two True False" }, calls);
                // Only the two groups that ran have results.
                Assert.Equal(2, XDocument.Parse(engine.Results).Descendants("TestGroups.Results").Count());
            }
        }

        [Fact]
        public void RunsOneTestByName()
        {
            using (ConformanceEngine engine = Start(
                Group("First", "", Ulong("Ulong", TestUlong, "EQ", "42")) +
                Group("Stopper", "Action='FAIL_STOP'", Ulong("Wrong", TestUlong, "EQ", "7"))))
            {
                bool pass, completed, continueRunning;
                // TestNames lists group names in policy order.
                Assert.Equal(new[] { "First", "Stopper" }, engine.TestNames);

                // Running Stopper alone leaves First unrun, so First has no results yet; its
                // FAIL_STOP failure reports continueRunning false.
                engine.RunTest("Stopper", out pass, out completed, out continueRunning);
                Assert.False(pass);
                Assert.True(completed);
                Assert.False(continueRunning);
                Assert.Null(engine.GetNamedTestResults("First"));

                engine.RunTest("First", out pass, out completed, out continueRunning);
                Assert.True(pass);
                Assert.True(continueRunning);
                Assert.Equal("true", (string)XDocument.Parse(engine.GetNamedTestResults("First")).Root.Attribute("TestPass"));
                // A name that matches no group throws instead of reporting a failure.
                Assert.Throws<ArgumentException>(() => engine.RunTest("None", out pass, out completed, out continueRunning));
            }
        }

        [Fact]
        public void EncryptsResultsAndWritesTheSubmissionFiles()
        {
            string term = Ulong("Ulong", TestUlong, "EQ", "42");
            using (ConformanceEngine engine = StartAndRun(Group("One", "", term) + Group("Two", "", term) + Group("Three", "", term)))
            {
                Assert.Equal("AES", engine.GetEncryptionMethod());
                // EncryptedResults uses the same IV-first layout that Decrypt reverses.
                XDocument results = XDocument.Parse(Decrypt(engine.EncryptedResults, "<RESULTS_KEY_PLACEHOLDER>"));
                Assert.Equal("AES", (string)results.Root.Attribute("EncryptionMethod"));

                // The SCTU report is encrypted the same way, under Constants.ConformanceAESKey.
                XDocument sctu = XDocument.Parse(Decrypt(PortalResultsFormatter.GenerateEncryptedSctuResults(engine), Constants.ConformanceAESKey));
                Assert.Equal("SCTU", sctu.Root.Name.LocalName);
                Assert.Equal("PASS", (string)sctu.Root.Element("TestReport").Element("Summary").Element("Level").Attribute("Result"));
                Assert.Equal(3, sctu.Root.Element("TestPolicy.Result").Descendants("TestGroups.Results").Count());

                // Asking for Silver on a spec named Gold reports Silver as FAIL next to the
                // detected Gold, which passed.
                XDocument audit = XDocument.Parse(PortalResultsFormatter.GenerateEauditResults(engine, "Silver", false));
                XElement level = audit.Root.Element("TestReport").Element("Summary").Element("Level");
                Assert.Equal("SCTUeAudit", audit.Root.Name.LocalName);
                Assert.Equal(new[] { "Silver", "FAIL", "Gold", "PASS" },
                    new[] { "Name", "Result", "DetectedLevelName", "DetectedResult" }.Select(a => (string)level.Attribute(a)));
            }
        }

        [Fact]
        public void ASmallPolicyUnderAnotherCultureRunsToCompletionAndEncrypts()
        {
            // A policy's numbers are invariant text whatever the machine's culture; a data set and
            // a version range complete like any term; a report of one group still encrypts.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");    // ',' is its decimal point
            // Read by the Version term's /Xpath path.
            Write("data.xml", "<results xmlns='http://www.bapco.com'><version>11.2.3</version></results>");
            try
            {
                // The set's one value is 42, so its average beats 41.5 only if the policy text is
                // parsed invariantly; under de-DE rules "41.5" would not read as forty-one and a
                // half.
                using (ConformanceEngine engine = StartAndRun(Group("One", "",
                    "<TestTerm xsi:type='DataSetForOps' Name='Set' Path='/Set'>" +
                    "<TestTerm xsi:type='InfoTest' Name='a' Path='/Test/TestUlong' DataType='DECIMAL' /></TestTerm>",
                    "<TestTerm xsi:type='BinaryTestOfDecimal' Name='Decimal' Path='/Set/Average' Op='GT' ReqVal='41.5' />",
                    "<TestTerm xsi:type='TernaryTestOfVersion' Name='Version' Path='/Xpath/data.xml#/data:results/data:version' Op='RANGE' ReqVal='11.0.0.0' ReqVal2='11.x.x.x' />")))
                {
                    XDocument results = XDocument.Parse(engine.Results);
                    Assert.True(Passed(results, "Decimal"));
                    XElement spec = results.Root.Element("TestSpec.Results");
                    Assert.Equal(new[] { "true", "false" }, new[] { "TestSpec.RanToCompletion", "Error" }.Select(a => (string)spec.Attribute(a)));
                }
                using (ConformanceEngine engine = StartAndRun(Group("One", "", Ulong("Ulong", TestUlong, "EQ", "42"))))
                {
                    Assert.Equal("SCTU", XDocument.Parse(Decrypt(PortalResultsFormatter.GenerateEncryptedSctuResults(engine), Constants.ConformanceAESKey)).Root.Name.LocalName);
                }
            }
            finally
            {
                // Restored in finally so that later tests on this thread keep the original
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TwoMatricesScoreTheSameVectorsAlike()
        {
            // Both matrices take the larger of the two "Numbers" points, 3.
            Func<string, string, string, string> scored = (reqVal, op, points) =>
                "<TestTerm xsi:type='BinaryTestOfUInt64' Name='" + op + "' Path='" + TestUlong + "' Op='" + op + "' ReqVal='" + reqVal + "'>" +
                "<Vector Name='Numbers' ResultsAchieved='" + op + " " + reqVal + "' Points='" + points + "' /></TestTerm>";
            // Each matrix selects the largest Points among the Numbers vectors achieved: 42 EQ 42
            // earns 3, 42 GE 32 earns 1, and max 3 equals ReqVal; the second matrix passing shows
            // the first left the vectors unchanged.
            Func<string, string> matrix = name =>
                "<TestTerm xsi:type='InnovationMatrixTest' Name='" + name + "' Op='EQ' ReqVal='3' SelectSingleValue='Numbers,max' />";
            using (ConformanceEngine engine = StartAndRun(Group("Scored", "", scored("42", "EQ", "3"), scored("32", "GE", "1")) +
                Group("Matrices", "", matrix("First"), matrix("Second"))))
            {
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal(new[] { true, true }, new[] { "First", "Second" }.Select(n => Passed(results, n)));
            }
        }

        [Fact]
        public void CarriesApplicationAndFormsDataInTheResults()
        {
            // Written at the engine's FormsDatabaseFilePath, so /Forms/Battery/Capacity detects 45
            // from it.
            string db = Write("FormsDB.xml",
                "<BvtFormDb Version='1.0'><Form Name='Battery'><Field Name='Capacity' Value='45' /></Form>" +
                "<Form Name='Other'><Field Name='X' Value='1' /></Form></BvtFormDb>");
            using (ConformanceEngine engine = StartAndRun(Group("Forms", "", Ulong("Capacity", "/Forms/Battery/Capacity", "EQ", "45"))))
            {
                engine.AddApplicationData("Tester Comment", "cleared");
                // Clearing drops the earlier entry, so only Tester Name reaches the results.
                engine.ClearApplicationData();
                engine.AddApplicationData("Tester Name", "Ann");
                engine.AddFormsDataToXMLResult(db);
                // Only the Battery form is kept in the results, though the database holds two.
                engine.FormsToKeep(new List<string> { "Battery" });
                engine.SetResultFileFormatVersion("1.0");

                XDocument results = XDocument.Parse(engine.Results);
                Assert.True(Passed(results, "Capacity"));
                Assert.Equal("Tester Name=Ann", string.Join(";", results.Root.Elements("AppData").Select(a => a.Attribute("Name").Value + "=" + a.Attribute("Value").Value)));
                Assert.Equal(new[] { "Battery" }, results.Root.Element("BvtFormDb").Elements("Form").Select(f => (string)f.Attribute("Name")));
                Assert.Equal("1.0", (string)results.Root.Attribute("ResultFileFormatVersion"));
                // The SCTU client info takes the tester name from the Tester Name application
                // data.
                XDocument sctu = XDocument.Parse(PortalResultsFormatter.GenerateSctuResults(engine, null, null));
                Assert.Equal("Ann", (string)sctu.Root.Element("TestReport").Element("ClientInfo").Element("TesterName"));
            }
        }

        [Fact]
        public void AllowsOneEngineAtATime()
        {
            using (new ConformanceEngine())
            {
                // A second engine cannot be made while the first exists.
                Assert.Throws<EngineException>(() => new ConformanceEngine());
            }
            // Once the first is disposed, a new engine can be created again.
            new ConformanceEngine().Dispose();
        }

        #endregion

        #region Evaluation rules

        [Fact]
        public void FoldsAndOrListsAndWarnings()
        {
            using (ConformanceEngine engine = StartAndRun(
                Group("Or", "Op='OR'", Ulong("Or fail", TestUlong, "EQ", "7"), Ulong("Or pass", TestUlong, "EQ", "42", "WarningType='NORMAL'")) +
                Group("Warn terms", "",
                    Ulong("Warn fail", TestUlong, "EQ", "7", "WarningType='WARN_FAIL'"),
                    Ulong("Warn pass", TestUlong, "EQ", "42", "WarningType='WARN_PASS'"),
                    Ulong("Warn always", TestUlong, "EQ", "7", "WarningType='WARN_ALWAYS'")) +
                Group("Warn group", "WarningType='WARN_FAIL'", Ulong("Fails", TestUlong, "EQ", "7"))))
            {
                XDocument results = XDocument.Parse(engine.Results);
                // OR passes on its one passing term.
                Assert.True(Passed(results, "Or"));
                Assert.False((bool)Named(results, "Or fail").Attribute("DisplayInReport"));   // hidden in a passing OR
                // A group holding warning terms reports INTERNAL_WARNING rather than WARNING.
                Assert.Equal("INTERNAL_WARNING", (string)Named(results, "Warn terms").Attribute("TestWarning"));
                foreach (string name in new[] { "Warn terms", "Warn fail", "Warn pass", "Warn always", "Warn group" })
                {
                    // Warning terms and the warning group count as passed even where their
                    // comparison fails, as EQ 7 does for Warn fail, Warn always and Fails.
                    Assert.True(Passed(results, name));
                }
                Assert.Equal(new[] { "WARNING", "WARNING", "WARNING", "WARNING" },
                    new[] { "Warn fail", "Warn pass", "Warn always", "Warn group" }.Select(n => (string)Named(results, n).Attribute("TestWarning")));
                Assert.Equal("true", (string)results.Root.Element("TestSpec.Results").Attribute("Pass"));
            }

            // Under OR, a failing AND group and a warning group (which does not count) fail the spec.
            using (ConformanceEngine engine = StartAndRun(
                Group("And", "", Ulong("And pass", TestUlong, "EQ", "42"), Ulong("And fail", TestUlong, "EQ", "7")) +
                Group("Warn pass group", "WarningType='WARN_PASS'", Ulong("Passes", TestUlong, "EQ", "42")), "OR"))
            {
                XDocument results = XDocument.Parse(engine.Results);
                Assert.False(Passed(results, "And"));
                Assert.Equal("WARNING", (string)Named(results, "Warn pass group").Attribute("TestWarning"));
                Assert.Equal("false", (string)results.Root.Element("TestSpec.Results").Attribute("Pass"));
            }
        }

        [Theory]
        [InlineData("FAIL_STOP", "7", false)]
        [InlineData("SUCCESS_STOP", "42", false)]
        [InlineData("FAIL_STOP", "42", true)]
        public void StopActionsSkipTheLaterGroups(string action, string reqVal, bool laterRuns)
        {
            using (ConformanceEngine engine = StartAndRun(
                Group("First", "Action='" + action + "'", Ulong("First term", TestUlong, "EQ", reqVal)) +
                Group("Later", "", Ulong("Later term", TestUlong, "EQ", "42"))))
            {
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal(laterRuns, Passed(results, "Later"));
                // A skipped term reports TestRunComplete false and does not pass.
                Assert.Equal(laterRuns, (bool)Named(results, "Later term").Attribute("TestRunComplete"));
            }
        }

        [Fact]
        public void QueryAllAndQuerySomeCountPassingInstances()
        {
            // Each instance's testUlong is 43 and its own elements' is 44: All 43 passes, All 44
            // fails, ten passes break MaxOccurs 5, ten passing grandchild paths meet MinOccurs 10,
            // and with no MinOccurs none passing still passes.
            using (ConformanceEngine engine = StartAndRun(
                Query("QueryAll", "All 43", "MinOccurs='1'", Ulong("a", "./testUlong", "EQ", "43")) +
                Query("QueryAll", "All 44", "", Ulong("b", "./testUlong", "EQ", "44")) +
                Query("QuerySome", "At most 5", "MinOccurs='1' MaxOccurs='5'", Ulong("c", "./testUlong", "EQ", "43")) +
                Query("QuerySome", "Ten grandchildren", "MinOccurs='10'", Ulong("d", "./InstanceArray[0]/testUlong", "EQ", "44")) +
                Query("QuerySome", "None may pass", "", Ulong("e", "./testUlong", "EQ", "44"))))
            {
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal(new[] { true, false, false, true, true },
                    new[] { "All 43", "All 44", "At most 5", "Ten grandchildren", "None may pass" }.Select(n => Passed(results, n)));
                // One result element per instance, ten in all.
                Assert.Equal(10, Named(results, "All 43").Elements().Count());
            }
        }

        [Fact]
        public void RequiredValuesByPathAndDetectionErrors()
        {
            // ReqVal holding a path compares with that path's value, 43 GT 42; the string term
            // needs ReqValType='PATH' to do the same.
            using (ConformanceEngine engine = StartAndRun(Group("Paths", "",
                Ulong("Greater than path", "/Test/InstanceArray[0]/testUlong", "GT", TestUlong),
                "<TestTerm xsi:type='BinaryTestOfString' Name='Same as path' Path='/Test/TestString' Op='EQ' ReqValType='PATH' ReqVal='/Test/TestString' />",
                Ulong("Unknown path", "/Test/NoSuchProperty", "EQ", "0"),
                Ulong("Unknown required path", TestUlong, "EQ", "/Test/NoSuchProperty"))))
            {
                XDocument results = XDocument.Parse(engine.Results);
                Assert.True(Passed(results, "Greater than path"));
                Assert.Equal(TestUlong, (string)Named(results, "Greater than path").Attribute("Path2"));
                Assert.True(Passed(results, "Same as path"));
                foreach (string name in new[] { "Unknown path", "Unknown required path" })
                {
                    XElement error = Named(results, name);
                    // An unknown path, in Path or in ReqVal, ends the term in TestError and
                    // failure, and the message names the path.
                    Assert.Equal(new[] { "false", "true" }, new[] { "TestPass", "TestError" }.Select(a => (string)error.Attribute(a)));
                    Assert.Contains("/Test/NoSuchProperty", (string)error.Attribute("ErrorMessage"));
                }
                // A term whose detection failed records no DetectedValue.
                Assert.Null(Named(results, "Unknown path").Attribute("DetectedValue"));
                // The error terms fail their AND group.
                Assert.False(Passed(results, "Paths"));
            }
        }

        #endregion

        [Fact]
        public void DetectorsAnswerTheirOwnPaths()
        {
            // After '#' comes an XPath into the file; the file's default namespace is addressed as
            // data:, and prefixes the file declares, such as x:, resolve as they stand.
            const string xpath = "/Xpath/data.xml#/data:results/";
            string data = Write("data.xml", "<results xmlns='http://www.bapco.com' xmlns:x='urn:x'><item Property='Windows 10' />" +
                "<x:hex>0x2A</x:hex><x:version>11.2.3</x:version><x:off>false</x:off><x:negative>-1</x:negative></results>");
            Write("FormsDB.xml", "<BvtFormDb><Form Name='Battery'><Field Name='Capacity' Value='45' /></Form></BvtFormDb>");
            Func<string, string, string, string> term = (type, path, reqVal) =>
                "<TestTerm xsi:type='" + type + "' Name='" + path + "' Path='" + path + "' Op='EQ' ReqVal='" + reqVal + "' />";
            Func<string, string, string> gather = (name, children) =>
                "<TestTerm xsi:type='DataSetForOps' Name='" + name + "' Path='/" + name + "'>" + children + "</TestTerm>";
            // Each path must end in TestError: a missing node, a missing file, an undeclared
            // prefix, -1 for an unsigned value, the size of a missing file, an unknown file
            // property, an unknown field, a form without a field, an unoffered statistic, the
            // average of an empty set and the average of a set never gathered.
            string[] errors =
            {
                xpath + "data:none", "/Xpath/none.xml#/a", "/Xpath/data.xml#/bad:x", xpath + "x:negative",
                "/File/none.xml/Size", "/File/data.xml/Colour", "/Forms/Battery/None", "/Forms/Battery",
                "/Set/Median", "/Later/Average", "/Unset/Average",
            };
            using (ConformanceEngine engine = StartAndRun(
                Group("Xpath", "",
                    term("BinaryTestOfString", xpath + "data:item/@Property", "Windows 10"),
                    term("BinaryTestOfUInt64", xpath + "x:hex", "42"),
                    term("BinaryTestOfUInt64", "/Xpath/data.xml#count(/data:results/*)", "5"),
                    term("BinaryTestOfBoolean", xpath + "x:off", "false"),
                    "<TestTerm xsi:type='TernaryTestOfVersion' Name='Version' Path='" + xpath + "x:version' Op='RANGE' ReqVal='11.0.0.0' ReqVal2='11.x.x.x' />") +
                Group("File", "",
                    term("BinaryTestOfBoolean", "/File/data.xml/Exists", "true"),
                    term("BinaryTestOfBoolean", "/File/none.xml/Exists", "false"),
                    term("BinaryTestOfUInt64", "/File/data.xml/Size", new FileInfo(data).Length.ToString())) +
                Group("Sets", "",
                    gather("Set", "<TestTerm xsi:type='InfoTest' Name='a' Path='/Test/TestUlong' DataType='DECIMAL' />" +
                                  "<TestTerm xsi:type='InfoTest' Name='b' Path='/Test/InstanceArray[0]/testUlong' DataType='DECIMAL' />" +
                                  Ulong("Not a value", TestUlong, "EQ", "42")),    // only an InfoTest gives a value
                    term("BinaryTestOfDecimal", "/Set/Average", "42.5"),
                    term("BinaryTestOfDecimal", "/Set/Max", "43"),
                    gather("Later", ""),        // a set gathered during the run is seen at once
                    term("BinaryTestOfUInt64", "/Later/Count", "0")) +
                Group("Errors", "", errors.Select(path => term("BinaryTestOfUInt64", path, "0")).ToArray())))
            {
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal(new[] { true, true, true }, new[] { "Xpath", "File", "Sets" }.Select(n => Passed(results, n)));
                // Every error path must be flagged TestError, whatever pass value its term
                // reports.
                Assert.All(errors, path => Assert.Equal("true", (string)Named(results, path).Attribute("TestError")));
            }
        }
    }
}
