/*
 * Holds a conformance test specification read from XML: a list of test groups combined by AND or
 * OR. SetDetectorStub must give every group its dispatcher before Eval runs. Eval passes each
 * group in order to EvalInnerList, which folds the verdicts of normal groups into one
 * TestSpecResult; warning groups are reported but never change that verdict. Once a group's stop
 * action fires, every later group runs with failStop set. Each constructor resets the static
 * Vectors list, which tests append to while evaluating, and the static DataSetResults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.DetectionEngineDispatcher;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// XmlInclude names the derived test types the serializer may meet inside a group, so they can
    /// be read and written.
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "TestSpec")]
    [XmlInclude(typeof(BinaryTestOfString)), XmlInclude(typeof(BinaryTestOfUInt64)),
    XmlInclude(typeof(BinaryTestOfDecimal)), XmlInclude(typeof(BinaryTestOfBoolean)),
    XmlInclude(typeof(TernaryTestResultOfUInt64)), XmlInclude(typeof(TernaryTestResultOfVersion)),
    XmlInclude(typeof(TernaryTestResultOfDecimal)),
    XmlInclude(typeof(InnovationMatrixTest)), XmlInclude(typeof(DataSetForOpsTest)),
    XmlInclude(typeof(TestList)), XmlInclude(typeof(InfoTest)),XmlInclude(typeof(QuerySome)),XmlInclude(typeof(QueryAll))]
    public class TestSpec : Serializeable
    {
        private const string THIS_MODULE = "TestSpec.cs";

        /// <summary>
        /// Filled from the group names on the first read of TestNames.
        /// </summary>
        List<string> _testNames;
       
        #region public properties

        [XmlAttribute(AttributeName = "El")]
        public string El { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "Operator")]
        public LogicalOperator Operator { get; set; }

        [XmlAttribute(AttributeName = "Action")]
        public TestAction Action { get; set; }

        [XmlElement("TestGroup")]
        public List<TestList> TestGroups { get; set; } 

        [XmlAttribute(AttributeName = "AllowSkip")]
        public bool AllowSkip { get; set; }
        
        [XmlAttribute( AttributeName = "RegExFriendlyString" )]
        public string RegExFriendlyString { get; set; }

        [XmlIgnore]
        public int TestGroupCount
        {
            get
            {
                return TestGroups.Count;
            }
            // Assignments are ignored, so the count always follows TestGroups.
            set
            {
            }
        }

        [XmlIgnore]
        public List<string> TestNames
        {
            get
            {
                // Names are gathered only while the list is empty, so later reads return the names
                // captured on the first read.
                if (_testNames.Count == 0)
                {
                    foreach ( TestList tg in TestGroups )
                    {
                        _testNames.Add(tg.Name);
                    }
                }
                return _testNames;
            }
            set
            {
            }
        }

        /// <summary>
        /// Static, so every TestSpec shares it; tests add their vectors here during evaluation.
        /// </summary>
        [XmlIgnore]
        public static List<TestTermVector> Vectors { get; set; }

        [XmlIgnore]
        public static Dictionary<String, DataSetOpsData> DataSetResults = new Dictionary<String, DataSetOpsData>();
        
        #endregion

        #region public methods  

        public TestSpec()
        {
            TestGroups = new List<TestList>();
            _testNames = new List<string>();
            // Building a spec clears vectors and data set results left from any earlier
            // evaluation.
            Vectors = new List<TestTermVector>();
            DataSetResults = new Dictionary<String, DataSetOpsData>();
        }

        public TestSpec(LogicalOperator op, string el, string desc)
        {
            El = el;
            Description = desc;
            Operator = op;
            TestGroups = new List<TestList>();
            _testNames = new List<string>();
            Vectors = new List<TestTermVector>();
            DataSetResults = new Dictionary<string, DataSetOpsData>();
        }

        public List<string> GetTermNames(TestList tl)
        {
            List<string> tg = new List<string>();
            tg.AddRange(from tt in tl.Tests
                        select tt.Name);

            return tg;
        }

        public List<string> GetListNames(TestList tl)
        {
            List<string> tg = new List<string>();
            tg.AddRange(from t in tl.Tests
                          select t.Name);

            return tg;
        }

        /// <summary>
        /// Must run before Eval, because quantified groups throw when no detector is set.
        /// </summary>
        public void SetDetectorStub(IDetectionDispatcher detectorDispatcher)
        {
            foreach (TestList tg in TestGroups)
            {
                tg.SetDetector(detectorDispatcher);
            }
        }

        public TestList GetNamedTest(string testName)
        {
            // Returns null when no group has that name; the comparison is ordinal and
            // case-sensitive.
            return TestGroups.FirstOrDefault(tg => tg.Name.Equals(testName));
        }

        public TestSpecResult Eval()
        {
            using (new Tracer(THIS_MODULE))
            {
                var stopOnFail = false;
                // Pass starts true for AND, so any failing group clears it, and false for OR, so
                // any passing group sets it. Completed and Error are computed from the group
                // results when read.
                var testSpecResult = new TestSpecResult(this){Completed = true, Error = false, Pass = (Operator == LogicalOperator.AND)};

                foreach (TestList tg in TestGroups)
                {
                    // Once a group requests a stop, stopOnFail stays true; every later group still
                    // runs, but with failStop set.
                    stopOnFail |= EvalInnerList(tg, stopOnFail, testSpecResult);
                }

                return testSpecResult;
            }
        }

        private bool EvalInnerList(TestList tg, bool stopOnFail, TestSpecResult outerResultList)
        {
            // always continue until the whole spec has been run.
            var abort = false;
            // Groups always run with CONTINUE; the group's own Action is checked after its result
            // is recorded.
            var tgResult = tg.Eval(stopOnFail, "", TestAction.CONTINUE) as TestListResult;
            if (tgResult == null)
            {
                Logger.Write("Conversion error - panic stop", THIS_MODULE, 0);
                // A result that is not a list is left out of the report and never requests a stop.
                return false;
            }

            if (tg.WarningType == WarnType.NORMAL)
            {
                if (Operator == LogicalOperator.AND)
                {
                    outerResultList.Pass &= tgResult.TestPass;
                }
                else if (Operator == LogicalOperator.OR)
                {
                    outerResultList.Pass |= tgResult.TestPass;
                }
                else
                {
                    // RANGE, or any other operator, is rejected for normal groups.
                    throw new ConformanceEngineException(String.Format("Eval: invlid operator {0}", Operator));
                }
            }
            else if ( ( tg.WarningType == WarnType.WARN_FAIL && tgResult.TestPass == false ) ||
                    ( tg.WarningType == WarnType.WARN_PASS && tgResult.TestPass == true ) ||
                    ( tg.WarningType == WarnType.WARN_ALWAYS ) )
            {
                // Warning groups never touch the spec's Pass. A matching one is shown as passing
                // with a warning, so a failing WARN_FAIL group cannot trigger FAIL_STOP below.
                tgResult.TestWarning = ResultWarningType.WARNING;
                tgResult.TestPass = true;
            }
            outerResultList.TestGroupResults.Add(tgResult);
            if ( (tgResult.TestPass == false && tg.Action == TestAction.FAIL_STOP) ||
                (tgResult.TestPass == true && tg.Action == TestAction.SUCCESS_STOP) )
            {
                Logger.Write(tgResult.Name + " " + tgResult.TestPass.ToString() + " Code wants to abort TestSpec.Eval()", THIS_MODULE, (int)LogLevel.Info);
                // True makes Eval run every later group with failStop set.
                abort = true;
            }
            return abort;
        }
        #endregion
    }
}
