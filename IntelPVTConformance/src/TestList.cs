/*
 * Evaluates a composite test: each child TestTerm is evaluated in turn, and its pass flag is
 * folded into one TestListResult with AND or OR. Children whose warning type applies are forced to
 * pass and instead mark the list as holding a warning. Results can be reordered so that failures
 * or passes come first, and a passing OR list can hide its failing children from the report. A
 * static flag shared by every list makes children marked AllowSkip be skipped, and each one is
 * counted in a static counter. SetDetector hands a dispatcher down the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Intel.PVT.DetectionEngineDispatcher;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Conformance
{
    [XmlInclude(typeof(BinaryTestOfString)), XmlInclude(typeof(BinaryTestOfUInt64)), 
    XmlInclude(typeof(BinaryTestOfDecimal)), XmlInclude(typeof(BinaryTestOfBoolean)),
    XmlInclude(typeof(TernaryTestOfUInt64)), XmlInclude(typeof(TernaryTestOfVersion)),
    XmlInclude(typeof(TernaryTestOfDecimal)),
    XmlInclude(typeof(InnovationMatrixTest)),XmlInclude(typeof(DataSetForOpsTest)),
    XmlInclude(typeof(InfoTest)), XmlInclude(typeof(TestTerm)),XmlInclude(typeof(UserAlertTestList)),
    XmlInclude(typeof(IfThenTest))]
    [XmlType(AnonymousType = false, TypeName = "TestList")]
    public class TestList : TestTerm
    {
        private const string THIS_MODULE = "TestList";
        private LogicalOperator _op;
                       
        #region public properties

        [Description("Logical operator for evaluating the test list, one of: AND, OR.")]
        [XmlAttribute]
        public LogicalOperator Op
        {
            get
            {
                return _op;
            }
            set
            {
                // Values not defined in LogicalOperator are ignored, so _op keeps its previous
                // value rather than taking an undefined one.
                if( Enum.IsDefined( typeof(LogicalOperator), value) )
                {
                    _op = value;
                }
            }
        }

        [Description("What to do on pass or fail, one of: CONTINUE, HALT.")]
        [XmlAttribute]
        public TestAction Action { get; set; }

        [Description("List of constituent tests, cannot be set manually.")]
        [ReadOnly(true)]
        [XmlElement(ElementName = "TestTerm")]
        public List<TestTerm> Tests { get; set; }

        [Description("Controls whether subtests in a testlist are reordered and if so, how.")]
        [XmlAttribute]
        public ResultsReorderType ReorderType { get; set; }
        /// <summary>
        /// Static, so it applies to every TestList in the process at once, not just this instance.
        /// </summary>
        public static bool CheckForSkipTests { get; set; }

        /// <summary>
        /// Incremented by Eval and RemoveSkippedTests and reset to zero only by the two-argument
        /// constructor, so it accumulates across lists and runs otherwise.
        /// </summary>
        static public int SkippedTestsCount { get; private set; }
        #endregion
              
        #region public methods
        
        [Description("Whether failing OR results should appear in HTML report.")]
        [XmlAttribute(AttributeName="DisplayFailsInPassingOr")]
        public bool DisplayFailsInPassingOr { get; set; }

        /// <summary>
        /// Parameterless constructor used by the XML serializer; it defaults to fail-first ordering
        /// and shows the list in the report.
        /// </summary>
        public TestList()
        {
            ReorderType = ResultsReorderType.REORDER_FAIL_FIRST;
            Tests = new List<TestTerm>();
            DisplayInReport = true;
        }

        public TestList(string name, LogicalOperator op) 
        {
            ReorderType = ResultsReorderType.REORDER_FAIL_FIRST;
            Name = name;
            Action = TestAction.CONTINUE;
            Op = op;
            Tests = new List<TestTerm>();
            SkippedTestsCount = 0;
        }

        /// <summary>
        /// Recurses through the tree, because nested lists pass the dispatcher on to their own
        /// children.
        /// </summary>
        override public void SetDetector(IDetectionDispatcher dispatcher)
        {
            foreach( TestTerm tt in Tests )
            {
                tt.SetDetector(dispatcher);
            }
        }

        /// <summary>
        /// Evals the current testgroup.  If stopOnFail is false it evaluates all the test results on the group then returns the
        /// aggregate pass or fail
        /// </summary>
        override public TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            using (var locTracer = new Tracer(THIS_MODULE))
            {
                Logger.Write(String.Format("Name: {0}, Action: {1}, Op: {2}, stopOnFail: {3}, failReason: {4}", 
                    Name, Action, Op, stopOnFail, failReason), THIS_MODULE, (int)LogLevel.Debug);

                // at the end we replace each inner test termresult with it's own outer terms results, then we have to check
                // IsOqmt to see if they are a list or they get added directly to the toplevel array.
                TestListResult outerTestListResult = new TestListResult(this) { TestWarning = ResultWarningType.NONE, TestPass = (Op == LogicalOperator.AND) };

                // The aggregate starts at the identity value for the operator: true for AND and
                // false for OR. An empty or fully skipped list therefore passes under AND and
                // fails under OR.
                foreach (TestTerm innerTestTerm in Tests)
                {
                    // A skipped child produces no result and has no effect on the aggregate pass
                    // flag.
                    if (CheckForSkipTests && innerTestTerm.AllowSkip)
                    {
                        Logger.Write("****Skipped: " + innerTestTerm.Name, THIS_MODULE, (int)LogLevel.Info);
                        SkippedTestsCount++;
                        continue;
                    }
                    // EvalTerm also updates outerTestListResult.TestPass and TestWarning as a side
                    // effect, so the aggregate is complete once the loop ends.
                    TestTermResult innerTestTermResult = EvalTerm(stopOnFail, failReason, innerTestTerm, outerTestListResult); // this is the tricky call

                    AddResultToResultList(outerTestListResult, innerTestTermResult); // add inner results to outer results
                }

                // if this term is a OR and the overall result is true we need so see if we need to hide the fails. 
                // This will override the report display suppression of fails done earlier.
                if (Op == LogicalOperator.OR && outerTestListResult.TestPass)
                {
                    // Example: an OR list with children that pass and fail passes overall, and the
                    // failed child is hidden unless DisplayFailsInPassingOr and that child's own
                    // DisplayInReport are both true.
                    foreach (TestTermResult itr in outerTestListResult.Results)
                    {
                        bool displayFails = DisplayFailsInPassingOr && itr.DisplayInReport;
                        if (itr.TestPass == false && !displayFails)
                        {
                            itr.DisplayInReport = false;
                        }
                    }
                }

                Logger.Write(string.Format("TestList.Eval: Name= {0}, pass= {1}", outerTestListResult.Name, outerTestListResult.TestPass),
                    THIS_MODULE, (int)LogLevel.Trace);

                // These run only after every child has been folded in, so they see the final
                // aggregate pass flag.
                SetResultTestInfoNote(outerTestListResult);
                SetVectorTestPass(outerTestListResult.TestPass);
                SetResultTestVector(outerTestListResult);

                // A failing list under stopOnFail returns before AddVectorToInnovationMatrixArray,
                // so its vector is not added. A passing list, or any list when stopOnFail is
                // false, reaches the add below.
                if (stopOnFail)
                {
                    if (!outerTestListResult.TestPass)
                    {
                        return outerTestListResult;
                    }
                }

                AddVectorToInnovationMatrixArray();
                return outerTestListResult;
            }
        }

        /// <summary>
        /// Children are always evaluated with CONTINUE, whatever action this list was given. For
        /// NORMAL terms the child's pass flag is folded with Op. For warning terms whose condition
        /// holds, the child is marked WARNING and forced to pass without being folded. Example: an
        /// AND list with a WARN_FAIL child that fails stays passing, gets INTERNAL_WARNING, and the
        /// child reports pass with a warning. A warning term whose condition does not hold, such as
        /// WARN_FAIL that passes, is returned unchanged and neither folded nor marked.
        /// </summary>
        private TestTermResult EvalTerm(bool stopOnFail, string failReason, TestTerm term, TestListResult outerResultList)
        {
            // Always enter CONTINUE mode, we'll take action after mommy-eval
            TestTermResult  innerTestTermResult = term.Eval(stopOnFail, failReason, TestAction.CONTINUE);

            if (term.WarningType == WarnType.NORMAL)
            {
                if (Op == LogicalOperator.AND)
                {
                    outerResultList.TestPass &= innerTestTermResult.TestPass;
                }
                else if (Op == LogicalOperator.OR)
                {
                    outerResultList.TestPass |= innerTestTermResult.TestPass;
                }
                else
                {
                    // Reached only when Op is neither AND nor OR, for a NORMAL child.
                    throw new ConformanceEngineException(String.Format("Eval: invlid operator {0}", Op));
                }

                // A warning anywhere below a child propagates upward as INTERNAL_WARNING, one
                // level per nested list.
                if (innerTestTermResult.TestWarning != ResultWarningType.NONE)
                {
                    // inner list result
                    outerResultList.TestWarning = ResultWarningType.INTERNAL_WARNING;
                }
            }
            else if ( ( term.WarningType == WarnType.WARN_FAIL && 
                        innerTestTermResult.TestPass == false ) || ( term.WarningType == WarnType.WARN_PASS && 
                        innerTestTermResult.TestPass == true) || (term.WarningType == WarnType.WARN_ALWAYS ) )
            {
                // inner term pass/fail UI result
                innerTestTermResult.TestWarning = ResultWarningType.WARNING;
                
                outerResultList.TestWarning = ResultWarningType.INTERNAL_WARNING;
                // Forcing pass here makes the child sort among the passes and keeps it from being
                // hidden by the passing-OR rule in Eval.
                innerTestTermResult.TestPass = true;
            }
            return innerTestTermResult;
        }

        private void AddResultToResultList(TestListResult outerTestListResult, TestTermResult innerTestTermResult)
        {
            // When the host process is the tool checked by IsOqmt, results keep evaluation order
            // and ReorderType is ignored.
            if (IsOqmt())
            {
                outerTestListResult.Results.Add(innerTestTermResult);
            }
            else
            {
                switch (ReorderType)
                {
                    case ResultsReorderType.REORDER_NONE:
                        outerTestListResult.Results.Add(innerTestTermResult);
                        break;
                    // Example: children F1, P1, F2 evaluated in that order give F2, F1, P1,
                    // because each failure goes to index 0. Failures end up in reverse order and
                    // passes stay in their original order.
                    case ResultsReorderType.REORDER_FAIL_FIRST:
                        //Reorder results putting Fail first and Pass last
                        if (innerTestTermResult.TestPass == true)
                        {
                            outerTestListResult.Results.Add(innerTestTermResult);
                        }
                        else
                        {
                            outerTestListResult.Results.Insert(0, innerTestTermResult);
                        }
                        break;
                    // This is the mirror case: passes are reversed at the front and failures keep
                    // their original order at the end.
                    case ResultsReorderType.REORDER_PASS_FIRST:
                        //Reorder results putting Pass first and Fail last
                        if (innerTestTermResult.TestPass == true)
                        {
                            outerTestListResult.Results.Insert(0, innerTestTermResult);
                        }
                        else
                        {
                            outerTestListResult.Results.Add(innerTestTermResult);
                        }
                        break;
                    default:
                        // With an unrecognized ReorderType the child's result is logged about and
                        // not added to Results.
                        Logger.Write("TestList.ReorderType set to disallowed value.", THIS_MODULE, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the skip in Eval, this removes AllowSkip children from Tests permanently.
        /// Iterating over a ToArray copy allows removal from Tests inside the loop. Removed
        /// children are no longer seen by Eval, so they are not counted twice.
        /// </summary>
        internal void RemoveSkippedTests()
        {
            if (CheckForSkipTests)
            {
                foreach (var item in Tests.ToArray())
                {
                    if (item.AllowSkip)
                    {
                        Logger.Write("****Skipped: " + item.Name, THIS_MODULE, (int)LogLevel.Info);
                        Tests.Remove(item);
                        SkippedTestsCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Compares the current process's main module file name to a fixed name with case-sensitive
        /// equality. It is called once per child result, so the process is queried each time.
        /// </summary>
        private static bool IsOqmt()
        {
            var isOqmt = "OQMTool.exe" == Process.GetCurrentProcess().MainModule.ModuleName;
            return isOqmt;
        }

        #endregion

    }

}
