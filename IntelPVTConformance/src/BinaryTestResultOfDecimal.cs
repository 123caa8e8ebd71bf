/*
 * Carries the outcome of a decimal test into the results XML and decides pass or fail. The
 * constructor copies the operator, display precision and required value from a
 * BinaryTestOfDecimal. EvaluateDetectionResults then compares DetectedVal with RequiredVal using
 * that operator. BinaryTestOfDecimal.Eval may afterwards replace DetectedVal with a truncated copy
 * and keep the full figure in RawDetectedValue, and both values are written as attributes.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Serializable class for presentation of decimal values in
    /// Test Results page.
    /// </summary>
    public class BinaryTestResultOfDecimal : TestItemResult<decimal>
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestResultOfDecimal.cs";

        #region Serializable Public Properties
        /// <summary>
        /// Written as the Op attribute, and read by EvaluateDetectionResults to choose the
        /// comparison.
        /// </summary>
        [XmlAttribute]
        public BinaryOperator Op { get; set; }

        /// <summary>
        /// Proxy for RequiredValue property.  This should be an intermediate control to allow for
        /// any string formatting of RequiredValue that might need to take place.
        /// </summary>
        [XmlAttribute(AttributeName = "ReqVal")]                
        public decimal RequiredValue
        {
            get
            {
                return this.RequiredVal;
            }

            // The empty setter exists because XmlSerializer writes only properties that have both
            // accessors; a value read back from XML is discarded.
            set
            {
            }
        }

        /// <summary>
        /// Proxy for DetectedValue property.  This should be an intermediate control to allow for
        /// any string formatting of DetectedValue that might need to take place.
        /// </summary>
        [XmlAttribute(AttributeName = "DetectedValue")]
        public decimal DetectedValue
        {
            get
            {
                return this.DetectedVal;
            }

            // Same empty setter as RequiredValue. This attribute is written whether or not
            // TestRunComplete is set.
            set
            {
            }
        }

        /// <summary>
        /// Holds the detected value before truncation. BinaryTestOfDecimal.Eval sets it only when
        /// it truncates; otherwise it stays 0.
        /// </summary>
        [XmlAttribute(AttributeName = "UntruncatedDetectedValue")]
        public decimal RawDetectedValue { get; set; }

        /// <summary>
        /// Copied from the test, so the report shows how many places DetectedValue was cut to; 0
        /// means it was not cut.
        /// </summary>
        [XmlAttribute(AttributeName = "DisplayPrecision")]
        public uint DisplayPrecision { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor: required for serialization
        /// </summary>
        public BinaryTestResultOfDecimal()
            : base()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="tst">TestItem this result corresponds to.</param>
        internal BinaryTestResultOfDecimal(BinaryTestOfDecimal tst)
            : base(tst)
        {
            this.Op = tst.Op;
            this.DisplayPrecision = tst.DisplayPrecision;
            this.RequiredVal = tst.ReqVal;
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
                bool ret;

                // Decimal comparison ignores scale, so 2.50 equals 2.5. Example: detected 2.34
                // against required 2.4 with GE gives false.
                switch (this.Op)
                {
                    case BinaryOperator.EQ:
                        {
                            ret = this.DetectedVal.Equals(this.RequiredVal);
                            break;
                        }
                    case BinaryOperator.GE:
                        {
                            ret = this.DetectedVal >= this.RequiredVal;
                            break;
                        }
                    case BinaryOperator.GT:
                        {
                            ret = this.DetectedVal > this.RequiredVal;
                            break;
                        }
                    case BinaryOperator.LE:
                        {
                            ret = this.DetectedVal <= this.RequiredVal;
                            break;
                        }
                    case BinaryOperator.LT:
                        {
                            ret = this.DetectedVal < this.RequiredVal;
                            break;
                        }
                    case BinaryOperator.NE:
                        {
                            ret = !this.DetectedVal.Equals(this.RequiredVal);
                            break;
                        }
                    // Any operator other than the six comparisons throws
                    // InvalidOperationException.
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
