using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;
#if WPF_ENABLED
using System.Windows;
using System.Windows.Controls;
#else
using System.Windows.Forms;
#endif
using System.IO;
using System.ComponentModel;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.DetectionEngineDispatcher;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Toplevel output from running the engine for this spec
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "TestSpec.Result")]
    [XmlInclude(typeof(BinaryTestResultOfString))]
    [XmlInclude(typeof(BinaryTestResultOfUInt64))]
    [XmlInclude(typeof(BinaryTestResultOfBoolean))]
    [XmlInclude(typeof(BinaryTestResultOfDecimal))]
    [XmlInclude(typeof(TernaryTestResultOfUInt64))]
    [XmlInclude(typeof(TernaryTestResultOfVersion))]
    [XmlInclude(typeof(TernaryTestResultOfDecimal))]
    [XmlInclude(typeof(InnovationMatrixTestResult))]
    [XmlInclude(typeof(DataSetForOpsTestResult))]
    [XmlInclude(typeof(TestListResult))]
    [XmlInclude(typeof(InfoTestResult))]
    [XmlInclude(typeof(QueryAllResult))]
    [XmlInclude(typeof(QuerySomeResult))]
    public class TestSpecResult : Serializeable
    {
        private const string THIS_MODULE = "TestSpecResult";

        public TestSpecResult()
        {
            Description = null;
            El = null;
            Error = false;
            Pass = false;
            AnyTestSkipped = false;
            Completed = false;
            TestsSkipped = 0;
            TestGroupResults = new List<TestListResult>();
        }

        /// <summary>
        /// Constructor to create structure of results based on TestSpecs
        /// </summary>
        /// <param name="tst"></param>
        internal TestSpecResult(TestSpec tst)
        {
            Error = false;
            Pass = false;
            AnyTestSkipped = false;
            Completed = false;
            TestsSkipped = 0;
            El = tst.El;
            Description = tst.Description;
            Operator = tst.Operator;
            TestGroupResults = new List<TestListResult>();
        }

        [XmlAttribute(AttributeName = "El")]
        public string El { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "Operator")]
        public LogicalOperator Operator { get; set; }

        [XmlAttribute(AttributeName = "Error")]
        public bool Error
        {
            get { return GetAnyTestError(); }
            set { }
        }

        [XmlAttribute(AttributeName = "Pass")]
        public bool Pass { get; set; }

        [XmlAttribute(AttributeName = "AnyTestSkipped")]
        public bool AnyTestSkipped { get; set; }

        [XmlAttribute(AttributeName = "TestSpec.RanToCompletion")]
        public bool Completed
        {
            get { return GetAllTestsCompleted(); }
            set { }
        }

        [XmlElement("TestGroups.Results")]
        public List<TestListResult> TestGroupResults { get; set; }

        /// <summary>
        /// Calculates failure count based on whether test results failed
        /// </summary>
        [XmlElement("TestsFailed")]
        public int TestsFailed
        {
            get { return TestGroupResults.Count(tlr => !tlr.TestPass); }
            set { }
        }

        /// <summary>
        /// calculates pass count based on whether test results passed
        /// </summary>
        [XmlElement("TestsPassed")]
        public int TestsPassed
        {
            get { return TestGroupResults.Count(tlr => tlr.TestPass); }
            set { }
        }

        [XmlElement("TestsSkipped")]
        public int TestsSkipped { get; set; }

        /// <summary>
        /// Adds a results to a test spec
        /// binds to parents
        /// </summary>
        /// <param name="results"></param>
        public void UpdateTestResults(TestListResult results)
        {
            int index = TestGroupResults.Count;
            foreach (TestListResult tlr in TestGroupResults)
            {
                if (tlr.Name.Equals(results.Name))
                {
                    index = TestGroupResults.IndexOf(tlr);
                    TestGroupResults.Remove(tlr);
                    break;
                }
            }
            TestGroupResults.Insert(index, results);
        }

        /// <summary>
        /// Finds a result wrapper based on name
        /// </summary>
        /// <param name="testGroupName">Name of Test Group</param>
        /// <returns>The serialized string of the test results</returns>
        public string GetNamedTestResults(string testGroupName)
        {
            TestListResult tgroup = TestGroupResults.FirstOrDefault(tg => tg.Name.Equals(testGroupName));
            if (tgroup == null)
            {
                Logger.Write("TestSpecResult.GetNamedTestResults: " + testGroupName + " not found.", THIS_MODULE, 1);
                return null;
            }
            return TestListResult.Serialize(tgroup);
        }

        private bool GetAllTestsCompleted()
        {
            bool allTestsDone = true;

            foreach(TestListResult trm in this.TestGroupResults)
            {
                if(!GetTermCompleted(trm))
                {
                    allTestsDone = false;
                    break;
                }
            }
            return allTestsDone;
        }

        /// <summary>
        /// Recurs over tree of tests
        /// </summary>
        /// <param name="trm">Test being examined</param>
        /// <returns>True all tests run to completion</returns>
        private static bool GetTermCompleted(TestTermResult trm)
        {
            if (trm.GetType() == typeof(BinaryTestResultOfBoolean)
             || trm.GetType() == typeof(BinaryTestResultOfString)
             || trm.GetType() == typeof(BinaryTestResultOfUInt64)
             || trm.GetType() == typeof(BinaryTestResultOfDecimal)
             || trm.GetType() == typeof(TernaryTestResultOfUInt64)
             || trm.GetType() == typeof(TernaryTestResultOfDecimal)
             || trm.GetType() == typeof(TernaryTestResultOfVersion)
             || trm.GetType() == typeof(InfoTestResult))
            {
                return ((IPathableResult)trm).TestRunComplete;
            }
            else if(trm.GetType() == typeof(InnovationMatrixTestResult))
            {
                return ((InnovationMatrixTestResult)trm).Completed;
            }
            else if (trm.GetType() == typeof(TestListResult) 
                  || trm.GetType() == typeof(DataSetForOpsTestResult)
                  || trm.GetType().IsSubclassOf(typeof(TestListResult)))
            {
                TestListResult tlr = trm as TestListResult;   
                List<TestTermResult> results = tlr != null ? tlr.Results : ((DataSetForOpsTestResult)trm).Results;
                bool listComplete = true;
                foreach (var x in results)
                {
                    listComplete = listComplete && GetTermCompleted(x);
                }
                return listComplete;
            }
            else if (trm.GetType() == typeof(IfThenTestResult))
            {
                IfThenTestResult itr = trm as IfThenTestResult;
                if (itr == null)
                {
                    return false;
                }
                return GetTermCompleted(itr.AntecedentResult) && GetTermCompleted(itr.ConsequentResult);
            }
            return false;
        }

        private bool GetAnyTestError()
        {
            bool anyError = false;

            foreach (TestListResult trm in this.TestGroupResults)
            {
                if (GetAnyTestError(trm))
                {
                    anyError = true;
                    break;
                }
            }
            return anyError;
        }

        private static bool GetAnyTestError(TestTermResult trm)
        {
            if(trm.GetType() == typeof(BinaryTestResultOfBoolean)
             || trm.GetType() == typeof(BinaryTestResultOfString)
             || trm.GetType() == typeof(BinaryTestResultOfUInt64)
             || trm.GetType() == typeof(BinaryTestResultOfDecimal)
             || trm.GetType() == typeof(TernaryTestResultOfUInt64)
             || trm.GetType() == typeof(TernaryTestResultOfDecimal)
             || trm.GetType() == typeof(TernaryTestResultOfVersion)
             || trm.GetType() == typeof(InfoTestResult))
            {
                return ((IPathableResult)trm).TestError;
            }
            else if(trm.GetType() == typeof(InnovationMatrixTestResult))
            {
                return((InnovationMatrixTestResult)trm).TestError;
            }
            else if (trm.GetType() == typeof(TestListResult) 
                  || trm.GetType() == typeof(DataSetForOpsTestResult)
                  || trm.GetType().IsSubclassOf(typeof(TestListResult)))
            {
                TestListResult tlr = trm as TestListResult;
                List<TestTermResult> results = tlr != null ? tlr.Results : ((DataSetForOpsTestResult)trm).Results;
                bool listErr = false;
                foreach (var x in results)
                {
                    listErr = listErr || GetAnyTestError(x);
                }
                return listErr;
            }
            else if (trm.GetType() == typeof(IfThenTestResult))
            {
                IfThenTestResult itr = trm as IfThenTestResult;
                if (itr == null)
                {
                    return false;
                }
                return GetAnyTestError(itr.AntecedentResult) || GetAnyTestError(itr.ConsequentResult);
            }
            return true;
        }
    }

    /// <summary>
    /// Node in tree that is either test or composite structure of tests combined
    /// or some logic used to dynamically create test spec
    /// </summary>
    public abstract class TestTerm : Serializeable, ICloneable
    {
        private const string THIS_MODULE = "TestTerm";        
        protected TestTerm() { }

        [Description("Unique name or description for test.")]
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [Description("Spec reference where additional information is available.")]
        [XmlAttribute(AttributeName = "ReferenceInfo")]
        public string ReferenceInfo { get; set; }

        [Description("Whether results should appear in HTML report.")]
        [XmlAttribute(AttributeName = "DisplayInReport")]
        public bool DisplayInReport { get; set; }

        [Description("Whether to run this test or not.")]
        [XmlAttribute(AttributeName = "AllowSkip")]
        public bool AllowSkip { get; set; }

        [Description("A human readable string sample of the RegEx string.")]
        [XmlAttribute(AttributeName = "RegExFriendlyString")]
        public string RegExFriendlyString { get; set; }

        [Description("Indicates if a warning should be generated")]
        [XmlAttribute(AttributeName = "WarningType")]
        public WarnType WarningType { get; set; }

        [Description("Optional information about a test list or item.")]
        [XmlElement(ElementName = "TestNote")]
        public TestInfoNote TestNote { get; set; }

        [Description("Alternative display message for warning results.")]
        [XmlElement(ElementName = "DisplayOnWarning")]
        public string DisplayOnWarning { get; set; }

        [Description("Optional string to display Custom error message for a test term.")]
        [XmlAttribute(AttributeName = "FailMessage")]
        public string FailMessage { get; set; }

        [Description("Vector information for the testTerm")]
        [XmlElement(ElementName = "Vector")]
        public TestTermVector Vector { get; set; }

        /// <summary>
        /// Special for Conformance Engine Use
        /// </summary>
        public string Comment { get; set; }

        [XmlIgnore]
        public string BasePath { get; set; }

        /// <summary>
        /// returns an eval result based on its members
        /// </summary>
        /// <returns>An EvaeResult get or set by the method</returns>
        public abstract TestTermResult Eval(bool failStop, string failReason, TestAction action);

        public abstract void SetDetector(IDetectionDispatcher dispatcher);        
        
        protected void SetResultTestInfoNote(TestTermResult res)
        {
            if (this.TestNote == null)
            {
                return;
            }
            if (this.TestNote.DisplayWhen == TestInfoNote.DisplayCriteria.ALWAYS_DISPLAY
             || (this.TestNote.DisplayWhen == TestInfoNote.DisplayCriteria.DISPLAY_ON_FAIL && !res.TestPass)
             || (this.TestNote.DisplayWhen == TestInfoNote.DisplayCriteria.DISPLAY_ON_PASS && res.TestPass))
            {
                res.TestNote = this.TestNote;
            }
        }

        protected void SetResultTestVector(TestTermResult res)
        {
            if (Vector == null)
            {
                return;
            }
            res.Vector = Vector;
        }

        /// <summary>
        /// Adds the test's vector to the innovation matrix array
        /// </summary>
        protected void AddVectorToInnovationMatrixArray()
        {
            if (Vector == null || Vector.Name == null || Vector.ResultsAchieved == null || Vector.Points == null)
            {
                return;
            }
            TestSpec.Vectors.Add(Vector);
        }       

        protected void SetVectorTestPass(bool testPass)
        {
            if (Vector != null)
                Vector.TestPass = testPass;
        }

        protected static void HandleTargetInvocationException(IPathableResult testResult, System.Reflection.TargetInvocationException ex)
        {
            if (ex.InnerException == null)
            {
                Logger.Write("Unexpected TargetInvocationException with no inner exception.", THIS_MODULE, 0); 
                return;
            }

            Exception inner = ex.InnerException;
            if (inner.GetType() == typeof(TestFailureException))
            {
                TestTerm.HandleTestFailureException(testResult, inner as TestFailureException);
            }
            else if (inner.GetType() == typeof(DetectionException))
            {
                TestTerm.HandleDetectionException(testResult, inner as DetectionException);
            }
            else
            {
                TestTerm.HandleDetectionException(testResult, new DetectionException(inner.Message, inner));
            }
        }

        protected static void HandleTestFailureException(IPathableResult result, TestFailureException ex)
        {
            result.TestPass = false;
            result.TestError = false;
            result.TestRunComplete = false;
            if (string.IsNullOrEmpty(result.FailMessage))
                result.FailMessage = ex.Message;
            if (ex.InnerException != null)
            {
                result.ErrorMessage = ex.InnerException.Message;
            }
        }

        protected static void HandleDetectionException(IPathableResult result, DetectionException ex)
        {
            result.TestPass = false;
            result.TestError = true;
            result.TestRunComplete = false;
            if (result.ErrorMessage == null)
            {
                result.ErrorMessage = ex.Message;
            }
        }

        #region ICloneable Members
        /// <summary>
        /// Generic clone method.
        /// </summary>
        /// <returns>Clone</returns>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        /// <summary>
        /// Remove testTerm if AllowSkip set to true
        /// </summary>
        public virtual void RemoveTestsMarkedAsSkip()
        {

        }
    }

    /// <summary>
    /// base class for a single result of evaluating a TestTerm combination of terminals
    /// </summary>
    public abstract class TestTermResult : Serializeable
    {                
        public TestTermResult()
        {
            TestWarning = ResultWarningType.NONE;
            TestPass = false;
        }

        protected TestTermResult(TestTerm tst)
        {
            this.Name = tst.Name;
            this.DisplayOnWarning = tst.DisplayOnWarning;
            this.DisplayInReport = tst.DisplayInReport;
            this.TestWarning = ResultWarningType.NONE;
            this.TestPass = false;
        }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "TestPass")]
        public bool TestPass { get; set; }

        [XmlAttribute(AttributeName = "DisplayInReport")]
        public bool DisplayInReport { get; set; }

        [XmlElement(ElementName = "DisplayOnWarning")]
        public string DisplayOnWarning { get; set; }

        [XmlElement(ElementName = "Vector")]
        public TestTermVector Vector { get; set; }

        [XmlAttribute(AttributeName = "TestWarning")]
        public ResultWarningType TestWarning { get; set; }

        [XmlElement(ElementName = "TestNote")]
        public TestInfoNote TestNote { get; set; }
    };

    /// <summary>
    /// Envelope for should pass vector
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "Vector")]
    public class TestTermVector : Serializeable
    {
        string points;

        [XmlIgnore]
        public static uint DisplayPrecision;
        
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "ResultsAchieved")]
        public string ResultsAchieved { get; set; }

        [XmlAttribute(AttributeName = "Points")]
        public string Points 
        {
            get
            {
                if(String.IsNullOrEmpty(points))
                    return points;

                return NumHelper.ApplyPrecision(decimal.Parse(points, System.Globalization.CultureInfo.InvariantCulture), DisplayPrecision);
            }
            set
            {
                points = value;
            }
        }

        [XmlAttribute(AttributeName = "UntruncatedDetectedPoints")]
        public string UntruncatedDetectedPoints
        {
            get { return points; }
            set { points = value; }
        }

        [XmlIgnore]
        public bool TestPass { get; set; }
    }

    /// <summary>
    /// Used to collect information about max vector points achievable
    /// If any test is skipped due to policy or seltzer, the sum of
    /// vector max points of the tests must be exposed
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "VectorMaximum")]
    public class VectorMax : Serializeable
    {        
        [XmlAttribute(AttributeName="Name")]
        public string Name{get;set;}

        [XmlAttribute(AttributeName="MaxPoints")]
        public string MaxPoints{get;set;}

        [XmlAttribute(AttributeName="RawTotal")]
        public string RawTotal{get;set;}
    }

    /// <summary>
    /// TestList - List of tests all to be evaluated
    /// defaults to AND Operator
    /// </summary>
    [XmlInclude(typeof(TestList))]
    [XmlType(AnonymousType = false, TypeName="UserAlertTestList")]
    public class UserAlertTestList : TestList
    {
        /// <summary>
        /// Empty constructor for serialization
        /// </summary>
        public UserAlertTestList() { }

        [Description("")]
        [XmlAttribute("AlertCaption")]
        public string AlertCaption { get; set; }

        [Description("")]
        [XmlAttribute("AlertMessage")]
        public string AlertMessage { get; set; }

        [Description("")]
        [XmlAttribute("AlertOption")]
        public UserAlertOptions AlertOption { get; set; }

        [Description("")]
        [XmlAttribute("RequiredResponse")]
        public UserAlertResponse RequiredResponse { get; set; }

        [Description("")]
        [XmlAttribute("AlertFailMessage")]
        public string AlertFailMessage { get; set; }

        [Description("")]
        [XmlAttribute("AlertTime")]
        public UserAlertTime AlertTime { get; set; }

        [Description("Alert box graphical icon")]
        [XmlAttribute("AlertIcon")]
        public UserAlertIcon AlertIcon { get; set; }

        [Description("")]
        [XmlAttribute("AlertNagMessage")]
        public string AlertNagMessage { get; set; }

        [Description("")]
        [XmlAttribute("AlertCondition")]
        public UserAlertCondition AlertCondition { get; set; }

        /// <summary>
        /// Conformance Engine direct interface, not typical
        /// </summary>
        /// <param name="failStop"></param>
        /// <param name="failReason"></param>
        /// <returns></returns>
        public override TestTermResult Eval(bool failStop, string failReason, TestAction action)
        {
            UserAlertResponse usrResponse = UserAlertResponse.OK;

            TestListResult tlr;

            if (failStop)
            {
                tlr = EvalEnclosedTestList(true, failReason, action);
            }
            else if (this.AlertTime == UserAlertTime.BEFORE)
            {
                usrResponse = ConformanceEngine.CallUserAlertInt(this.AlertMessage, this.AlertCaption, this.AlertOption, this.AlertIcon, this.AlertCondition, this.AlertNagMessage);
                if (usrResponse != this.RequiredResponse)
                {
                    failStop = true;
                    failReason = this.AlertFailMessage;
                    action = TestAction.FAIL_STOP;
                }
                else
                {
                    // We want to give the message a few seconds to sink in
                    // before we go off running the tests.
                    System.Threading.Thread.Sleep(2000);
                }
                tlr = EvalEnclosedTestList(failStop, failReason, action);
            }
            else
            {
                if (usrResponse == this.RequiredResponse)
                {
                    // We want to give the message a few seconds to sink in
                    // before we go off running the tests.
                    System.Threading.Thread.Sleep(2000);
                }
                tlr = EvalEnclosedTestList(false, failReason, action);
                if ((this.AlertTime == UserAlertTime.AFTER_PASS && tlr.TestPass)
                 || (this.AlertTime == UserAlertTime.AFTER_FAIL && !tlr.TestPass))
                {
                    usrResponse = ConformanceEngine.CallUserAlertInt(this.AlertMessage, this.AlertCaption, this.AlertOption, this.AlertIcon, this.AlertCondition, this.AlertNagMessage);                                       
                }
            }
            UserAlertTestListResult uatlr = new UserAlertTestListResult(this)
            {
                Results = tlr.Results,
                TestNote = tlr.TestNote,
                TestPass = tlr.TestPass,
                TestWarning = tlr.TestWarning,
                UserResponse = usrResponse
            };
            this.SetResultTestInfoNote(uatlr);
            this.SetVectorTestPass(uatlr.TestPass);
            this.SetResultTestVector(uatlr);
            this.AddVectorToInnovationMatrixArray();
            return uatlr;
        }

        private TestListResult EvalEnclosedTestList(bool failStop, string failReason, TestAction action)
        {
            TestTermResult x = base.Eval(failStop, failReason, action);
            if (x == null)
            {
                throw new ConformanceEngineException("Unexpected error.");
            }
            TestListResult tlr = x as TestListResult;
            if (tlr == null)
            {
                throw new ConformanceEngineException("Unexpected error.");
            }
            return tlr;
        }
    }

    [XmlInclude(typeof(TestListResult))]
    [XmlType(AnonymousType = false, TypeName = "UserAlertTestList.Result")]
    public class UserAlertTestListResult : TestListResult
    {
        public UserAlertTestListResult()
        {
            using (new Tracer("UserAlertTestListResult")) { }
        }

        internal UserAlertTestListResult(UserAlertTestList ual)
            : base(ual)
        {
            using (new Tracer("UserAlertTestListResult"))
            {
                this.Op = ual.Op;
                this.Results = new List<TestTermResult>();
                this.DisplayInReport = ual.DisplayInReport;
            }
        }

        [Description("")]
        [XmlAttribute]
        public string AlertCaption { get; set; }

        [Description("")]
        [XmlAttribute]
        public string AlertMessage { get; set; }

        [Description("")]
        [XmlAttribute]
        public UserAlertOptions AlertOption { get; set; }

        [Description("")]
        [XmlAttribute]
        public UserAlertResponse RequiredResponse { get; set; }

        [Description("")]
        [XmlAttribute]
        public UserAlertResponse UserResponse { get; set; }

        [Description("")]
        [XmlAttribute]
        public string AlertFailMessage { get; set; }
    }

    /// <summary>
    /// Operating system information for the test report
    /// </summary>
    public class SctuOsInfo : Serializeable
    {
        [XmlElement(ElementName = "Version")]
        public string OsVersion;

        [XmlElement(ElementName = "Vendor")]
        public string OsVendor = "Microsoft";

        [XmlElement(ElementName = "OS")]
        public string OsName = "Windows";

        public SctuOsInfo() { }

        public SctuOsInfo(TestPolicyResult res)
        {
            try
            {
                OsVersion = PortalResultsFormatter.GetPathValueFromPolicyResults(res, "/OS/OSVersion");
            }
            catch
            {
                OsVersion = "Unknown";
            }
            if (string.IsNullOrEmpty(OsVersion))
            {
                OsVersion = "Unknown";
            }
        }
    }

    /// <summary>
    /// Tester contact information for the test report
    /// </summary>
    public class SCTUClientInfo : Serializeable
    {
        [XmlElement(ElementName = "TesterName")]
        public string TesterName;

        [XmlElement(ElementName = "TesterPhone")]
        public string TesterPhone;

        [XmlElement(ElementName = "TesterEmail")]
        public string TesterEmail;

        [XmlElement(ElementName = "TesterComment")]
        public string TesterComment;

        public SCTUClientInfo() { }

        internal SCTUClientInfo(string testerName, string phone, string email, string cmt)
        {
            TesterName = testerName;
            TesterPhone = phone;
            TesterEmail = email;
            TesterComment = cmt;
        }

        internal SCTUClientInfo(IEnumerable<ApplicationData> appData)
        {
            if (appData == null)
            {
                throw new ConformanceEngineException("SCTUClientInfo error: null appData.");
            }
            TesterName = GetAppDataValue(appData, "Tester Name");
            TesterPhone = GetAppDataValue(appData, "Tester Phone");
            TesterEmail = GetAppDataValue(appData, "Tester Email");
            TesterComment = GetAppDataValue(appData, "Tester Comment");
        }

        private static string GetAppDataValue(IEnumerable<ApplicationData> appData, string name)
        {
            string value = string.Empty;
            foreach (ApplicationData data in appData)
            {
                if (data.Name == name)
                {
                    value = data.Value;
                    break;
                }
            }
            return value;
        }
    }

    public class SCTULevel : Serializeable
    {
        [XmlAttribute(AttributeName = "Name")]
        public string ElName;

        [XmlAttribute(AttributeName = "Result")]
        public string TestResult;

        public SCTULevel() { }

        public SCTULevel(string name, bool res)
        {
            ElName = name;
            TestResult = res ? "PASS" : "FAIL";
        }
    }

    public class SCTUSummary : Serializeable
    {
        [XmlElement(ElementName = "Level")]
        public SCTULevel EvalLevel;

        public SCTUSummary() { }

        public SCTUSummary(string lev, bool res)
        {
            EvalLevel = new SCTULevel(lev, res);
        }
    }

    public class SCTUTestReport : Serializeable
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ReportId;

        [XmlElement(ElementName = "Date")]
        public string TestDate;

        [XmlElement(ElementName = "OSInfo")]
        public SctuOsInfo TestOsInfo;

        [XmlElement(ElementName = "ClientInfo")]
        public SCTUClientInfo TestClientInfo;

        [XmlElement(ElementName = "Summary")]
        public SCTUSummary TestSummary;

        public SCTUTestReport() { }

        internal SCTUTestReport(TestPolicyResult res)
        {
            ReportId = res.ResultId;
            TestDate = res.Date;
            TestClientInfo = new SCTUClientInfo(res.AppData);
            TestOsInfo = new SctuOsInfo(res);
            TestSummary = new SCTUSummary(res.TestSpecResult.El, res.TestSpecResult.Pass);
        }
    }

    [XmlType(AnonymousType = false, TypeName = "SCTU")]
    public class SCTUResults : Serializeable
    {
        [XmlAttribute(AttributeName = "AppVersion")]
        public string AppVersion;

        [XmlAttribute(AttributeName = "TargetApp")]
        public string TargetApp;

        [XmlElement(ElementName = "TestReport")]
        public SCTUTestReport SctuReport;

        [XmlElement(ElementName = "TestPolicy.Result")]
        public TestPolicyResult PvtResult;

        [XmlArray("Attachments")]
        [XmlArrayItem(ElementName = "Attachment")]
        public List<FileAttachment> Attachments { get; set; }

        [XmlAttribute(AttributeName = "Version")]
        public string Version = "0.0.1";

        [XmlAttribute(AttributeName = "ExpirationDate")]
        public string ExpirationDate = "2020-01-01";

        [XmlAttribute(AttributeName = "AppDesc")]
        public string AppDesc = "I";

        [XmlAttribute(AttributeName = "AppLang")]
        public string AppLang = "ENG";

        [XmlAttribute(AttributeName = "ResultFileFormatVersion")]
        public string ResultFileFormatVersion = "1.0";

        public SCTUResults() { }

        public SCTUResults(TestPolicyResult res)
        {
            AppDesc = res.AppName;
            AppVersion = res.PvtVersion;
            TargetApp = res.TargetApp;
            ResultFileFormatVersion = res.ResultFileFormatVersion;
            SctuReport = new SCTUTestReport(res);
            PvtResult = res;
            Version = AppVersion;
        }
    }


    /// <summary>
    ///  Generic What Binary operators are allowed
    /// </summary>
    public enum BinaryOperator
    {
        LT, 
        LE, 
        EQ, 
        NE, 
        GT, 
        GE,
        /// <summary>
        /// Regular Expression
        /// </summary>
        REGEX,
        /// <summary>
        /// Negated regular expression
        /// </summary>
        NREGEX
    };   

    // Radix16/Hex and Radix10/Decimal are the spellings of BinaryTestOfUInt64 and TernaryTestOfUInt64.
    public enum Radix { HEX, DECIMAL, Radix16 = HEX, Radix10 = DECIMAL, Hex = HEX, Decimal = DECIMAL }

    public enum InfoType { ULONG, BOOLEAN, STRING, ULONG_DEC, DECIMAL, VERSION }; 

    public enum LogicalOperator { AND, OR, RANGE }

    // LITERAL is TernaryTestOfVersion's spelling of CONSTANT.
    public enum RequiredValueType { CONSTANT = 0, PATH, TOKEN, LITERAL = CONSTANT }
    
    public enum ResultWarningType { NONE, WARNING, INTERNAL_WARNING };

    public interface IPathableResult
    {
        string Path { get; set; }

        bool TestError { get; set; }

        bool TestRunComplete { get; set; }

        string ErrorMessage { get; set; }

        string FailMessage { get; set; }

        bool TestPass { get; set; }
    }
}
