/*
 * Tests a detected unsigned 64-bit number against a required one with any of the six ordering or
 * equality operators. The required value comes in as text. ParseRequiredValue records whether that
 * text starts with "0x" as DisplayRadix, then converts it with TestItem.ParseUlongValue.
 * DisplayRadix controls how FormatRequiredValue writes the value, and BinaryTestResultOfUInt64
 * copies it to format its own values. Eval just logs, builds the result with Make and returns what
 * EvalInner gives back.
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
    /// Provides evaluation of unsigned long integer values.
    /// Supports hexadecimal or decimal radix output.
    /// </summary>
    public class BinaryTestOfUInt64 : BinaryTestItem
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestOfUInt64.cs";

        #region Public Properties

        /// <summary>
        /// Excluded from XML; ParseRequiredValue is the only member that changes it.
        /// </summary>
        [XmlIgnore]
        public ulong ReqVal { get; private set; }

        /// <summary>
        /// Set only in ParseRequiredValue, so a test built by the parameterless constructor keeps
        /// default(Radix) until a value is parsed.
        /// </summary>
        [XmlIgnore]
        public Radix DisplayRadix { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor: required for serialization
        /// </summary>
        public BinaryTestOfUInt64()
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
        public BinaryTestOfUInt64(string name, string path, BinaryOperator op, string reqVal, string info)
            : base()
        {
            this.Name = name;
            this.Path = path;
            // Op is set first, and its setter throws InvalidOperationException for REGEX or
            // NREGEX.
            this.Op = op;
            // The required value is passed as text, for example "0x1F" or "31", so the display
            // radix can be taken from how it is written.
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
                    " Path: " + this.Path +
                    " Op: " + this.Op +
                    " ReqVal: " + this.ReqVal, THIS_MODULE, GeneralLogEventIDS.TRACING_INFO);

                // Make builds the result object; the object EvalInner returns is what Eval hands
                // back.
                TestItemResult<ulong> ret = TestItemResult<ulong>.Make(this);

                ret = this.EvalInner<ulong>(ret, stopOnFail, failReason);

                return ret;
            }
        }

        /// <summary>
        /// Returns whether the specified operator is valid for unsigned long datatypes (yes, regardless of radix).
        /// </summary>
        /// <param name="op">Operator to be validated.</param>
        /// <returns>True if this is a value binary operator and false otherwise.</returns>
        public override bool IsOperatorValid(BinaryOperator op)
        {
            bool result = false;

            // LT, LE, EQ, NE, GT and GE are accepted; any other operator leaves result false,
            // which makes the Op setter throw.
            switch (op)
            {
                case BinaryOperator.LT:
                    {
                        result = true;
                        break;
                    }
                case BinaryOperator.LE:
                    {
                        result = true;
                        break;
                    }
                case BinaryOperator.EQ:
                    {
                        result = true;
                        break;
                    }
                case BinaryOperator.NE:
                    {
                        result = true;
                        break;
                    }
                case BinaryOperator.GT:
                    {
                        result = true;
                        break;
                    }
                case BinaryOperator.GE:
                    {
                        result = true;
                        break;
                    }
            }

            return result;

        }

        /// <summary>
        /// Sets the required value, after first determining Radix from string.
        /// </summary>
        /// <param name="strVal">The value to convert to required value.</param>
        protected override void ParseRequiredValue(string strVal)
        {
            // Only a lowercase "0x" prefix selects hexadecimal display, so "0X1F" and "31" both
            // give Radix10. The radix is recorded before the number is converted.
            DisplayRadix = strVal.StartsWith("0x") ? Radix.Radix16 : Radix.Radix10;
            this.ReqVal = TestItem.ParseUlongValue(strVal);
        }

        /// <summary>
        /// Returns a string representation of the required test value.
        /// </summary>
        /// <returns>The string representation of the required test value</returns>
        internal override string FormatRequiredValue()
        {
            // Uses the radix recorded at parse time, so a value read as "0x1F" is formatted with
            // Radix16.
            return FormatNumberAsString(DisplayRadix, ReqVal);
        }

        #endregion
    }
}
