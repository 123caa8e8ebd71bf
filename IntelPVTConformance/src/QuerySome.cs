/*
 * Device-count test that passes when the number of passing children or instances lies within
 * MinOccurs and MaxOccurs. With Op RANGE the children are evaluated once and counted. Any other Op
 * evaluates them once per detected instance through EvalInner. Both paths share
 * QuerySomeIterationResultEval as the count rule.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;

#endregion

namespace Intel.PVT.Conformance
{
    /// <summary>
    ///  QuerySome: implements sevral multiple-instantiations (e.g. NIC, HD-Audio, etc.) support.
    /// </summary>
    public class QuerySome : QuantifiedTestList
    {
        #region Constants

        private const string THIS_MODULE = "QuerySome";

        #endregion

        #region Properties

        [XmlAttribute (AttributeName = "MaxOccurs")]
        public ulong MaxOccurs { get; set; }

        #endregion

        #region Public Methods

        public QuerySome ()
        {
        }

        public QuerySome (string name, LogicalOperator op)
        {
            Name = name;
            Action = TestAction.CONTINUE;
            Op = op;
            // Unlike the parameterless constructor, this one makes the test appear in the report.
            DisplayInReport = true;
            Tests = new List<TestTerm>();
        }

        #endregion

        #region Nonreference Donors

        /// <summary>
        ///  Perform this test with accordance to test range policy.
        /// </summary>
        public override TestTermResult Eval (bool stopOnFail, string failReason, TestAction action)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                Logger.Write("QuerySome: Name=" + Name + ", Path=" + Path + ", MinOccurs=" + MinOccurs + ", MaxOccurs=" + MaxOccurs + ", Op=" + Op, THIS_MODULE, 4);

                // Initialize
                TestListResult retVal = new QuerySomeResult(this);

                // RANGE counts child tests directly, with no per-instance count query.
                if (Op == LogicalOperator.RANGE)
                {
                    EvalRange(ref retVal, stopOnFail, failReason, QuerySomeIterationResultEval);
                }
                else
                {
                    EvalInner(ref retVal, stopOnFail, failReason, QuerySomeIterationResultEval);
                }

                return (retVal);
            }
        }

        /// <summary>
        ///  Action delegate .
        /// </summary>
        protected bool QuerySomeIterationResultEval (ulong passCount)
        {
            // Both bounds zero means nothing may pass: 0 passes gives true, 1 gives false.
            // MaxOccurs 0 with MinOccurs 2 has no upper bound, so 3 passes and 1 fails. MinOccurs
            // 1 with MaxOccurs 2 fails at 3.
            return (MinOccurs == 0 && MaxOccurs == 0 && passCount > 0) ? false : ((MaxOccurs == 0 && passCount >= MinOccurs) ? true : (passCount >= MinOccurs && passCount <= MaxOccurs));
        }

        #endregion
    }
}
