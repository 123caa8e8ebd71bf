using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Base class for all binary operator evaluations that result in a pass or fail.
    /// The required value is defined with the operator and a test pass returns a TRUE
    /// evaluation.
    /// </summary>
    public abstract class BinaryTestItem : TestItem
    {
        private BinaryOperator _op;


        /// <summary>
        /// Returns true if the supplied operator is valid for the test evaluation.
        /// </summary>
        public abstract bool IsOperatorValid(BinaryOperator op);

        [System.ComponentModel.Description("The comparison operation used for this test")]
        [XmlAttribute]
        public BinaryOperator Op
        {
            get
            { return this._op; }
            set
            {
                if (!this.IsOperatorValid(value))
                    throw new System.InvalidOperationException("TestItem.Op error, " + value + ", is not a valid binary operator for " + this.GetType().Name);
                _op = value;
            }
        }


    } //end class BinaryTestItem
}
