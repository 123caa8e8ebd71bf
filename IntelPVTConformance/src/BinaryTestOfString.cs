/*
 * Tests a detected text value against required text, either by equality that ignores case or by a
 * regular expression. Eval creates a BinaryTestResultOfString from this test, runs EvalInner on it
 * and requires the result to come back as that type. When the required value type is TOKEN, it
 * then swaps resource tokens for their display text. For REGEX and NREGEX it also rewrites the
 * result's RequiredVal into readable text. These steps change only the returned result; the test's
 * own ReqVal keeps what the constructor or ParseRequiredValue stored.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Xml.Serialization;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Evaluation of string values such as Make, Model, etc.
    /// The test passes if the detected result matches the required
    /// value.
    /// </summary>
    public class BinaryTestOfString : BinaryTestItem
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestOfString.cs";

        #region Public Properties	

        /// <summary>
        /// The required value for this test to pass
        /// </summary>
        [Description("The required value for this test to pass")]
        [XmlIgnore]
        public string ReqVal { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor: required for serialization
        /// </summary>
        public BinaryTestOfString()
            : base()
        { }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="name">The name of this test</param>
        /// <param name="path">The detection path</param>
        /// <param name="op">The binary operator</param>
        /// <param name="reqVal">The required value in string form</param>
        /// <param name="info">Reference info for this test</param>
        public BinaryTestOfString(string name, string path, BinaryOperator op, string reqVal, string info)
            : base()
        {
            Name = name;
            Path = path;
            Op = op;
            // ReqVal is assigned directly rather than through StrRequiredValue, so the text is
            // kept exactly as given.
            ReqVal = reqVal;
            ReferenceInfo = info;

            // When the required value type is PATH, the same text is also stored as ReqValuePath.
            if (this.ReqValType == RequiredValueType.PATH)
            {
                ReqValuePath = ReqVal;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The primary public method for this type, Eval() performs a detection and 
        /// returns the test results.
        /// </summary>
        /// <param name="stopOnFail">Whether evaluation stops on failure</param>
        /// <param name="failReason">The reason why the test failed</param>
        /// <param name="action">The action taken due to test failure</param>
        /// <returns>Results of the detection pass or fail as well as the detected value</returns>
        public override TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            using (new Tracer(THIS_MODULE))
            {
                Logger.Write("Name: " + this.Name +
                    " Path: " + this.Path +
                    " Op: " + this.Op +
                    " ReqVal: " + this.ReqVal, THIS_MODULE, GeneralLogEventIDS.TRACING_INFO);
                // The result is constructed here, copying Op and ReqVal from this test, instead of
                // being built through TestItemResult.Make.
                BinaryTestResultOfString btros = new BinaryTestResultOfString(this);
                TestTermResult ret = this.EvalInner<String>(btros, stopOnFail,
                    failReason);

                btros = ret as BinaryTestResultOfString;
      
                // Any other result type is logged under event id 1 and raised as
                // ConformanceEngineException, because the token and regex steps below need a
                // BinaryTestResultOfString.
                if (null == btros)
                {
                    String msg = "Invalid return from BinaryTestOfString.Eval(" + Path + "), resul type: " + ret.GetType().Name;
                    Logger.Write(msg, THIS_MODULE, 1);
                    throw new ConformanceEngineException(msg);
                }

                // Token resolution runs before the regex rewrite, so if the required token
                // resolves, it is the resolved text that gets made readable.
                ResolveTokens(ref btros);

                if (Op == BinaryOperator.NREGEX || Op == BinaryOperator.REGEX)
                {
                    // Only the required text carried on the result is rewritten; the pattern held
                    // by this test is left unchanged.
                    btros.RequiredVal = GetReadableRegex(btros.RequiredVal);
                }

                return btros;
            }
        }

        /// <summary>
        /// Returns true if the operator is valid for string values.
        /// </summary>
        public override bool IsOperatorValid(BinaryOperator op)
        {
            bool result = false;

            // The ordering operators LT, LE, GT and GE fall through and are refused; only the two
            // equality and two pattern operators are accepted.
            switch(op)
            {
                case BinaryOperator.EQ:
                case BinaryOperator.NE:
                case BinaryOperator.REGEX:
                case BinaryOperator.NREGEX:
                {
                    result = true;
                    break;
                }
            }

           return result;
        }

        /// <summary>
        /// Does nothing unless the required value type is TOKEN. The required and detected values
        /// are each looked up as keys in the Marketing resources, independently of each other. Each
        /// one is replaced only when the lookup returns non-empty text, so an unknown key leaves
        /// the raw token in place.
        /// </summary>
        private void ResolveTokens(ref BinaryTestResultOfString ret)
        {
            if (this.ReqValType == RequiredValueType.TOKEN)
            {
                // Reads the resources under that base name from the assembly that defines
                // Intel.PVT.Common.Resources.Marketing.
                ResourceManager rm = new ResourceManager("Intel.PVT.Common.Resources.Marketing",
                    Assembly.GetAssembly(typeof(Intel.PVT.Common.Resources.Marketing)));

                // If we can resolve the requirement token we will replace it in the 
                // result object.  If we can't then the test will just fail and the 
                // upstream software will consider the detected value to be BAD DATA.
                if (!string.IsNullOrEmpty(this.ReqVal))
                {
                    string resolved = rm.GetString(this.ReqVal);

                    if (!string.IsNullOrEmpty(resolved))
                    {
                        ret.RequiredVal = resolved;
                    }
                }

                if (!string.IsNullOrEmpty(ret.DetectedVal))
                {
                    string resolved = rm.GetString(ret.DetectedVal);

                    if (!string.IsNullOrEmpty(resolved))
                    {

                        ret.DetectedVal = resolved;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the required value from string input.
        /// </summary>
        /// <param name="strVal">The value to convert to required value.</param>
        protected sealed override void ParseRequiredValue(string strVal)
        {
            // Text needs no conversion, so the string is stored as given, including null.
            this.ReqVal = strVal;
        }

        /// <summary>
        /// Returns a string representation of the required test value.
        /// </summary>
        /// <returns>The string representation of the required test value</returns>
        internal override string FormatRequiredValue()
        {
            return this.ReqVal;
        }

        /// <summary>
        /// Turns a pattern into text for reports: "\." becomes ".", "\d+" and "\d" become "x", and
        /// "|" becomes " OR ". For example, 1\.2\.\d+|3 reads "1.2.x OR 3". "\d+" is replaced
        /// before "\d"; otherwise it would read "x+".
        /// </summary>
        private static string GetReadableRegex(String value)
        {
            StringBuilder tempReqVal = new StringBuilder(value); 
            tempReqVal.Replace("\\.", ".");
            tempReqVal.Replace("\\d+", "x");
            tempReqVal.Replace("\\d", "x");
            tempReqVal.Replace("|", " OR ");
            
            return tempReqVal.ToString();
        }
        #endregion
    }
}
