/*
 * Carries the outcome of a decimal range test into the XML conformance report. The internal
 * constructor copies the operator, the bounds and DisplayPrecision from a TernaryTestOfDecimal.
 * EvalInner then fills DetectedVal and calls EvaluateDetectionResults, which passes when the
 * detected value lies inside the inclusive bounds. Decimal values reach the serializer only as
 * invariant-culture strings.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Convenience class, to drive reporting and other GUI items, from a 
    /// single collection of TestItemResult objects.
    /// Model programs should use TestItemResult exclusively.
    /// </summary>
    public class TernaryTestResultOfDecimal : TestItemResult<decimal>
    {
        [XmlAttribute(AttributeName = "Op")]
        public TernaryOperator Op { get; set; }

        [XmlIgnore]
        public decimal ReqVal1 { get; set; }

        [XmlIgnore]
        public decimal ReqVal2 { get; set; }

        [XmlAttribute(AttributeName = "DetectedValue")]
        public string StrDetectedVal
        {
            // This stays null until detection completes, so no DetectedValue attribute is written
            // for a test that never ran. Invariant culture keeps the report as "1.5" regardless of
            // the machine's locale.
            get { return TestRunComplete ? DetectedVal.ToString(CultureInfo.InvariantCulture) : null; }
            set { }
        }

        [XmlAttribute(AttributeName = "ReqVal1")]
        public string StrReqVal1
        {
            get { return ReqVal1.ToString(CultureInfo.InvariantCulture); }  // Required value may contain non-numeric info, based on test type.
            set { }        // define a no-op setter, otherwise, deserialize attempts to set read-only ReqVal1.
        }

        [XmlAttribute(AttributeName = "ReqVal2")]
        public string StrReqVal2
        {
            get { return ReqVal2.ToString(CultureInfo.InvariantCulture); }  // Required value may contain non-numeric info, based on test type.
            set { }        // define a no-op setter, otherwise, deserialize attempts to set read-only ReqVal1.
        }

        [XmlAttribute(AttributeName = "Path3")]
        public string Path3 { get; set; }

        /// <summary>
        /// Copied from the test item and serialized as-is; nothing in this class uses it to round
        /// the values.
        /// </summary>
        [XmlAttribute(AttributeName = "DisplayPrecision")]
        public UInt32 DisplayPrecision { get; set; }


        /// <summary>
        /// The parameterless constructor lets XmlSerializer rebuild the object from a report.
        /// </summary>
        public TernaryTestResultOfDecimal()
        {
        }

        /// <summary>
        /// This is the constructor used by TernaryTestOfDecimal, to serialize file results into the XML 
        /// output type which is part of the Conformance model report.
        /// </summary>
        /// <param name="tst"></param>
        internal TernaryTestResultOfDecimal(TernaryTestOfDecimal tst)
            : base(tst)
        {
            Op = tst.Op;
            ReqVal1 = tst.ReqVal1;
            ReqVal2 = tst.ReqVal2;
            StrReqVal2 = tst.ReqVal2Type == RequiredValueType.PATH ? tst.ReqVal2.ToString(CultureInfo.InvariantCulture) : tst.StrReqVal2;
            DisplayPrecision = tst.DisplayPrecision;
        }


        /// <summary>
        /// Derived test items override this method to refine the algorithms which evaluate detection. 
        /// For example, TernaryTestOfUint64 and TernaryTestOfVersion override this function. Other, test types can
        /// follow this pattern, when a type is introduced that does not have a prebuilt evaluation method. Most
        /// test  types are handled properly by this  default function, most notably, single-operand
        /// types work with this default.  Simple comparsion (equality or ranges) also work with this default.
        /// </summary>
        /// <returns></returns>
        public override bool EvaluateDetectionResults()
        {
            bool testPass = false;

            // Any operator other than RANGE throws InvalidOperationException; EvalInner catches
            // that type, marks the result as a test error and asks the user whether to continue.
            if (Op != TernaryOperator.RANGE)
            {
                throw new InvalidOperationException("RANGE operation - Invalid ternary operation specified " + Op);
            }

            // The bounds must be strictly ascending, so equal bounds also take the else branch and
            // throw.
            if (ReqVal1 < ReqVal2)
            {
                // Both ends are inclusive. With bounds 1.0 and 2.5, a detected 2.5 passes and a
                // detected 2.6 fails.
                if ((DetectedVal >= ReqVal1) && (DetectedVal <= ReqVal2))
                {
                    testPass = true;
                }
            }
            else
            {
                throw new InvalidOperationException("RANGE operation - Invalid test range: ReqVal1 > ReqVal2");
            }

            return testPass;
        }
    }
}
