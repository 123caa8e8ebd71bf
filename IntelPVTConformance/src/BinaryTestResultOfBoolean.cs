/*
 * Carries the outcome of a yes/no test into the results XML and decides pass or fail. The
 * constructor copies the operator and required value from a BinaryTestOfBoolean. StrRequiredValue
 * and StrDetectedValue format the values with TestItem.FormatAsString; the detected value is
 * written only once TestRunComplete is set. EvaluateDetectionResults supports only EQ and NE.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Serializable class for presentation of boolean values in
    /// Test Results page.
    /// </summary>
    public class BinaryTestResultOfBoolean : TestItemResult<Boolean>
    {
        // the name of the current module for logging purposes.
        private const string THIS_MODULE = "BinaryTestResultOfBoolean.cs";

        #region Serializable Public Properties
        /// <summary>
        /// Written as the Op attribute and read by EvaluateDetectionResults to choose between equal
        /// and not equal.
        /// </summary>
        [XmlAttribute(AttributeName="Op")]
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
                return TestItem.FormatAsString(this.RequiredVal);
            }
            // The empty setter keeps the property read/write so XmlSerializer writes it; a value
            // read from XML is ignored.
            set
            {
            }
        }

        /// <summary>
        /// Proxy for the DetectedValue property. This should be an intermediate control for
        /// any string formatting of the DetectedValue that might need to take place
        /// </summary>
        /// <remarks>This was added for boolean formatting.  Previously there was no detected
        /// value, resulting in pass/fail of a null value, which, currently, the site will not evaluate
        /// for PASS or FAIL.</remarks>
        [XmlAttribute(AttributeName = "DetectedValue")]
        public string StrDetectedValue
        {
            get
            {
                // Returns null before the run completes, so the DetectedValue attribute is left
                // out of the XML rather than showing false.
                return this.TestRunComplete ? TestItem.FormatAsString(this.DetectedVal) : null;
            }
            set
            {
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor required for XML serialization.
        /// </summary>
        public BinaryTestResultOfBoolean()
            : base()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="tst">TestItem this result corresponds to.</param>
        internal BinaryTestResultOfBoolean(BinaryTestOfBoolean tst)
            : base(tst)
        {
            this.Op = tst.Op;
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
                Boolean ret = false;

                // Example: with required true and detected false, EQ gives false and NE gives
                // true.
                switch (this.Op)
                {
                    case BinaryOperator.EQ:
                        {
                            ret = this.DetectedVal.Equals(this.RequiredVal);
                            break;
                        }
                    case BinaryOperator.NE:
                        {
                            ret = !(this.DetectedVal.Equals(this.RequiredVal));
                            break;
                        }
                    // Any other operator throws InvalidOperationException naming that operator;
                    // the test's Op setter already refuses such operators.
                    default:
                        {
                            throw new InvalidOperationException(String.Format("Operator: {0} not valid for Boolean values", Op));
                        }
                }

                return ret;
            }
        }
        #endregion
    }
}
