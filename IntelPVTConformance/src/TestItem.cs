/*
 * Base class for every leaf test. It holds the property path to detect and the required value,
 * which is either a literal or a second property path, and it runs the evaluation sequence the
 * subclasses share. SetDetector must supply the dispatcher first. EvalInner then uses
 * SetDetectedvalue to fetch the required-value path, if there is one, and the test path; it asks
 * the result object to evaluate, turns configuration errors into a user prompt, and finally
 * records notes and vectors. Subclasses parse and format literal required values through
 * ParseRequiredValue and FormatRequiredValue, and the static helpers format and parse numbers for
 * them.
 */
using System;
using System.IO;
using Intel.PVT.Common;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.ComponentModel;
using Intel.PVT.DetectionEngineDispatcher;
using Intel.PVT.Common.Exceptions;
using System.Xml.Serialization;
using System.Reflection;
using Intel.PVT.Detection.Platform.PlatformLib;


namespace Intel.PVT.Conformance
{
    /// <summary>
    /// TestItem is the abstract base test class from which all other leaf test classes derive.
    /// Leaf classes include: BinaryTestOfUint64 (for now, including X_NOT_EQUAL, X_EQUAL, SUBSET_MATCH and IN_SET), 
    /// BinaryTestOfBoolean, BinaryTestOfString, TernaryTestOfUint64 (not currently used in any test)
    /// and the class TestOfNonCompliance. Most of the members in this base class are to support serialization 
    /// from an XML file.
    /// </summary>
    public abstract class TestItem : TestTerm
    {
        // remove redundant literal string -> use const string  [FxCop]
        private const string THIS_MODULE = "TestItem.cs";    
        private string _path;
        /// <summary>
        /// Stays null until SetDetector runs; SetDetectedvalue throws ConformanceEngineException
        /// while it is null.
        /// </summary>
        protected IDetectionDispatcher _detectorDispatcher = null;  // IMPORTANT: This member is set by SetDetector

        /// <summary>
        /// Subclasses turn a literal configuration string into their typed required value;
        /// StrRequiredValue calls this only for non-path values.
        /// </summary>
        protected abstract void ParseRequiredValue(string strVal);

        internal abstract string FormatRequiredValue();

        /// <summary>
        /// Description attribute provides text that appears in the tooltip popup in the Test Designer GUI (for BETA)
        /// </summary>
        [Description("The required value for this test to pass")]
        [XmlAttribute(AttributeName = "ReqVal")]
        public string StrRequiredValue
        {
            get
            {
                // A path-based required value round-trips as its path text, and a literal is
                // re-rendered by the subclass, for example with "x" wildcards for versions.
                if (ReqValType == RequiredValueType.PATH)
                {
                    return ReqValuePath;
                }
                else
                {
                    return FormatRequiredValue();
                }
            }
            set
            {
                // A value starting with "/" or "." is taken as a property path, but only for the
                // numeric and version test types listed. For string and boolean tests such a value
                // stays a literal, and an explicit PATH type is honoured for every type.
                bool hasPrefix = value.StartsWith("/") || value.StartsWith(".");
                // For all derived classes except TestOfString and TestOfBoolean, the path syntax is allowed
                if ((ReqValType == RequiredValueType.PATH) || 
                    (hasPrefix && (GetType() == typeof(BinaryTestOfDecimal) ||
                                   GetType() == typeof(BinaryTestOfUInt64) ||
                                   GetType() == typeof(TernaryTestOfUInt64) || 
                                   GetType() == typeof(TernaryTestOfVersion))))
                {
                    ReqValuePath = value;
                    ReqValType = RequiredValueType.PATH;
                }
                else
                {
                    // Clearing the path makes a later literal replace an earlier path value.
                    // ReqValType itself is not reset here.
                    ReqValuePath = string.Empty;
                    ParseRequiredValue(value);
                }
            }
        }

        /// <summary>
        /// Description attribute provides text that appears in the tooltip popup in the Test Designer GUI (for BETA)
        /// </summary>
        [Description("Path to property feature or ingredient.")]
        [XmlAttribute(AttributeName = "Path")]
        public string Path
        {
            get
            {
                // A leading "." makes the path relative to BasePath: all leading dots are trimmed
                // and BasePath is prefixed, so BasePath "/A/B" with "./C" yields "/A/B/C". Without
                // a BasePath the raw text is returned.
                if (!String.IsNullOrEmpty(_path) && (_path.Substring(0,1) == ".") && !String.IsNullOrEmpty(BasePath))
                {
                    return BasePath + _path.TrimStart(new[] {'.'});
                }
                else
                {
                    return _path;
                }
            }
            set { _path = value; }
        }
        
        /// <summary>
        /// Not serialized itself; StrRequiredValue exposes it as the ReqVal attribute.
        /// </summary>
        [XmlIgnore]
        public string ReqValuePath { get; set; }

        [XmlAttribute(AttributeName = "ReqValType")]
        public RequiredValueType ReqValType { get; set; }

