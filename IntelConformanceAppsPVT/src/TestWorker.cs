/*
 * Drives the conformance engine for the wizard: it loads a configuration file, runs all tests or
 * single named tests, and reports through the TestCallback given to the constructor. Loading
 * checks the main file's signature and stores the result on the engine. It then merges the
 * includes through PreProcessConfigFile into tmpConfig.xml beside the config file and initializes
 * the engine from that merged XML. RunAllTests gives ShowProgress to the engine, which calls it as
 * each test starts and ends; ShowProgress turns the counts into a percentage, records results in
 * PVTTestInfoMgr.TestResults and reports whether the run continues, stops or is complete.
 */
using System;
using System.Linq;
using Intel.PVT.Conformance;
using System.Xml;
using System.Xml.Schema;
using System.IO;




using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using Intel.Cryptography;

namespace Intel.ConformanceApps.PVT
{
    public class TestWorker
    {
        /// <summary>
        /// Receives every report: the state, the progress percent, the overall result, and a test
        /// name or message.
        /// </summary>
        readonly TestCallback      _workerCallback;
        readonly ConformanceEngine _engine;
        /// <summary>
        /// _totalTests is the number of tests after loading; _testCount counts down as results
        /// arrive and drives the progress and completion checks.
        /// </summary>
        int _totalTests;
        int _testCount;

