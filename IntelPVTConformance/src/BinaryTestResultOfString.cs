/*
 * Carries the outcome of a text test into the results XML and decides pass or fail. The
 * constructor copies the operator and required text from a BinaryTestOfString. EQ and NE compare
 * ignoring case. REGEX and NREGEX go through the static EvaluateRegex, with RequiredVal as the
 * pattern and DetectedVal as the input. The ordering operators are logged and rejected with
 * InvalidOperationException, as is any unknown operator.
 */
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Serializable class for presentation of string values in
    /// Test Results page.
    /// </summary>
    public class BinaryTestResultOfString : TestItemResult<string>
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestResultOfString.cs";

        #region Serializable Public Properties
        /// <summary>
        /// Written as the Op attribute, and read by EvaluateDetectionResults to pick equality or
        /// pattern matching.
        /// </summary>
        [XmlAttribute]
        public BinaryOperator Op { get; set; }

        /// <summary>
        /// Proxy for RequiredValues property.  This should be an intermediate control to allow for
        /// any string formatting of RequiredValue that might need to take place.
        /// </summary>
        [XmlAttribute(AttributeName = "ReqVal")]
        public string StrRequiredValue
        {
            get
            {
                return this.RequiredVal;
            }
            // The empty setter makes XmlSerializer treat the proxy as read/write and write it;
            // values read back are discarded.
            set
            {
            }
        }

        /// <summary>
        /// Proxy for the DetectedValue property.  This should be an intermediate control to allow for
        /// any string formatting of DetectedValue that might need to take place.
        /// </summary>
        [XmlAttribute(AttributeName = "DetectedValue")]
        public string StrDetectedValue
        {
            get
            {
                // Returns null until TestRunComplete is set, so XmlSerializer leaves the attribute
                // out for an unfinished test.
                return this.TestRunComplete ? this.DetectedVal : null;
            }
            set
            {
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor: required for serialization
        /// </summary>
        public BinaryTestResultOfString()
            : base()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="tst">TestItem this result corresponds to.</param>
        internal BinaryTestResultOfString(BinaryTestOfString tst)
            : base(tst)
        {
            Op = tst.Op;
            RequiredVal = tst.ReqVal;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Executes the operator against the result of detection to see
        /// whether the required refrence value matches the detection
        /// result.
        /// </summary>
        /// <returns>True if the detected value satisfies the operator against the required value, false otherwise.</returns>
        public override bool EvaluateDetectionResults()
        {
            bool ret;

            switch (Op)
            {
                case BinaryOperator.EQ:
                    {
                        // String.Compare with ignoreCase set to true uses the current culture, so
                        // "Intel" equals "INTEL". Two nulls compare as equal; null against any
                        // text does not.
                        ret = (String.Compare(RequiredVal, DetectedVal, true) == 0);
                        break;
                    }
                case BinaryOperator.NE:
                    {
                        ret = (String.Compare(RequiredVal, DetectedVal, true) != 0);
                        break;
                    }
                case BinaryOperator.REGEX:
                case BinaryOperator.NREGEX:
                    {
                        // RequiredVal is the pattern and DetectedVal is the text searched.
                        ret = EvaluateRegex(RequiredVal, DetectedVal, Op);

                        break;
                    }
                // these operators are not valid for string objects
                case BinaryOperator.LT:
                case BinaryOperator.LE:
                case BinaryOperator.GT:
                case BinaryOperator.GE:
                    {
                        string msg = String.Format("Operator: {0} not valid for string values", Op);
                        Logger.Write(msg, THIS_MODULE, 0);
                        throw new InvalidOperationException(msg);
                    }
                // Reached only for an operator value outside the named cases; it is logged with
                // event id 0 and thrown.
                default:
                    {
                        string msg = "Invalid operator, this shouldn't happen: " + Op;
                        Logger.Write(msg, THIS_MODULE, 0);
                        throw new InvalidOperationException(msg);
                    }
            }

            return ret;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Evaluates the outcome of a regular expression regarding weather it 
        /// should or should not match a given test input string.
        /// </summary>
        /// <param name="regEx">The unparsed regular expression test string.</param>
        /// <param name="testVal">The input string to be tested against the regular expression</param>
        /// <param name="op">The binary operator, must be REGEX or NREGEX</param>
        /// <returns>Returns true if the detection should pass, false otherwise</returns>
        public static bool EvaluateRegex(string regEx, String testVal, BinaryOperator op)
        {
            // Any operator other than REGEX or NREGEX gives false rather than an exception.
            if (op != BinaryOperator.NREGEX && op != BinaryOperator.REGEX)
            {
                return false;
            }
            // A null or empty input fails REGEX and passes NREGEX without building the pattern, so
            // the pattern is not checked in that case.
            if (String.IsNullOrEmpty(testVal))
            {
                //return true if test expects no match, otherwise return false.
                return !(op == BinaryOperator.REGEX);
            }
            // IsMatch searches anywhere in the input unless the pattern is anchored. Example:
            // pattern 1\.2 on "1.2.5" gives a match, so REGEX returns true == true and passes,
            // while NREGEX returns true == false and fails.
            Regex isMatch;
            try
            {
                // Construction throws for a malformed or null pattern; either case is logged with
                // event id 1 and raised again as InvalidOperationException naming the pattern.
                isMatch = new Regex(regEx);
            }
            catch (Exception)
            {
                string msg = String.Format("Invalid Regex expression: {0}", regEx);
                Logger.Write(msg, THIS_MODULE, 1);
                throw new InvalidOperationException(msg);
            }

            //second term of expression returns a bool for comparison against the binary operat
            return isMatch.IsMatch(testVal) == (op == BinaryOperator.REGEX);

        }
        #endregion
    }
}