        /// <summary>
        /// Evaluation state.  The variable _failedPrematurely, is a flag used to converge the evaluation of property values as exceptions
        /// are encountered in the evaluation model for detection.  In particular, detection errors can occur at various times in the processing sequence, 
        /// of which the caller is unaware at any given moment during the process.  The caller can check the result of the Eval method to attempt to confirm the 
        /// sequence of the process for evaluating the detected or derived values.  The variable _failedPrematurely, plays a more dispositive role to converge continued 
        /// evaluation of finished test items.  Once the flag is set to false, any continued processing of the test value, the detection or derived 
        /// value are etcetera are short-circuited.  Also, the caller should not make any presumptions about the position that a particular test 
        /// item may have in any given test configuration file.  Any order in the file is possible.
        /// </summary>
        private bool _failedPrematurely = true;

        public TestItem()
        {
            // Test items appear in reports unless the configuration turns this off.
            DisplayInReport = true;  // Default to true. Config Files set to false, when needed.
        }

        /// <summary>
        /// When stopOnFail is set, detection and evaluation are skipped and only the supplied fail
        /// reason is recorded. Both branches then run the same note, vector and matrix steps in a
        /// fixed order and return the same result instance.
        /// </summary>
        public TestItemResult<T> EvalInner<T>(TestItemResult<T> retVal, bool stopOnFail, string failReason)
        {
            if (!stopOnFail)
            {
                // Get and set the required value if it is a path, thus requiring interrogation of the SUT.
                if (ReqValType == RequiredValueType.PATH)
                {
                    retVal.RequiredValuePath = ReqValuePath;
                    // The required-value path is detected first and copied out of DetectedVal,
                    // because the second SetDetectedvalue call below writes into the same
                    // DetectedVal.
                    SetDetectedvalue(retVal.RequiredValuePath, ref retVal);
                    retVal.RequiredVal = retVal.DetectedVal;
                }
                
                // Get and set the test value, which is always a property path.
                SetDetectedvalue(Path, ref retVal);

                if (retVal.TestRunComplete && !_failedPrematurely)
                {
                    // Treat the supplied test value and the required value as operands, and test for a pass; 
                    // the specifics of the test depend on data types and the test operator (equality, less-than, range, etc).
                    // NOTE: EvaluateDetectionResults() potentially also has side-effects on test result data like DetectedVal.
                    try
                    {
                        // The result object decides pass or fail; an InvalidOperationException
                        // from it means the configuration is inconsistent, such as reversed bounds
                        // or an unsupported operator, rather than that the platform failed the
                        // test.
                        retVal.TestPass = retVal.EvaluateDetectionResults();
                    }
                    catch (InvalidOperationException e)
                    {
                        var headerMsg = "Error processing configuration requirements, please contact your Intel field representative for additional support.  When contacting " +
                                        "your representative include the debug zip that can be generated from the main window \"Actions->Export Debug Files\" menu option.";

                        retVal.DisplayOnError = headerMsg;
                        retVal.ErrorMessage = e.Message;
                        retVal.TestError = true;
                        const string qMessage = "Select 'OK' to continue testing, the current test will fail. \n\n" +
                                                "Select 'Cancel' to abort testing.";
                        // The prompt returns 0 for OK. Any other response aborts the whole run
                        // through UserCanceledException, while OK leaves this test marked as an
                        // error.
                        var response = ConformanceEngine.CallUserAlertInt(headerMsg + "\n\n" + qMessage, "Attention", UserAlertOptions.OK_CANCEL, UserAlertIcon.ICON_ERROR, UserAlertCondition.NONE, "nag message");
                        if (response != 0)
                        {
                            throw new UserCanceledException("User canceled out of further testing after config file error.", THIS_MODULE);
                        }
                    }
                }
                // An error forces a fail, whether it was recorded by the catch above or by the
                // detection handlers in SetDetectedvalue.
                if (retVal.TestError)
                {
                    retVal.TestPass = false;
                }
            }
            else // OnFail
            {
                if (!String.IsNullOrEmpty(failReason))
                {
                    retVal.FailMessage = failReason;
                }
            }

            SetResultTestInfoNote(retVal);
            SetVectorTestPass(retVal.TestPass);
            SetResultTestVector(retVal);
            AddVectorToInnovationMatrixArray();

            return retVal;
        }

        /// <summary>
        /// This is a convenience method to set the value detected by the detector in the test result item
        /// which is returned by the Eval call. Also, this method catches exceptions thrown by the Intel detector
        /// and sets the values in the test result class appropriately.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="testResult"></param>
        public void SetDetectedvalue<T>(string path, ref TestItemResult<T> testResult)
        {
            // The checks run before any detection, so a null result, an empty path or a missing
            // dispatcher throws instead of being recorded as a test failure.
            if (testResult == null)
            {
                throw new ArgumentNullException(GetType().Name + ".Eval error: ref testResult is null: " + path);
            }
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(GetType().Name + ".Eval  error: path not supplied. Test name: " + testResult.Name);
            }
            if (_detectorDispatcher == null)
            {
                throw new ConformanceEngineException(GetType().Name + ".Eval error: dispatcher interface not initialized.");
            }