        readonly string _configFile;
        private const string SYSTEM_PREP_TEST_NAME = "System Preparation Test";
        public const string SYSTEM_PREP_FILENAME = "SystemPrepTestResults";
        /// <summary>
        /// Overall result of the run; it starts true and becomes false at the first failed test,
        /// and nothing sets it back to true.
        /// </summary>
        bool _testResult = true;
        public TestWorker(ConformanceEngine engine, TestCallback workerCallback, string configFile)
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                _workerCallback = workerCallback;
                _engine = engine;
                _configFile = configFile;
                // Clears the shared results so each new worker starts with an empty map;
                // ShowProgress adds each test name with Dictionary.Add, which throws on a name
                // already present.
                PVTTestInfoMgr.TestResults.Clear(); 
            }
        }
        public TestWorker(ConformanceEngine engine)
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                _engine = engine;
            }
        }
        /// <summary>
        /// Loads with doPd true and starts the run; load failures are reported inside
        /// LoadConfigFile, and anything thrown here is reported as Error.
        /// </summary>
        public void StartPvtTest()
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                try
                {
                    if (LoadConfigFile(_configFile, true))
                    {
                        _totalTests = _testCount = _engine.TestNames.Count;
                        RunAllTests();
                        // Start is reported only after RunAllTests has returned, with zero
                        // progress.
                        _workerCallback(TestReturnState.Start, 0, false, "");
                    }
                }
                catch (Exception e)
                {
                    string msg = "Error initializing engine, " + e.Message;
                    _workerCallback(TestReturnState.Error, 0, false, msg);
                }
            }
        }


        /// <summary>
        /// Loads with doPd false, runs only "System Preparation Test", writes the engine results to
        /// a file stamped with timeStamp and returns whether that test passed; a failed load or any
        /// exception returns false.
        /// </summary>
        public bool RunSystemPrepTest( string timeStamp)
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                try
                {
                    if (LoadConfigFile(_configFile, false))
                    {
                        _totalTests = _testCount = _engine.TestNames.Count;
                        bool testPassed;
                        bool testFailed;
                        bool operationComplete;
                        _engine.RunTest(SYSTEM_PREP_TEST_NAME, out testPassed, out testFailed, out operationComplete);
                        DumpResultsFile(timeStamp);
                        return testPassed;
                    }
                }
                catch (Exception e)
                {
                    _workerCallback(TestReturnState.Error, 0, false, e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Loads AutoDetect.xml and runs its tests in order, stopping at the first that passes and
        /// returning its name through detectConfigFile; if loading fails or no test passes it
        /// returns false and leaves detectConfigFile unchanged.
        /// </summary>
        public bool AutoDetect(ref string detectConfigFile)
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                bool testPassed;
                bool testFailed;
                bool operationComplete;

                try
                {
                    
                    // The path is built by plain concatenation, so App.ConfigPath must be empty or
                    // end with a separator.
                    if (LoadConfigFileAsync(App.BasePath + "\\" + App.ConfigPath + "AutoDetect.xml"))
                    {
                        foreach (string autoDetectTest in _engine.TestNames)
                        {
                            _engine.RunTest(autoDetectTest, out testPassed, out testFailed, out operationComplete);
                            if (testPassed)
                            {
                                detectConfigFile = autoDetectTest;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = "Error during autoDetect, " + e.Message;
                    _workerCallback(TestReturnState.Error, 0, false, msg);
                }
                return false;

            }
        }

        /// <summary>
        /// Works like LoadConfigFile with doPd false but reports nothing: a missing file or any
        /// error only returns false, with no callback and no trace.
        /// </summary>
        public bool LoadConfigFileAsync(string fname)
        {
            bool loaded = true;

            if (File.Exists(fname))
            {
                try
                {
                    InitializeConfig(fname, false); 
                }
                catch
                {
                    loaded = false;
                }
            }
            else
            {
                loaded = false;
            }
            return loaded;
        }
        /// <summary>
        /// A missing file or a failed load returns false and reports Error through the callback; a
        /// DetectionException is reported with its own message only.
        /// </summary>
        public bool LoadConfigFile(string fname, bool doPd)
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                bool loaded = true;
                if (File.Exists(fname))
                {
                    try
                    {
                        InitializeConfig(fname, doPd);
                    }
                    catch (Intel.PVT.Common.Exceptions.DetectionException detectException)
                    {
                        loaded = false;
                        _workerCallback(TestReturnState.Error, 0, false, detectException.Message);
                    }
                    catch (Exception e)
                    {
                        loaded = false;

                        string msg;
                        // Uses the inner exception's message when there is one; the filename
                        // appears both before and after the message.
                        if (e.InnerException == null)
                            msg = Properties.Resources.ErrorConfigInitialize + " " + fname + "---" + e.Message + fname;
                        else
                            msg = Properties.Resources.ErrorConfigInitialize + " " + fname + "---" + e.InnerException.Message + fname;
                        _workerCallback(TestReturnState.Error, 0, false, msg);
                    }
                }
                else
                {
                    loaded = false;
                    string msg = Properties.Resources.ErrorMissingFile + " " + fname;
                    _workerCallback(TestReturnState.Error, 0, false, msg);
                }
                return loaded;
            }
        }
        /// <summary>
        /// A bad signature on the main file is logged and stored in ValidSignature but does not
        /// stop loading; PreProcessConfigFile can still clear the flag for an include file.
        /// </summary>
        private void InitializeConfig(string filename, bool doPd)
        {
            //Check signature here and warn user but don't stop
            DOPDSignedXml signedXml = new DOPDSignedXml(XmlReader.Create(filename));
            if (signedXml.Verify())
            {
                _engine.ValidSignature = true;
                Logger.Write("Configuration file has a valid signature: " + filename);
            }
            else
            {
                Logger.Write("Configuration file does not have a valid signature: " + filename);
                _engine.ValidSignature = false;
            }


            try
            {
                // The merged file is written into the config file's own folder, so that folder
                // must be writable.
                PreProcessConfigFile parseConfig = new PreProcessConfigFile(filename, _engine, Path.GetDirectoryName(filename));
                parseConfig.ParseConfigFile();
                DOPDSignedXml mergedConfig = new DOPDSignedXml(XmlReader.Create(Path.Combine(Path.GetDirectoryName(filename),
                    PreProcessConfigFile.TMP_MERGED_CONFIG_FILE)));
                // The engine reads the merged XML, while filename still gives the original file's
                // path.
                _engine.Initialize(new XmlNodeReader(mergedConfig.Xml), filename, doPd);
            }
            catch (Exception e)
            {
                // Merge and engine setup errors are rethrown as plain Exception with the same
                // message, so LoadConfigFile reports them through its general handler.
                throw new Exception(e.Message);
            }
        }

        private void RunAllTests()
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                // ShowProgress is the engine's completion signal and works on this instance's
                // counters.
                TestCompleteSignal callback = ShowProgress;
                try
                {
                    _engine.RunAllTests_start(this, callback);
                }

                catch (Exception e)
                {
                    string msg = Properties.Resources.ErrorAPIstart + " " + e.Message;
                    _workerCallback(TestReturnState.Error, 0, false, msg);
                }
            }
        }


        public void DumpResultsFile(string timeStamp)
        {
            string resultsXml = _engine.Results;
            string xmlFname = SYSTEM_PREP_FILENAME + timeStamp + ".xml";
            // The file is written to the working directory; for example, timeStamp "_1" gives
            // SystemPrepTestResults_1.xml.
            File.WriteAllText(xmlFname, resultsXml);
            
        }


        /// <summary>
        /// Must be a member of this class to be passed into the engine as a function pointer
        /// TestCompleteSignal APT passed in from this class.
        /// </summary>
        private void ShowProgress(string testName, bool didTestPass, bool continueRunning, bool testStarted)
        {
            using (Tracer t = new Tracer("TestWorker"))
            {
                double progressPercent;
                // With 20 tests: before any result _testCount is 20, giving 5; after 10 results it
                // is 10, giving 100/20*10 = 50; a value under 5 is raised to 5; with one test left
                // it shows 98.
                if ((_testCount == _totalTests) || ((100 / (double)_totalTests * (_totalTests - _testCount)) < 5.0))
                {
                    progressPercent = 5;
                }
                else if (_testCount != 1)
                {
                    progressPercent = (100 / (double)_totalTests * (_totalTests - _testCount));
                }
                else
                {
                    progressPercent = 98.0;
                }
                // A start notice only reports Initiated with the current percent and changes no
                // state.
                if (testStarted)
                {
                    _workerCallback(TestReturnState.Initiated, progressPercent, _testResult, testName);
                    return;
                }
                PVTTestInfoMgr.TestResults.Add(testName, didTestPass);
                if (!didTestPass)
                {
                    _testResult = false;
                }
                // When the engine says not to continue, FailStop is reported whether or not the
                // test passed, and _testCount is not decreased.
                if (!continueRunning && !didTestPass)
                {
                    _workerCallback(TestReturnState.FailStop, progressPercent, _testResult, testName);
                    return;
                }
                if (!continueRunning)
                {
                    _workerCallback(TestReturnState.FailStop, progressPercent, _testResult, testName);
                    return;
                }
                // The last expected result reports Completed; the percent it passes was computed
                // before the decrement.
                if (--_testCount == 0) //decrement and check
                {
                    _workerCallback(TestReturnState.Completed, progressPercent, _testResult, testName);
                    return;
                }
                _workerCallback(TestReturnState.Continue, progressPercent, _testResult, testName);
            }
        }
    }
}
