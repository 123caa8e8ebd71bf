/*
 * Carries the outcome of a 64-bit unsigned ternary test into the report and evaluates it. Besides
 * RANGE, it supports BIT_EQUAL, which masks the detected value and compares it, and four
 * arithmetic operators that compute ReqVal1 op ReqVal2 and compare that with the detected value.
 * The constructor copies operator, bounds and DisplayRadix from a TernaryTestOfUInt64. Numbers are
 * written to XML through TestItem.FormatNumberAsString using DisplayRadix, so the same result
 * renders in decimal or in hex.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Convenience class, to drive reporting and other GUI items, from a 
    /// single collection of TestItemResult objects.
    /// Model programs should use TestItemResult exclusively.
    /// </summary>
    public class TernaryTestResultOfUInt64 : TestItemResult<ulong>
    {
        // remove redundant literal string -> use const string  [FxCop]
        private const string THIS_MODULE = "TernaryTestResultOfUInt64"; 

        [XmlAttribute(AttributeName = "Op")]
        public TernaryOperator Op { get; set; }

        [XmlIgnore]
        public ulong ReqVal1 { get; set; }

        [XmlIgnore]
        public ulong ReqVal2 { get; set; }

        /// <summary>
        /// It shapes the three string attributes below but is not itself written to the report.
        /// </summary>
        [XmlIgnore]
        public Radix DisplayRadix { get; set; }

        [XmlAttribute(AttributeName = "DetectedValue")]
        public string StrDetectedVal
        {
            // This stays null until detection completes. A radix other than DECIMAL or HEX makes
            // FormatNumberAsString log and throw InvalidOperationException.
            get { return TestRunComplete ? TestItem.FormatNumberAsString(DisplayRadix, DetectedVal) : null; }
            set { }
        }

        [XmlAttribute(AttributeName = "ReqVal1")]
        public string StrReqVal1
        {
            get { return TestItem.FormatNumberAsString(DisplayRadix, ReqVal1); }  // Required value may contain non-numeric info, based on test type.
            set { }        // define a no-op setter, otherwise, deserialize attempts to set read-only ReqVal1.
        }

        [XmlAttribute(AttributeName = "ReqVal2")]
        public string StrReqVal2
        {
            get { return TestItem.FormatNumberAsString(DisplayRadix, ReqVal2); }  // Required value may contain non-numeric info, based on test type.
            set { }        // define a no-op setter, otherwise, deserialize attempts to set read-only ReqVal1.
        }

        [XmlAttribute(AttributeName = "Path3")]
        public string Path3 {get;set;}

        public TernaryTestResultOfUInt64()
        {
        }

        /// <summary>
        /// This is the constructor used by TernaryTestOfUInt64, to serialize file results into the XML 
        /// output type which is part of the Conformance model report.
        /// </summary>
        /// <param name="tst"></param>
        internal TernaryTestResultOfUInt64(TernaryTestOfUInt64 tst)
            : base(tst)
        {
            Op = tst.Op;
            ReqVal1 = tst.ReqVal1;   
            ReqVal2 = tst.ReqVal2;   
            StrReqVal2 = tst.ReqVal2Type == RequiredValueType.PATH ? tst.ReqVal2.ToString() : tst.StrReqVal2;
            DisplayRadix = tst.DisplayRadix;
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
            // The evaluation is bracketed with Enterprise Library trace entries under this
            // module's category.
            using (new Tracer(THIS_MODULE))
            {
                bool testPass = false;
                // The arithmetic cases only compute pathCalcSolution and set this flag; the single
                // check after the switch decides pass or fail for all four of them.
                bool numericSolution = false;
                UInt64 pathCalcSolution = 0;

                switch (Op)
                {
                    case TernaryOperator.RANGE:
                        // The bounds must be strictly ascending, since equal bounds also throw;
                        // the detected value passes when it lies within both bounds inclusively.
                        if (ReqVal1 < ReqVal2)
                        {
                            if ((DetectedVal >= ReqVal1) && (DetectedVal <= ReqVal2))
                            {
                                testPass = true;
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("RANGE operation - Invalid test range: ReqVal1 > ReqVal2");
                        }
                        break;
                    case TernaryOperator.BIT_EQUAL:
                        // ReqVal1 is the mask and ReqVal2 the expected masked value. With
                        // DetectedVal 0x1F and mask 0x0F the masked value is 0x0F: an expected
                        // 0x0F passes and an expected 0x03 fails.
                        ulong maskedValue = DetectedVal & ReqVal1;

                        // preserve (accidentally) un-masked detected value
                        string failReason = String.Format("Value detected before the AND operation was 0x{0:X}.", DetectedVal);

                        // The masked value is logged at priority 3 for every BIT_EQUAL evaluation,
                        // whether it passes or fails.
                        Logger.Write("BIT_EQUAL maskedValue: 0x" + maskedValue.ToString("X"), THIS_MODULE, 3);

                        if (ReqVal2.Equals(maskedValue))
                        {
                            testPass = true;
                        }
                        else
                        {
                            // On failure the report shows the masked value while FailMessage keeps
                            // the original, for example "0x1F". On a pass DetectedVal stays
                            // unmasked.
                            FailMessage = failReason;
                            DetectedVal = maskedValue;
                        }
                        break;
                    case TernaryOperator.DIFFERENCE:
                        // For example, with ReqVal1 10 and ReqVal2 4, DIFFERENCE expects a
                        // detected value of 6, SUM expects 14 and MULTIPLY expects 40.
                        pathCalcSolution = ReqVal1 - ReqVal2;
                        numericSolution = true;
                        break;
                    case TernaryOperator.SUM:
                        pathCalcSolution = ReqVal1 + ReqVal2;
                        numericSolution = true;
                        break;
                    case TernaryOperator.DIVIDE:
                        // Integer division truncates, so 7 / 2 expects 3. A zero ReqVal2 raises
                        // DivideByZeroException, which is not the InvalidOperationException type
                        // that EvalInner catches.
                        pathCalcSolution = ReqVal1 / ReqVal2;
                        numericSolution = true;
                        break;
                    case TernaryOperator.MULTIPLY:
                        pathCalcSolution = ReqVal1 * ReqVal2;
                        numericSolution = true;
                        break;
                }

                // Operators not listed in the switch leave both flags false, so they return false
                // without throwing.
                if (numericSolution && (pathCalcSolution == DetectedVal))
                {
                    testPass = true;
                }

                return testPass;
            }
        }
    }
}