            using (new Tracer(THIS_MODULE))
            {
                string exceptionName1;
                string failMessage = String.Empty;

                try
                {
                    // Success sets TestRunComplete and clears _failedPrematurely, and EvalInner
                    // needs both before it evaluates.
                    testResult.DetectedVal = _detectorDispatcher.DetectIngredient<T>(path);
                    testResult.TestRunComplete = true;
                    _failedPrematurely = false;
                    exceptionName1 = "NO exceptions.";
                }
                catch (TargetInvocationException e)   // Catch here for logging purposes.
                {
                    // The catches hand the result to TestTerm's handlers, which record the failure
                    // on it. Any unexpected exception is wrapped as a DetectionException, so every
                    // failure flows through the same handling and none escapes this method.
                    TestTerm.HandleTargetInvocationException(testResult, e);
                    string exName2 = (e.InnerException == null ? "No InnerException" : e.InnerException.GetType().Name);
                    exceptionName1 = e.GetType().Name + "::" + exName2;
                    failMessage = e.Message;
                }
                catch (TestFailureException e)  // Catch here for logging purposes.
                {
                    TestTerm.HandleTestFailureException(testResult, e);
                    exceptionName1 = e.GetType().Name;
                    failMessage = e.Message;
                }
                catch (DetectionException e)    // Catch here for logging purposes.
                {
                    TestTerm.HandleDetectionException(testResult, e);
                    exceptionName1 = e.GetType().Name;
                    failMessage = e.Message;
                }
                catch (Exception e)    // Catch here for logging purposes.
                {
                    TestTerm.HandleDetectionException(testResult, new DetectionException(e.Message, e));   
                    // Unknown exception; sent it through for exception accounting, DetectionException is 
                    // reported appropriately.
                    exceptionName1 = e.GetType().Name;
                    failMessage = e.Message;
                }

                // One line is logged at priority 4 for every detection attempt, holding the
                // result's path, the exception name ("NO exceptions." on success) and the message.
                exceptionName1 = String.Format("SetDetectedValue0, path: {0}, ex: {1}, msg: {2}. ", testResult.Path, exceptionName1, failMessage);
                Logger.Write(exceptionName1, THIS_MODULE, 4);
            }
        }

        /// <summary>
        /// A static utility method to format a Boolean value in lower case fashion.
        /// </summary>
        /// <param name="bVal"></param>
        /// <returns></returns>
        public static String FormatAsString(bool bVal)
        {
            return bVal.ToString().ToLower();
        }

        /// <summary>
        /// A static utility method to conveniently format a number as a string.
        /// </summary>
        /// <param name="r">Radix indicator (meaning hex or base-10).</param>
        /// <param name="uVal">Unsigned, long value to format as a string.</param>
        /// <returns></returns>
        public static String FormatNumberAsString(Radix r, UInt64 uVal)
        {
            String strRetVal;

            if (r == Radix.DECIMAL)
            {
                strRetVal = uVal.ToString(CultureInfo.InvariantCulture);
            }
            else if (r == Radix.HEX)
            {
                strRetVal = FormatHexVal(uVal);
            }
            else
            {
                String strExMsg = String.Format("Invalid radix specifier for BinaryTestOfUint64: {0}", r);
                Logger.Write(strExMsg, THIS_MODULE, 1);
                throw new InvalidOperationException(strExMsg);
            }

            return strRetVal;
        }

        /// <summary>
        /// A static utility method to conveniently format a number as a hexidecimal string.
        /// </summary>
        /// <param name="uVal"></param>
        /// <returns></returns>
        public static String FormatHexVal(UInt64 uVal)
        {
            return string.Format("0x{0:X}", uVal);
        }

        /// <summary>
        /// A static utility method to convert string formatted values to 64-bit unsigned ints. Specifically, input values
        /// may be formatted in base-10, or hex. Hex values are indicated by an "0x" prepended as a prefix.
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        public static UInt64 ParseUlongValue(string strVal)
        {
            UInt64 retVal;
            try
            {
                if (strVal.StartsWith("0x"))
                {
                    retVal = UInt64.Parse(strVal.Substring(2, strVal.Length - 2), NumberStyles.HexNumber);
                }
                else
                {
                    retVal = UInt64.Parse(strVal);
                }

                return retVal;
            }
            catch (FormatException e)
            {
                throw new ConformanceEngineException("Invalid numeric value.", e);
            }
            catch (OverflowException e)
            {
                throw new ConformanceEngineException("Invalid numeric value.", e);
            }
        }

        /// <summary>
        /// This must run before Eval, because SetDetectedvalue refuses to work without a
        /// dispatcher.
        /// </summary>
        public override void SetDetector(IDetectionDispatcher dispatcher)
        {
            _detectorDispatcher = dispatcher;
        }
    }
}
