/*
 * Drives a platform conformance run. Initialize deserializes the policy and resets the results. It
 * then points the detection engine at either the simulator file or live hardware, registers one
 * dispatcher holding five detectors with the policy, and optionally dumps platform data or only
 * re-enumerates PCI config space. Tests run either on the caller's thread through RunAllTests or
 * RunTest, or on a worker thread started by RunAllTests_start that evaluates each test group in
 * order, folds its outcome into ConformanceResults and reports through the completion callback. A
 * named mutex taken at construction allows one engine at a time until Dispose releases it, and
 * Results and EncryptedResults serialize the accumulated results on each read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.DetectionEngineDispatcher;
using Intel.PVT.Detection;
using System.Security.Cryptography;
using Intel.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// COM clients see only the IConformance members, because ClassInterfaceType.None stops a class
    /// interface being generated for the public surface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IConformance))]
    public class ConformanceEngine : IConformance, IDisposable
    {
        #region Data
        #region Consts
        private const string THIS_MODULE = "ConformanceEngine.cs";
        #endregion

        #region Properties
        /// <summary>
        /// Static, so a constructor given a callback sets it for every instance, and the static
        /// CallUserAlertInt can reach it from detection code that holds no engine reference.
        /// </summary>
        private static UserAlertCallback _userAlertCb;
        /// <summary>
        /// Static named mutex owned from construction; InitializeConformanceEngine throws when it
        /// already exists, and Dispose releases and clears it.
        /// </summary>
        private static Mutex _pvtEngineMutex = null;
        private TestCompleteSignal _testCompletionCallback;
        /// <summary>
        /// Set by RunAllTests_stop on the caller's thread and read by ConformanceThreadFunc only
        /// after each test group, so a stop never interrupts a group midway.
        /// </summary>
        private volatile bool _threadStop;    //volatile keyword used to prevent optimization on this variable.
        private System.Threading.Thread _pvtThread;
        internal const string AES_PASSPHRASE = "<AES_PASSPHRASE>";
        internal const string DES_PASSPHRASE = "<DES_PASSPHRASE>";

        /// <summary>
        /// Values that the ProductionStatus attribute of the Test element can be. This
        /// is left public so that any user interface that wants to can check the value explicitly.
        /// </summary>
        public const string PRODUCTION_STATUS_BETA = "BETA";

        /// <summary>
        /// Values that the ProductionStatus attribute of the Test element can be. This
        /// is left public so that any user interface that wants to can check the value explicitly.
        /// </summary>
        public const string PRODUCTION_STATUS_PRODUCTION = "PRODUCTION";

        private string _uvtDataDir;

        /// <summary>
        /// Test policy
        /// </summary>
        public TestPolicy ConformancePolicy { get; set; }

        /// <summary>
        /// Replaced by InitializePolicyInner with a result bound to the newly loaded policy and by
        /// RunAllTests with the policy's evaluation; its TestSpecResult is rebuilt at the start of
        /// every threaded run.
        /// </summary>
        public TestPolicyResult ConformanceResults { get; set; }

        /// <summary>
        /// Base file path for forms database (where detection dispatcher can find form results)
        /// </summary>
        public string FormsDatabaseFilePath { get; set; }

        /// <summary>
        /// Directory where data files will be found.
        /// </summary>
        public string UvtDataDir
        {
            get { return _uvtDataDir; }
            // Assigning also passes the directory to Utilities.SetMobileMarkAttachementLocation,
            // and the constructor assigns an empty string here before any policy loads.
            set
            {
                _uvtDataDir = value;
                Utilities.SetMobileMarkAttachementLocation(value);
            }
        }

        /// <summary>
        /// True if the simulator data file has a valid signature, false if not.
        /// </summary>
        public bool SimulatorInputSigValid { get; set; }

        /// <summary>
        /// The input file used by the simulator.
        /// </summary>
        public string SimulatorDataFile { get; set; }

        /// <summary>
        /// If true, enable the simulator.
        /// </summary>
        public bool UseSimulator { get; set; }

        /// <summary>
        /// Consulted only in Initialize and only when doPd is true, where it picks the full
        /// platform dump over PCI re-enumeration.
        /// </summary>
        public bool PerformPdCmdLineParam { get; set; }

        /// <summary>
        /// Copied to DetectionEngine.TbApi during Initialize, so it has to be set before Initialize
        /// is called to take effect.
        /// </summary>
        public bool IsThunderboltForcePowerSetToSkip { get; set; }

        /// <summary>
        /// Reset to zero whenever a policy loads, then overwritten from the static
        /// TestList.SkippedTestsCount during a threaded run whenever that count is positive.
        /// </summary>
        public int SkippedTestCount { get; set; }

        public bool CheckForSkipTests { get; set; }

        /// <summary>
        /// Reads through ConformancePolicy; InitializeDetectionInterfaces uses it to hand
        /// DataSetResults to the data-set detector.
        /// </summary>
        public TestSpec TestSpec
        {
            get { return ConformancePolicy.TestSpec; }
        }
        #endregion Properties
        #endregion Data

        #region Methods

        #region Server

        #region Public Server
        /// <summary>
        /// Releases the mutex the constructing thread acquired; ReleaseMutex throws unless called
        /// on the owning thread, and any failure is logged and rethrown. The field is cleared
        /// afterwards, so only the first call succeeds.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _pvtEngineMutex.ReleaseMutex();
                _pvtEngineMutex.Close();
                _pvtEngineMutex.Dispose();
                _pvtEngineMutex = null;
            }
            catch (Exception e)
            {
                Logger.Write("Error disposing: " + e.GetType().Name + "::" + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cfgFileReader"></param>
        /// <param name="configName"></param>
        /// <param name="doPd"></param>
        public void Initialize(XmlReader cfgFileReader, string configName, bool doPd)
        {
            // doPd both selects full interface setup and gates the platform data step at the end.
            bool doInterfaceSetup = doPd;
            // Order matters: the policy must be loaded before InitializeDetectionInterfaces, which
            // rejects a null policy and reads TestSpec.DataSetResults, and TbApi only exists after
            // the interfaces are set up.
            InitializePolicy(cfgFileReader, configName);
            InitializeDetectionInterfaces(doInterfaceSetup);

            //Set IsThunderboltForcepowerSetToSkip flag into Conformance Engine
            //CR - 850160 - BVT conformance and BIOS conformance have different result for the same test
            if (null != DetectionEngine.TbApi)
            {
                // When the detection engine created no TbApi, the flag is simply not passed on.
                DetectionEngine.TbApi.IsThunderboltForcePowerSetToSkip = this.IsThunderboltForcePowerSetToSkip;
            }

            // With doPd true, PerformPdCmdLineParam chooses between the full platform dump and
            // only re-enumerating PCI config space; with doPd false neither runs.
            if (doPd && PerformPdCmdLineParam)
            {          
                CapturePlatformData();
            }
            else if (doPd)
            {
                ReEnumeratePciConfigSpace();
            }
        }


        /// <summary>
        /// Returns as soon as the worker starts, and results arrive only through the callback. Both
        /// arguments are checked, but sender is not otherwise used.
        /// </summary>
        public void RunAllTests_start(object sender, TestCompleteSignal statusCallback)
        {
            using (new Tracer(THIS_MODULE))
            {
                if (statusCallback == null)
                {
                    Logger.Write("Null statusCallback argument", THIS_MODULE, (int)Loglevel.ERR);
                    throw new ArgumentNullException("statusCallback", "Null statusCallback argument");
                }
                if (sender == null)
                {
                    Logger.Write("Null sender argument", THIS_MODULE, (int)Loglevel.ERR);
                    throw new ArgumentNullException("sender", "Null sender argument");
                }
                _testCompletionCallback = statusCallback;
                // Cleared before starting, so a stop requested during a previous run does not end
                // this one at once.
                _threadStop = false;
                _pvtThread = new Thread(ConformanceThreadFunc);
                _pvtThread.Start();
            }
        }

        public void RunAllTests(out int testsFailed, out int testsPassed)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    // Evaluates the whole policy on the caller's thread. A DriverLibException is
                    // logged and swallowed, leaving ConformanceResults as it was before the call,
                    // so the summary counts whatever that object already held.
                    ConformanceResults = ConformancePolicy.Eval();
                }
                catch (DriverLibException e)
                {
                    Logger.Write("failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                }

                ConformanceResults.GetResultsSummary(out testsFailed, out testsPassed);
            }
        }

        //engine api 
        public void RunTest(string testName, out bool testPassed, out bool testCompleted, out bool continueRunning)
        {
            using (new Tracer(THIS_MODULE))
            {
                // All outputs start false, so a logged TargetInvocationException or
                // DriverLibException returns all three false to the caller.
                testPassed = false;
                testCompleted = false;
                continueRunning = false;
                try
                {
                    TestList tl = ConformancePolicy.TestSpec.GetNamedTest(testName);
                    if (tl == null)
                    {
                        // Thrown inside the try, so it reaches the general catch below and is
                        // logged and rethrown.
                        throw new System.ArgumentException("Invalid test name");
                    }

                    // The group is evaluated with stopOnFail false, an empty reason and CONTINUE,
                    // so it runs in full, and its result is merged into TestSpecResult as in a
                    // threaded run.
                    TestListResult tlr = (TestListResult)tl.Eval(false, "", TestAction.CONTINUE);
                    ConformanceResults.TestSpecResult.UpdateTestResults(tlr);
                    testPassed = tlr.TestPass;
                    testCompleted = true;

                    //If test failed and Action == FAIL_STOP, set continue to false
                    if (tl.Action == TestAction.FAIL_STOP && !testPassed)
                    {
                        continueRunning = false;
                    }
                    else
                    {
                        // Only FAIL_STOP ends a sequence here: a passing SUCCESS_STOP group still
                        // gives continueRunning true, unlike in ConformanceThreadFunc.
                        continueRunning = true;
                    }
                }

                catch (TargetInvocationException e)
                {
                    Logger.Write(testName + " failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                }
                catch (DriverLibException e)
                {
                    Logger.Write(testName + "failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                }
                catch (Exception e)
                {
                    Logger.Write(testName + " failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                    throw;
                }
            }
        }

        //engine api
        public void RunAllTests_stop()
        {
            using (new Tracer(THIS_MODULE))
            {
                // Only requests a stop. The worker sees it after the current group has been merged
                // and then breaks out of its loop.
                _threadStop = true;
            }
        }

        //engine api
        public List<string> TestNames
        {
            get { return ConformancePolicy.TestSpec.TestNames; }
        }

        public byte[] EncryptedResults
        {
            get
            {
                // Serializes ConformanceResults through Results first and passes that string to
                // GetEncryptedResults, so each read re-serializes and re-encrypts the current
                // state.
                return ConformanceResults.GetEncryptedResults(Results);
            }
        }

        public string Results
        {
            get
            {
                return Serializeable.Serialize(ConformanceResults);
            }
        }

        public bool ValidSignature { get; set; }

        /// <summary>
        /// Static and set each time a policy loads, so it reflects the most recently loaded policy
        /// for all instances.
        /// </summary>
        public static bool ProductionEnabled { get; set; }

        /// <summary>
        /// Copied to the static TestList.CheckForSkipTests when a policy loads, so a change made
        /// afterwards applies only from the next load.
        /// </summary>
        public bool IsSkipTestsEnabled { get; set; }

        public string TargetApp
        {
            get { return ConformancePolicy.TargetApp; }
            set { ConformancePolicy.TargetApp = value; }
        }

        /// <summary>
        /// Retrieves the named rest results. defaults to empty string if name not found.
        /// </summary>
        /// <param name="testName">Name of the test to retrieve results for.</param>
        /// <returns>Results of the named test if found, empty string if not found.</returns>
        public string GetNamedTestResults(string testName)
        {
            return ConformanceResults.GetNamedTestResults(testName);
        }
        #endregion Public Server

        #region Public Server API

        public void AddApplicationData(string name, string value)
        {
            ConformanceResults.AddApplicationData(name, value);
        }

        public void AddFormsDataToXMLResult(string dbPath)
        {
            ConformanceResults.AddFormsData(dbPath);
        }

        public void FormsToKeep(List<string> formNames)
        {
            ConformanceResults.FormsToKeep(formNames);
        }

        public void ClearApplicationData()
        {
            ConformanceResults.ClearApplicationData();
        }

        //string Version must be in X.Y.Z format, with X.Y required
        /// <summary>
        /// bug 457337: Added for UVT4.1 SC to reference file compatibility
        /// </summary>
        /// <param name="version"></param>
        public void SetResultFileFormatVersion(string version)
        {
            // Stored as given, with no format check in this method.
            ConformanceResults.ResultFileFormatVersion = version;
        }

        public string GetEncryptionMethod()
        {
            byte[] aesTestFakeResults; //value used only to satisfy this test's signature
            //try to encrypt and see if it throws a zeroTest... if so, AES isn't loaded
            if (AESCrypto.EncryptBuffer("Ignorable test string.", out aesTestFakeResults, "irrelevantPassphrase"))
            {
                // A false return from EncryptBuffer is the only path to DES; an exception thrown
                // by the probe is not caught here and reaches the caller.
                return ConformanceResults.EncryptionMethod = "AES"; //updates Conformance results and returns "AES"
            }
            else
            {
                //one last chance... AES was not compiled into the dll
                return ConformanceResults.EncryptionMethod = "DES"; //updates Conformance results and returns "DES"
            }
        }

        /// <summary>
        /// Get assembly version
        /// </summary>
        public string EngineVersion
        {
            get
            {
                // Uses the runtime type's assembly, so a subclass defined in another assembly
                // reports that assembly's version.
                return GetType().Assembly.GetName().Version.ToString();
            }
        }
        #endregion

        #region Private & Protected
#pragma warning disable // Warning suppressed because this has return value, but we don't care what it is.
        /// <summary>
        /// Records the Verify outcome in SimulatorInputSigValid. An invalid signature is logged and
        /// stored but does not stop initialization, and the flag stays at its constructor default
        /// of true until this runs.
        /// </summary>
        private void CheckSimulatorInputFileSignature(string filename)
        {
            DOPDSignedXml signedXml = new DOPDSignedXml(XmlReader.Create(filename));
            if (signedXml.Verify())
            {
                //The signature is valid
                SimulatorInputSigValid = true;
                Logger.Write("Simulator input file has a valid signature: " + filename);
            }
            else
            {
                //The signature is not valid
                Logger.Write("Simulator input file does not have a valid signature: " + filename);
                SimulatorInputSigValid = false;
            }
        }
#pragma warning restore
        /// <summary>
        /// Any failure in deserializing or in the reset that follows is logged and rethrown to
        /// Initialize, so detection setup never runs on a policy that failed to load.
        /// </summary>
        private void InitializePolicy(XmlReader cfgFileReader, string configName)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    ConformancePolicy.Deserialize(cfgFileReader);
                    InitializePolicyInner(configName);
                }
                catch (Exception e)
                {
                    Logger.Write("failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                    throw;
                };
            }
        }

        private void InitializePolicyInner(string configName)
        {
            // Shared by both InitializePolicy overloads after deserialization. ProductionEnabled
            // comes from the new result's ProductionStatus; for example "beta" upper-cases to BETA
            // and disables production.
            SkippedTestCount = 0;
            TestList.CheckForSkipTests = IsSkipTestsEnabled;
            ConformancePolicy.ConfigFileName = configName;
            ConformanceResults = new TestPolicyResult(ConformancePolicy);
            ProductionEnabled = ShouldProductionBeEnabled(ConformanceResults.ProductionStatus);
        }

        private void InitializeDetectionInterfaces(bool doFullInterfaceSetup)
        {
            // With UseSimulator, interfaces come from SimulatorDataFile and that file's signature
            // is checked afterwards; otherwise the live interfaces are set up, fully only when
            // doFullInterfaceSetup is true.
            if (ConformancePolicy == null)
            {
                Logger.Write("InitializeDetectionInterface called with null conformance policy.", THIS_MODULE, (int)Loglevel.ERR);
                throw new ConformanceEngineException("InitializeDetectionInterface called with null conformance policy.");
            }
            else
            {
                //the detection engine is initialized here in one or 2 ways
                //1. for real in the lab - environment
                //2. under the simulator in Geneva UI applications

                if (UseSimulator)
                {
                    DetectionEngine.InitializeInterfaces(SimulatorDataFile);
                    CheckSimulatorInputFileSignature(SimulatorDataFile);
                }
                else
                {
                    DetectionEngine.InitializeInterfaces(doFullInterfaceSetup);
                }
            }

            //create and configure our dispatcher 
            DetectionEngineDispatcher.DetectionEngineDispatcher dispatcher = new DetectionEngineDispatcher.DetectionEngineDispatcher();

            //register our detectors and set up our dispatcher
            PvtDetector sysinstDetector = new SystemInstrumentationDetector();
            PvtDetector formsEngDetector = new FormsEngineDetector(FormsDatabaseFilePath, UvtDataDir);
            PvtDetector xpathDetector = new XpathDetector(UvtDataDir);
            PvtDetector fileDetector = new FileDetector(UvtDataDir);
            // Receives the DataSetResults collection that DataSetForOpsTest.Eval adds its data
            // sets to, so values gathered by earlier tests are available to later ones.
            PvtDetector dataSetOpsDetector = new DataSetOpsDetector(TestSpec.DataSetResults);

            dispatcher.AddDetector(sysinstDetector);
            dispatcher.AddDetector(formsEngDetector);
            dispatcher.AddDetector(xpathDetector);
            dispatcher.AddDetector(fileDetector);
            dispatcher.AddDetector(dataSetOpsDetector);

            ConformancePolicy.SetDetector(dispatcher);
        }

        private void ReEnumeratePciConfigSpace()
        {
            new PlatformDump.PlatformDumpContainer(false).ReEnumeratePciConfigSpace();        
        }

        private static void CapturePlatformData()
        {
            // Any failure of the full platform dump is logged and swallowed, so Initialize still
            // completes without that data.
            try
            {


                PlatformDump.PlatformDumpContainer pdc = new PlatformDump.PlatformDumpContainer();
                pdc.DumpAllPlatformData();
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("Platform dump exception - Error Message: {0} ", ex.Message), "ConformanceEngine->CapturePlatformData", (int)Loglevel.ERR);
            }
        }


        //Static method called by detection engine code at low levels from within this/other dlls
        internal static UserAlertResponse CallUserAlertInt(string message, string caption, UserAlertOptions alertOpts, UserAlertIcon icon, UserAlertCondition cond, string nagMessage)
        {
            using (new Tracer(THIS_MODULE))
            {
                // Returns FAIL without prompting when no non-null callback has been registered.
                // Otherwise it forwards every argument unchanged and returns the callback's
                // answer, logging before and after.
                if (_userAlertCb == null)
                {
                    Logger.Write("CallUserAlertInt: _userAlertCB == null", THIS_MODULE, (int)Loglevel.ERR);
                    return UserAlertResponse.FAIL;
                }

                Logger.Write("CallUserAlertInt: About to call user alert.", THIS_MODULE, (int)Loglevel.ERR);

                UserAlertResponse ret = _userAlertCb(message, caption, alertOpts, icon, cond, nagMessage);
                Logger.Write("CallUserAlertInt: call to user alert returns: " + ret, THIS_MODULE, (int)Loglevel.ERR);
                return ret;
            }
        }

        /// <summary>
        /// Utility method to get bool from production status value
        /// </summary>
        /// <param name="productionStatus">Should be TestPolicy.ProductionStatus.</param>
        /// <returns></returns>
        public static bool ShouldProductionBeEnabled(string productionStatus)
        {
            // A missing or empty status counts as production. Matching ignores case through
            // ToUpper: "production" gives true, "Beta" gives false, and any other value such as
            // "RC" logs a warning and gives false.
            if (string.IsNullOrEmpty(productionStatus))
            {
                return true;
            }
            switch (productionStatus.ToUpper())
            {
                case PRODUCTION_STATUS_PRODUCTION:
                    return true;
                case PRODUCTION_STATUS_BETA:
                    return false;
                default:
                    Logger.Write("Found config file invalid ProductionStatus attribute, disabling production", THIS_MODULE, (int)Loglevel.WRN);
                    return false;
            }
        }

        #endregion Private Server

        #endregion Server

        #region Constructors
        public ConformanceEngine()
        {
            InitializeConformanceEngine(this);
        }

        public ConformanceEngine(UserAlertCallback userAlertCallback)
        {
            InitializeConformanceEngine(this);
            // Stored only after initialization succeeds, so when the mutex is already held the
            // constructor throws and the earlier static callback stays in place.
            _userAlertCb = userAlertCallback;
        }

        #region Static Constructor Helper
        private static void InitializeConformanceEngine(ConformanceEngine self)
        {
            // Sets defaults through the public properties, so the UvtDataDir setter also runs here
            // with an empty string.
            if (self == null)
            {
                throw new EngineException("Conformance engine initialization error.");
            }

            self.UseSimulator = false;
            self.SimulatorDataFile = "";
            self.FormsDatabaseFilePath = "";
            self.UvtDataDir = "";
            self.SkippedTestCount = 0;
            self.CheckForSkipTests = false;
            self.IsSkipTestsEnabled = false;
            self.SimulatorInputSigValid = true; // Default to true mean valid input signature.
            self.ValidSignature = true;

            // If false given, then PVT Engine has already running by another instance.
            bool mutexCreated;
            // initiallyOwned true makes the constructing thread the owner when the mutex is new.
            // Any second engine, in this process or another one sharing the name, gets
            // mutexCreated false and throws.
            Mutex engineMutex = new Mutex(true, "PVT_Engine_Mutex", out mutexCreated);
            if (!mutexCreated)
            {
                engineMutex.Dispose();  // keeps the first engine's mutex, which its Dispose releases
                throw new EngineException("BVT conformance engine is already in use by another application");
            }
            _pvtEngineMutex = engineMutex;
            self.ConformancePolicy = new TestPolicy();
            self.ConformanceResults = new TestPolicyResult();
        }
        #endregion Static Constructor Helper
        #endregion Constructors

        #region Threading
        protected void ConformanceThreadFunc()
        {
            using (new Tracer(THIS_MODULE))
            {
                // Once continueTesting turns false, later groups are still evaluated with
                // stopOnFail true. Each still gets the initiation callback, but failureSignalled
                // withholds their completion callbacks.
                bool continueTesting = true;
                bool failureSignalled = false;
                string lastTest = "";

                // TestSpecResult is rebuilt with Pass seeded to the identity of the spec's
                // operator, true for AND and false for OR, so folding in the first group gives
                // that group's own result.
                ConformanceResults.TestSpecResult = new TestSpecResult(ConformancePolicy.TestSpec){ Completed = true, Error = true, Pass = ConformancePolicy.TestSpec.Operator == LogicalOperator.AND };

                try
                {
                    foreach (TestList testgroup in ConformancePolicy.TestSpec.TestGroups)
                    {
                        lastTest = testgroup.Name;
                        _testCompletionCallback(testgroup.Name, false, false, true); //test initiated

                        // Passing !continueTesting as stopOnFail: false for every group up to the
                        // stop, then true for each group after a FAIL_STOP failure or a
                        // SUCCESS_STOP pass.
                        var testgroupResult = (TestListResult)testgroup.Eval(!continueTesting, "", TestAction.CONTINUE);
                        {
                            ConformanceResults.TestSpecResult.UpdateTestResults(testgroupResult);

                            // Only WARN_NONE groups feed the overall Pass. Under AND, groups
                            // passing true, false, true fold to false; under OR the same groups
                            // fold to true. Warning groups never change it.
                            if (testgroup.WarningType == WarnType.WARN_NONE)
                            {
                                if (ConformancePolicy.TestSpec.Operator == LogicalOperator.AND)
                                {
                                    ConformanceResults.TestSpecResult.Pass = ConformanceResults.TestSpecResult.Pass && testgroupResult.TestPass;
                                }
                                else
                                {
                                    ConformanceResults.TestSpecResult.Pass = ConformanceResults.TestSpecResult.Pass || testgroupResult.TestPass;
                                }
                            }
                            else if ((testgroup.WarningType == WarnType.WARN_FAIL && !testgroupResult.TestPass) ||
                                     (testgroup.WarningType == WarnType.WARN_PASS && testgroupResult.TestPass) ||
                                     (testgroup.WarningType == WarnType.WARN_ALWAYS))
                            {
                                // A warning group that matches its condition is marked as a
                                // warning and forced to pass, so FAIL_STOP cannot stop the run on
                                // it below. A non-matching one, such as a passing WARN_FAIL group,
                                // keeps its own outcome.
                                testgroupResult.TestWarning = ResultWarningType.WARNING;
                                testgroupResult.TestPass = true;
                            }

                            // The static count is copied rather than added, so these fields hold
                            // the total reported by TestList after each group.
                            if (TestList.SkippedTestsCount > 0)
                            {
                                SkippedTestCount = TestList.SkippedTestsCount;
                                ConformanceResults.TestSpecResult.AnyTestSkipped = true;
                                ConformanceResults.TestSpecResult.TestsSkipped = TestList.SkippedTestsCount;
                            }

                            // Stops on a failing FAIL_STOP group, a passing SUCCESS_STOP group or
                            // a stop request; once false, continueTesting stays false for the rest
                            // of the run.
                            if (((!testgroupResult.TestPass && testgroup.Action == TestAction.FAIL_STOP) ||
                                 (testgroupResult.TestPass && testgroup.Action == TestAction.SUCCESS_STOP) ||
                                 _threadStop))
                            {
                                continueTesting = false;
                            }

                            if (!failureSignalled)
                            {
                                _testCompletionCallback(testgroup.Name, testgroupResult.TestPass, continueTesting, false); //test passed/failed
                            }
                            if (!continueTesting)
                            {
                                failureSignalled = true; //Used to stop last test...  If we don't stop last test, it signals that the next test is being initiated
                            }
                            // Breaks only after the group's result has been merged, so the last
                            // finished group is kept in the results.
                            if (_threadStop)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (UserCanceledException uce)
                {
                    // A user cancel becomes one failure callback for the group in progress and
                    // ends the thread normally; any other exception is logged and rethrown on the
                    // worker thread with no callback sent.
                    Logger.Write(uce.Message, THIS_MODULE, (int)Loglevel.ERR);
                    _testCompletionCallback(lastTest, false, false, false); //test failed
                }
                catch (DriverLibException e)
                {
                    Logger.Write("DriverLib failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Write(e.GetType().Name + " failure: " + e.Message + "StackTrace: " + e.StackTrace, THIS_MODULE, (int)Loglevel.ERR);
                    if (e.InnerException != null)
                    {
                        Logger.Write("InnerException: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message, THIS_MODULE, (int)Loglevel.ERR);
                    }
                    throw;
                }
                finally
                {
                    // Shuts down the CPUID/MSR service and disposes the detection engine at the
                    // end of every threaded run, whether it finished, stopped or threw;
                    // RunAllTests and RunTest do neither.
                    CpuIdMsr64BitService.CloseService(true);
                    DetectionEngine.Dispose();
                }
            }
        }
        #endregion Threading

        /// <summary>
        /// Public counterpart of the XmlReader overload that deserializes the policy from a string,
        /// followed by the same reset and the same log-and-rethrow on failure.
        /// </summary>
        public void InitializePolicy(string cfgPolicy, string configName)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    ConformancePolicy.Deserialize(cfgPolicy);
                    InitializePolicyInner(configName);
                }
                catch (Exception e)
                {
                    Logger.Write("failure: " + e.Message, THIS_MODULE, (int)Loglevel.ERR);
                    throw;
                }
            }
        }
        #endregion Methods
    }
} //namespace Intel.PVT.Conformance
