/*
 * Reads one detected platform value through the detection dispatcher and reports it as text
 * instead of comparing it with a limit. Eval builds an InfoTestResult and, when not stopping on
 * failure, calls SetDetectedvalue, which asks the dispatcher for a value of the type named by
 * DataType and formats it. A TOKEN request then swaps that text for a Marketing resource string
 * when a matching key exists. SetDetector must run before Eval on that path, because
 * SetDetectedvalue throws when no dispatcher is set. The result copies the resolved Path, so the
 * report shows where the value came from.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Resources;


namespace Intel.PVT.Conformance
{
    /// <summary>
    /// A test of the content of a test term.
    /// </summary>
    public class InfoTest : TestTerm
    {
        private const string THIS_MODULE = "BinaryTestOfString.cs";

        /// <summary>
        /// Raw path as set or deserialized; the Path getter may prefix it with BasePath, so read
        /// Path rather than this field when the resolved form is needed.
        /// </summary>
        private string _path;

        /// <summary>
        /// Set only by SetDetector; SetDetectedvalue checks it for null before any detection call.
        /// </summary>
        private IDetectionDispatcher _detectorDispatcher;

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        [XmlAttribute]
        public InfoType DataType { get; set; }

        /// <summary>
        /// Gets or sets the path to the test item.
        /// </summary>
        /// <value>The path.</value>
        [Description("Path to property feature or ingredient.")]
        [XmlAttribute(AttributeName = "Path")]
        public string Path
        {
            get
            {
                // A leading '.' marks the path as relative to BasePath, and TrimStart removes
                // every leading dot. With BasePath "Cpu." and _path ".Model" the result is
                // "Cpu.Model". The IsNullOrEmpty check comes first, so Substring(0, 1) never runs
                // on an empty string.
                if (!string.IsNullOrEmpty(_path) && _path.Substring(0, 1) == "." && !string.IsNullOrEmpty(BasePath))
                    return BasePath + _path.TrimStart('.');

                // Absolute paths, and relative ones with no BasePath, are returned unchanged, dot
                // included.
                return _path;
            }

            set { _path = value; }
        }

        /// <summary>
        /// Gets or sets the required value type (STD, MARCOM, TOKEN).
        /// </summary>
        /// <value>The type of the required value.</value>
        [XmlAttribute(AttributeName = "ReqValType")]
        public RequiredValueType ReqValType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoTest"/> class.
        /// </summary>
        public InfoTest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoTest"/> class.
        /// Used in rule tests
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="dataType"></param>
        /// <param name="info"></param>
        public InfoTest(string name, string path, InfoType dataType, string info)
        {
            Name = name;
            Path = path;
            DataType = dataType;
            ReferenceInfo = info;
            // Rule-test instances are always shown in the report; the parameterless constructor
            // leaves DisplayInReport at its default.
            DisplayInReport = true;
        }

        /// <summary>
        /// Sets the detector.
        /// </summary>
        /// <param name="dispatcher">The detector.</param>
        public override void SetDetector(IDetectionDispatcher dispatcher)
        {
            _detectorDispatcher = dispatcher;
        }

        /// <summary>
        /// Evaluates the specified stop on fail.
        /// </summary>
        /// <param name="stopOnFail">if set to <c>true</c> [stop on fail].</param>
        /// <param name="failReason">The fail reason.</param>
        /// <param name="action"></param>
        /// <returns>TestTermResult.</returns>
        public override TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            using (new Tracer(THIS_MODULE))
            {
                Logger.Write("Name: " +
                    Name + "Path: " +
                    Path + "DataType: " +
                    DataType, THIS_MODULE, 4);

                var retVal = new InfoTestResult(this);

                // On the normal path the value is detected and returned at once.
                // SetResultTestInfoNote runs only on the stop-on-fail path below, which skips
                // detection and leaves StrDetectedValue unset.
                if (stopOnFail == false)
                {
                    SetDetectedvalue(Path, ref retVal);

                    //Replace SupportedCodes with token if exists
                    if (retVal.TestPass && !retVal.TestError && ReqValType == RequiredValueType.TOKEN)
                    {
                        // The resource table is looked up by the detected string itself, so the
                        // detected value must equal a resource key exactly for a substitution to
                        // happen.
                        ResourceManager r = new ResourceManager("Intel.PVT.Common.Resources.Marketing", Assembly.GetAssembly(typeof(Marketing)));
                        string resVal = null;
                        // ResourceManager.GetString throws on a null key, so a null detected value
                        // skips the lookup.
                        if (retVal.StrDetectedValue != null)
                            resVal = r.GetString(retVal.StrDetectedValue);

                        // GetString returns null for an unknown key; in that case, or when the
                        // resource is empty, the raw detected text is kept.
                        if (!string.IsNullOrEmpty(resVal))
                        {
                            retVal.StrDetectedValue = resVal;
                        }

                    }

                    return retVal;
                }

                // failReason replaces FailMessage only when it is non-empty. A null failReason
                // also passes this check and sets FailMessage to null.
                if (failReason != string.Empty)
                {
                    retVal.FailMessage = failReason;
                }

                SetResultTestInfoNote(retVal);

                return retVal;
            }
        }

        private void SetDetectedvalue(string path, ref InfoTestResult testResult)
        {
            // These three guards run before the try block, so their exceptions reach the caller of
            // Eval instead of being turned into a TestError.
            if (testResult == null)
                throw new ArgumentNullException(GetType().Name + ".Eval error: ref testResult is null");

            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(GetType().Name +
                                                ".Eval  error: path not supplied. Test name: " + testResult.Name);

            if (_detectorDispatcher == null)
                throw new ConformanceEngineException(GetType().Name +
                                                     ".Eval error: detector interface not initialized.");

            using (new Tracer(THIS_MODULE))
            {
                // Collects the name of the exception type that was caught, or the default text,
                // for the single log line written at the end.
                string ex = "No Exceptions.";
                try
                {
                    ulong outputNum;

                    switch (DataType)
                    {
                        case InfoType.BOOLEAN:
                            var outputBool = _detectorDispatcher.DetectIngredient<bool>(path);
                            testResult.StrDetectedValue = outputBool.ToString();
                            break;
                        case InfoType.ULONG:
                            outputNum = _detectorDispatcher.DetectIngredient<ulong>(path);
                            // ULONG is shown in upper-case hex with a 0x prefix, for example 255
                            // gives "0xFF"; ULONG_DEC below gives "255".
                            testResult.StrDetectedValue = String.Format("0x{0:X}", outputNum);
                            break;
                        case InfoType.STRING:
                            var outputStr = _detectorDispatcher.DetectIngredient<string>(path);
                            testResult.StrDetectedValue = outputStr;
                            break;
                        case InfoType.ULONG_DEC:
                            outputNum = _detectorDispatcher.DetectIngredient<ulong>(path);
                            testResult.StrDetectedValue = outputNum.ToString(CultureInfo.InvariantCulture);
                            break;
                        case InfoType.DECIMAL:
                            var outputDec = _detectorDispatcher.DetectIngredient<decimal>(path);
                            // The invariant culture keeps '.' as the decimal separator whatever
                            // the machine locale is, so 1.5 is always written as "1.5".
                            testResult.StrDetectedValue = outputDec.ToString(CultureInfo.InvariantCulture);
                            break;
                        case InfoType.VERSION:
                            var outputVer = _detectorDispatcher.DetectIngredient<Version>(path);
                            testResult.StrDetectedValue = outputVer.ToString();
                            break;
                        default:
                            // This is thrown inside the try, so an unknown DataType is handled by
                            // the catch clauses below rather than leaving the method.
                            throw new ConformanceEngineException("InfoTest.SetDetectedvalue, invalid type: " +
                                                                 DataType);
                    }

                    // Reached only when detection and formatting both succeed; every catch path
                    // leaves TestRunComplete as it was.
                    testResult.TestRunComplete = true;

                }
                catch (TargetInvocationException ex2)
                {
                    HandleTargetInvocationException(testResult, ex2);
                    // Records both the wrapper and its cause, for example
                    // "TargetInvocationException::IOException", or "No InnerException" when there
                    // is none.
                    string ieType = ex2.InnerException == null ? "No InnerException" : ex2.InnerException.GetType().Name;
                    ex = ex2.GetType().Name + "::" + ieType;
                }
                catch (TestFailureException ex1)
                {
                    HandleTestFailureException(testResult, ex1);
                    ex = ex1.GetType().Name;
                }
                catch (Exception ex0)
                {
                    ex = ex0.GetType().Name;
                    // Any other failure is kept on the result as an error with the exception
                    // message, not rethrown.
                    testResult.ErrorMessage = ex0.Message;
                    testResult.TestError = true;
                }
                // TestPass is set on every path that reaches here, including after a caught
                // exception, so an error shows through TestError and the handlers, not through
                // TestPass.
                testResult.TestPass = true;

                ex = "InfoTest.SetDetectedValue.  Ex: " + ex;
                Logger.Write(ex, THIS_MODULE, 4);
            }
        }
    }

    /// <summary>
    /// Class InfoTestResult.
    /// </summary>
    public class InfoTestResult : TestTermResult, IPathableResult
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        [XmlAttribute(AttributeName = "TestError")]
        public bool TestError { get; set; }

        /// <summary>
        /// Gets or sets the run complete.
        /// </summary>
        /// <value>The run complete.</value>
        [XmlAttribute(AttributeName = "TestRunComplete")]
        public bool TestRunComplete { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        [XmlAttribute(AttributeName = "ErrorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the fail message.
        /// </summary>
        /// <value>The fail message.</value>
        [XmlAttribute(AttributeName = "FailMessage")]
        public string FailMessage { get; set; }

        /// <summary>
        /// Gets or sets the detected value.
        /// </summary>
        /// <value>The detected value.</value>
        [XmlAttribute("DetectedValue")]
        public string StrDetectedValue { get; set; }

        /// <summary>
        /// Gets or sets the path to the test result.
        /// </summary>
        /// <value>The path.</value>
        [XmlAttribute("Path")]
        public string Path { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoTestResult"/> class.
        /// </summary>
        public InfoTestResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoTestResult"/> class.
        /// </summary>
        /// <param name="tst">The test conditional.</param>
        internal InfoTestResult(InfoTest tst)
            : base(tst)
        {
            // Copies the getter's resolved path, with BasePath applied, not the raw relative form.
            Path = tst.Path;
        }
    }
}
