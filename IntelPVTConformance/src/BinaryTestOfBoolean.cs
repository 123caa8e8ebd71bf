/*
 * Tests a detected yes/no value against a required one. The constructor hands the required value
 * over as text through StrRequiredValue, and ParseRequiredValue is the only member that turns text
 * into ReqVal. Eval logs the settings, builds a TestItemResult<Boolean> with Make, passes it to
 * EvalInner and returns whatever EvalInner gives back. Only EQ and NE are allowed, because the Op
 * setter throws for anything IsOperatorValid refuses.
 */
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Linq;
using System.Resources;
using System.Xml.Serialization;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Evaluation of boolean values such as disabling Debug, etc.
    /// The test passes if the detected result matches the required
    /// value.
    /// </summary>
    public class BinaryTestOfBoolean : BinaryTestItem
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestOfBoolean.cs";

        #region Public Properties

        /// <summary>
        /// Excluded from XML, and the setter is private, so ParseRequiredValue is the only place
        /// that changes it. It reads false until a value has been parsed.
        /// </summary>
        [XmlIgnore]
        public Boolean ReqVal { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor: required for serialization
        /// </summary>
        public BinaryTestOfBoolean()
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
        public BinaryTestOfBoolean(string name, string path, BinaryOperator op, string reqVal, string info)
            : base()
        {
            this.Name = name;
            this.Path = path;
            // Op is set before the required value, and its setter calls IsOperatorValid, so an
            // operator such as GT throws InvalidOperationException here.
            this.Op = op;
            // The required value arrives as text such as "True" or "false" rather than as a bool.
            this.StrRequiredValue = reqVal;
            this.ReferenceInfo = info;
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
                    " Path: "+ this.Path + 
                    " Op: " + this.Op + 
                    " ReqVal: " + this.ReqVal, THIS_MODULE, GeneralLogEventIDS.TRACING_INFO);
                // Make builds the result object from this test. The object returned by EvalInner,
                // not the one Make built, is what Eval passes back.
                TestItemResult<Boolean> ret = TestItemResult<Boolean>.Make(this);
                ret = this.EvalInner<Boolean>(ret, stopOnFail, failReason);

                return ret;
            }
        }

        /// <summary>
        /// Returns true if the operator is valid for boolean values.
        /// </summary>
        public override bool IsOperatorValid(BinaryOperator op)
        {
            bool result = false;

            // EQ and NE are the only comparisons accepted for two yes/no values; every other
            // operator leaves result false.
            if (op == BinaryOperator.EQ || op == BinaryOperator.NE)
                result = true;

            return result;

        }

        /// <summary>
        /// Sets the required value from string input.
        /// </summary>
        /// <param name="strVal">The value to convert to required value.</param>
        protected sealed override void ParseRequiredValue(string strVal)
        {
            // Boolean.Parse ignores case and surrounding white space. Null throws
            // ArgumentNullException and any other text, for example "yes", throws FormatException,
            // so a bad required value fails here rather than during evaluation.
            ReqVal = Boolean.Parse(strVal);
        }

        /// <summary>
        /// Returns a string representation of the required test value.
        /// </summary>
        /// <returns>The string representation of the required test value</returns>
        internal override string FormatRequiredValue()
        {
            // Uses the shared TestItem.FormatAsString, which BinaryTestResultOfBoolean also uses
            // for its ReqVal attribute, so both show the value the same way.
            return FormatAsString(this.ReqVal);
        }
        #endregion
    }
}
