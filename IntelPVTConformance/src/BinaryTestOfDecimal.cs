/*
 * Tests a detected decimal number against a required one with any of the six ordering or equality
 * operators, and can shorten the reported value to a fixed number of decimal places. NumHelper
 * provides that truncation as extension methods on decimal. Eval runs the shared EvalInner step.
 * Then, when DisplayPrecision and the detected value are both non-zero, it copies the full value
 * into the result's RawDetectedValue and replaces DetectedVal with the truncated value. The result
 * must come back as a BinaryTestResultOfDecimal, or Eval throws.
 */
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Linq;
using System.Resources;
using System.Xml.Serialization;
using System.Globalization;

namespace Intel.PVT.Conformance
{
    public static class NumHelper
    {
        /// <summary>
        /// Precomputed powers of ten for precisions 0 through 10; larger precisions fall back to
        /// Math.Pow.
        /// </summary>
        private static readonly double[] PowersOf10 = new double[] 
        { 
            1E00, 1E01, 1E02, 1E03, 1E04, 
            1E05, 1E06, 1E07, 1E08, 1E09, 
            1E10 
        };

        /// <summary>
        /// Drops digits past the given precision, toward zero and without rounding, by working in
        /// decimal. At precision 2, 2.3456 becomes 234.56, is truncated to 234 and divided back to
        /// 2.34; -2.345 becomes -2.34. Precision 0 keeps only the whole part.
        /// </summary>
        public static decimal Truncate(this decimal dOrig, uint precision)
        {
            if (0 == precision)
            {
                return Math.Truncate(dOrig);
            }
            else
            {
                // The table has 11 entries, so precisions 0 to 10 are looked up and 11 or more are
                // computed.
                double pow10 = (PowersOf10.Length <= precision) ? Math.Pow(10, precision) : PowersOf10[precision];

                decimal decPow10 = Convert.ToDecimal(pow10);
                return Math.Truncate(dOrig * decPow10) / decPow10;
            }
        }

        /// <summary>
        /// Builds a format string of "0." followed by one "0" per decimal place, so precision 2
        /// gives "0.00". With it, 2.3456 is truncated and printed as "2.34", and 2.3 is padded to
        /// "2.30". The current culture's decimal separator is used.
        /// </summary>
        public static string ApplyPrecision(this decimal dOrig, uint precision)
        {
            string toStringFormat = "0.";
            for (int i = 0; i < precision; ++i)
            {
                toStringFormat += "0";
            }

            decimal truncated = dOrig.Truncate(precision);

            return truncated.ToString(toStringFormat);
        }
    }

    /// <summary>
    /// Provides evaluation of decimal values.
    /// Supports truncation of the detected value to a display precision.
    /// </summary>
    public class BinaryTestOfDecimal : BinaryTestItem
    {
        private const string THIS_MODULE = "BinaryTestOfDecimal.cs";

        // CPU Speed, for example, must be measured in truncated GHz and
        // otherwise the specifc RequiredValueType (Frequency) is unsupported;
        // client's guidance is that we should still be able to support this;
        // therefore, we will support arbitrary real number precision (up to
        // 10 decimal places; more than any of the upstream libraries would 
        // support)
        private const uint RESULT_PRECISION_UNCHANGED = 0;

        /// <summary>
        /// Excluded from XML. The parameterized constructor assigns it directly as a decimal, and
        /// ParseRequiredValue sets it from text.
        /// </summary>
        [XmlIgnore]
        public decimal ReqVal { get; private set; }

        /// <summary>
        /// Number of decimal places kept in the reported detected value. Here 0 means Eval leaves
        /// the value alone, whereas NumHelper.Truncate with 0 keeps only the whole number.
        /// </summary>
        [XmlAttribute]
        public uint DisplayPrecision { get; set; }

        public BinaryTestOfDecimal()
            : base()
        { }

        public BinaryTestOfDecimal(string name, string path, BinaryOperator op, decimal reqVal, string info, uint displayPrecision = RESULT_PRECISION_UNCHANGED)
            : base()
        {
            this.Name = name;
            this.Path = path;
            // The Op setter checks IsOperatorValid, so REGEX or NREGEX throws
            // InvalidOperationException.
            this.Op = op;
            this.ReqVal = reqVal;
            this.ReferenceInfo = info;
            // Defaults to 0, so a caller that omits displayPrecision gets the detected value
            // reported without truncation.
            this.DisplayPrecision = displayPrecision;
        }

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

                TestItemResult<decimal> ret = TestItemResult<decimal>.Make(this);

                // The object returned by EvalInner, not the one from Make, is the one checked and
                // adjusted below.
                ret = this.EvalInner<decimal>(ret, stopOnFail, failReason);

                // client's guidance is that we're going to declare 
                // a specific precision for our upstream results;
                // however, we're going to report the screenshot as the 
                // arbitrary real precision determined by the chipset
                BinaryTestResultOfDecimal ultimateResult = ret as BinaryTestResultOfDecimal;
                // Any other result type raises ConformanceEngineException, because
                // RawDetectedValue exists only on BinaryTestResultOfDecimal.
                if (null == ultimateResult)
                {
                    throw new ConformanceEngineException("Unexcpected error.");
                }

                // Truncation is skipped when the detected value is 0 or DisplayPrecision is 0, and
                // RawDetectedValue then stays at its default of 0. Example: detected 3.1999 with
                // precision 1 gives DetectedVal 3.1 and RawDetectedValue 3.1999.
                if ((ret.DetectedVal != 0) &&
                    (this.DisplayPrecision != RESULT_PRECISION_UNCHANGED))
                {
                    // This runs after EvalInner has returned. ret and ultimateResult refer to the
                    // same object, so both assignments change the returned result.
                    decimal truncated = ret.DetectedVal.Truncate(this.DisplayPrecision);
                    ultimateResult.RawDetectedValue = ret.DetectedVal;
                    ret.DetectedVal = truncated;
                }

                return ret;
            }
        }

        /// <summary>
        /// Returns whether the specified operator is valid for decimal values.
        /// </summary>
        /// <param name="op">Operator to be validated.</param>
        /// <returns>True if this is a value binary operator and false otherwise.</returns>
        public override bool IsOperatorValid(BinaryOperator op)
        {
            bool result = false;

            // LT, LE, EQ, NE, GT and GE are accepted; REGEX, NREGEX and any other value leave
            // result false.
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
        /// Sets the required value from string input.
        /// </summary>
        /// <param name="strVal">The value to convert to required value.</param>
        protected sealed override void ParseRequiredValue(string strVal)
        {
            // Decimal.Parse reads the text with the invariant culture's separators, and malformed
            // text throws FormatException.
            this.ReqVal = Decimal.Parse(strVal, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a string representation of the required test value.
        /// </summary>
        /// <returns>The string representation of the required test value</returns>
        internal override string FormatRequiredValue()
        {
                // The invariant culture always writes "." as the separator, so 1.5 is written as
                // "1.5" whatever the machine's locale is.
                return ReqVal.ToString(CultureInfo.InvariantCulture);
        }
    }
}
