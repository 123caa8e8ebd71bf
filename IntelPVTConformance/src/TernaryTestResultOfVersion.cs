/*
 * Report record and range evaluator for version tests, built from a TernaryTestOfVersion after
 * that item's Eval runs. The constructor copies the operator and both bounds. EvalInner supplies
 * DetectedVal and calls EvaluateDetectionResults, which accepts only RANGE with strictly ascending
 * bounds. Bounds are rendered through TernaryTestOfVersion.FormatVersion, so wildcard fields
 * appear as "x".
 */
using System;
using System.Xml.Serialization;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Convenience class, to drive reporting and other GUI items, from a 
    /// single collection of TestItemResult objects.
    /// Model programs should use TestItemResult exclusively.
    /// </summary>
    public class TernaryTestResultOfVersion : TestItemResult<Version>
    {
        [XmlAttribute(AttributeName = "Op")]
        public TernaryOperator Op { get; set; }

        [XmlIgnore]
        public Version ReqVal1 { get; set; }

        [XmlIgnore]
        public Version ReqVal2 { get; set; }

        [XmlAttribute(AttributeName = "DetectedValue")]
        public string StrDetectedVal
        {
            // The detected version uses Version.ToString, so a detected value never shows wildcard
            // notation and prints only the components it holds.
            get { return TestRunComplete ? DetectedVal.ToString() : null; }
            set { }
        }

        [XmlAttribute(AttributeName = "ReqVal1")]
        public string StrReqVal1
        {
            // FormatVersion turns an int.MaxValue field back into "x", so a bound read as
            // "1.2.x.x" appears in the report the same way.
            get { return TernaryTestOfVersion.FormatVersion(ReqVal1); }  // Required value may contain non-numeric info, based on test type.
            set { }        // define a no-op setter, otherwise, deserialize attempts to set read-only ReqVal1.
        }

        [XmlAttribute(AttributeName = "ReqVal2")]
        public string StrReqVal2
        {
            get { return TernaryTestOfVersion.FormatVersion(ReqVal2); }  // Required value may contain non-numeric info, based on test type.
            set { }        // define a no-op setter, otherwise, deserialize attempts to set read-only ReqVal1.
        }

        [XmlAttribute(AttributeName = "Path3")]
        public string Path3 { get; set; }


        public TernaryTestResultOfVersion()
        {
        }

        /// <summary>
        /// This is the constructor used by TernaryTestOfVersion, to serialize file results into the XML 
        /// output type which is part of the Conformance model report.
        /// </summary>
        /// <param name="tst"></param>
        internal TernaryTestResultOfVersion(TernaryTestOfVersion tst)
            :base(tst)
        {
            Op = tst.Op;
            ReqVal1 = tst.ReqVal1;
            ReqVal2 = tst.ReqVal2;
            StrReqVal2 = tst.ReqVal2Type == RequiredValueType.PATH ? tst.ReqVal2.ToString() : tst.StrReqVal2;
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

            // Like the decimal variant, any operator other than RANGE throws
            // InvalidOperationException, which EvalInner turns into a user prompt.
            if (Op != TernaryOperator.RANGE)
            {
                throw new InvalidOperationException("RANGE operation - Invalid ternary operation specified " + Op);
            }

            // Version comparison runs field by field, starting with Major. Equal bounds fail this
            // strict test and throw.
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

            return testPass;
        }
    }
}
