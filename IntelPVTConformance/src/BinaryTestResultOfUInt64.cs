/*
 * Carries the outcome of an unsigned 64-bit test into the results XML and decides pass or fail.
 * The constructor copies the operator, required value and display radix from a BinaryTestOfUInt64.
 * The string proxies format both values in that radix through TestItem.FormatNumberAsString.
 * EvaluateDetectionResults compares the numbers themselves, so the radix affects only how values
 * are displayed.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Serializable class for presentation of unsigned long values in
    /// Test Results page.
    /// </summary>
    public class BinaryTestResultOfUInt64 : TestItemResult<ulong>
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestResultOfUInt64.cs";

        #region Serializable Public Properties
        [XmlAttribute]
        public BinaryOperator Op { get; set; }

        /// <summary>
        /// Not written to XML itself; it only shapes how the ReqVal and DetectedValue attributes
        /// are written.
        /// </summary>
        [XmlIgnore]
        public Radix DisplayRadix { get; set; }

        /// <summary>
        /// Proxy for RequiredValues property.  This should be an intermediate control to allow for
        /// any string formatting of RequiredValue that might need to take place.
        /// </summary>
        [XmlAttribute(AttributeName = "ReqVal")]
        public string StrRequiredValue 
        { 
            get
            {
                return TestItem.FormatNumberAsString(DisplayRadix, this.RequiredVal);
            }
            // The empty setter lets XmlSerializer, which writes only properties that have both
            // accessors, emit ReqVal; text read back from XML is dropped.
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
                // Returns null until TestRunComplete is true, and XmlSerializer leaves out an
                // attribute whose value is null, so an unfinished test has no DetectedValue
                // attribute.
                return this.TestRunComplete ? TestItem.FormatNumberAsString(DisplayRadix, this.DetectedVal) : null;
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
        public BinaryTestResultOfUInt64()
            : base()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="tst">TestItem this result corresponds to.</param>
        internal BinaryTestResultOfUInt64(BinaryTestOfUInt64 tst)
            : base(tst)
        {
            Op = tst.Op;
            RequiredVal = tst.ReqVal;
            DisplayRadix = tst.DisplayRadix;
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
            using (new Tracer(THIS_MODULE))
            {
                // Every case either assigns ret or throws, so this initial false is never
                // returned.
                bool ret = false;

                // These are plain ulong comparisons. Example: detected 0x20 (32) against required
                // 0x1F (31) with GE gives true.
                switch (Op)
                {
                    case BinaryOperator.EQ:
                        {
                            ret = DetectedVal.Equals(RequiredVal);
                            break;
                        }
                    case BinaryOperator.GE:
                        {
                            ret = DetectedVal >= RequiredVal;
                            break;
                        }
                    case BinaryOperator.GT:
                        {
                            ret = DetectedVal > RequiredVal;
                            break;
                        }
                    case BinaryOperator.LE:
                        {
                            ret = DetectedVal <= RequiredVal;
                            break;
                        }
                    case BinaryOperator.LT:
                        {
                            ret = DetectedVal < RequiredVal;
                            break;
                        }
                    case BinaryOperator.NE:
                        {
                            ret = !DetectedVal.Equals(RequiredVal);
                            break;
                        }
                    // REGEX, NREGEX or any other operator throws InvalidOperationException.
                    default:
                        {
                            throw new InvalidOperationException("REGEX operator not valid for ulong values");
                        }
                }

                return ret;
            }
        }
        #endregion
    }
}
