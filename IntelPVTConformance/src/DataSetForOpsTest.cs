/*
 * Evaluates a list of child terms, each of which must yield an InfoTestResult, and gathers their
 * detected values as decimals into a DataSetOpsData keyed by this term's resolved Path. The set is
 * added to TestSpec.DataSetResults only when every child produced a value, so tests reading that
 * collection never see a partial set. The term itself always reports a pass, and its result
 * carries the children's results and the resolved Path for serialization.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    [XmlInclude(typeof(TestTerm))]
    [XmlInclude(typeof(InfoTest))]
    [XmlType("DataSetForOps")]
    public class DataSetForOpsTest : TestTerm
    {
        #region Properties

        [Description("What to do on pass or fail, one of: CONTINUE, HALT.")]
        [XmlAttribute]
        public TestAction Action { get; set; }

        private string _path;
        [Description("Path to property feature or ingredient.")]
        [XmlAttribute(AttributeName = "Path")]
        public string Path
        {
            // A path starting with a dot is joined to BasePath when one is set. TrimStart removes
            // every leading dot, so BasePath "Root." with ".Item" gives "Root.Item", while
            // BasePath "Root" would give "RootItem".
            get
            {
                //Prepend base path if requested.
                if (!string.IsNullOrEmpty(_path) && _path.Substring(0, 1) == "." && !string.IsNullOrEmpty(BasePath))
                {
                    return (BasePath + _path.TrimStart('.'));
                }

                else
                {
                    return _path;
                }
            }
            set
            {
                _path = value;
            }
        }

        [Description("List of constituent tests, cannot be set manually.")]
        [ReadOnly(true)]
        [XmlElement(ElementName = "TestTerm")]
        public List<TestTerm> Tests { get; set; }

        #endregion Properties

        #region Constructors
        public DataSetForOpsTest()
        {
            Tests = new List<TestTerm>();
        }

        public DataSetForOpsTest(string name)
        {
            Name = name;
            Tests = new List<TestTerm>();
        }
        #endregion Constructors

        #region Methods
        public override TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            const string THIS_MODULE = "DataSetForOpsTest";
            Logger.Write("Name: " + Name + ", Action: " + Action + ", stopOnFail: " + stopOnFail + ", failReason: " + failReason, THIS_MODULE, (int)Loglevel.VERBOSE);


            //Create tlr
            DataSetForOpsTestResult tlr = new DataSetForOpsTestResult(this)
            {
                TestWarning = ResultWarningType.NONE,
                TestPass = true
            };

            //Evaluate all the results
            DataSetOpsData data = new DataSetOpsData();

            // Starts true. Any child with an empty detected value turns it off for the whole set,
            // but the loop never stops early and still collects the other values.
            bool addToTestSpec = true;
            // Every child result is kept, but only an InfoTestResult gives the set a value; other
            // result types are skipped.
            foreach (TestTerm t in Tests)
            {
                //there could be any type of formsengine form in this list.
                //simplest way to handle this is to just check to see if it is an infotest.
                //and if so, it was pretty well possible it is a form in this list
                TestTermResult result = t.Eval(stopOnFail, failReason, TestAction.CONTINUE);
                tlr.Results.Add(result);
                InfoTestResult r = result as InfoTestResult;
                if (r == null)
                {
                    continue;
                }

                //If test result Data set is not visible, it means that we can't access data from DP
                if (string.IsNullOrEmpty(r.StrDetectedValue))
                {
                    addToTestSpec = false;
                }
                else
                {
                    // Convert.ToDecimal parses with the invariant culture, so the result does not
                    // depend on the machine's locale, and a non-numeric value throws
                    // FormatException.
                    data.Data.Add(Convert.ToDecimal(r.StrDetectedValue, CultureInfo.InvariantCulture));
                }
            }

            // The key is the resolved Path, including any BasePath prefix.
            if (addToTestSpec)
            {
                //Add the raw data to the testspec so that it is available to other tests
                TestSpec.DataSetResults.Add(tlr.Path, data);
            }

            return tlr; //somehow we need the whole of this back
        }

        /// <summary>
        /// Forwards the dispatcher to every child so each can fetch detection data when evaluated.
        /// </summary>
        public override void SetDetector(IDetectionDispatcher dispatcher)
        {
            foreach (TestTerm t in Tests)
            {
                t.SetDetector(dispatcher);
            }
        }
        #endregion Methods
    } //class DataSetForOpsTest

    [XmlType("DataSetForOps.Result")]
    [System.Xml.Serialization.XmlInclude(typeof(TestTermResult))]
    public class DataSetForOpsTestResult : TestTermResult
    {
        [XmlElement(ElementName = "TestElement.Result")]
        public List<TestTermResult> Results { get; set; }

        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }

        public DataSetForOpsTestResult() : base()
        {
            Results = new List<TestTermResult>();
        }

        internal DataSetForOpsTestResult(DataSetForOpsTest tl)
            : base(tl)
        {
            // Reads Path through the getter, so the stored value is already resolved against
            // BasePath.
            Path = tl.Path;
            DisplayInReport = tl.DisplayInReport;
            Results = new List<TestTermResult>();
        }
    } //class DataSetForOpsTestResult
} //namespace Intel.PVT.Conformance
