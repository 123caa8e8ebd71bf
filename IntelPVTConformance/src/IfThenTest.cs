/*
 * Implements an if-then test term. The antecedent is always evaluated first. The consequent is
 * then evaluated with arguments that depend on whether the antecedent passed and on Action, and
 * the term passes unless the antecedent passed and the consequent failed. The result type records
 * both child results plus the descriptive strings copied from the test, and exposes a Token built
 * from the name and a per-instance GUID. The XmlInclude lists let XmlSerializer read and write the
 * concrete term and result types that may appear as children.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Intel.PVT.Common;

namespace Intel.PVT.Conformance
{
    [XmlInclude(typeof(BinaryTestOfString))]
    [XmlInclude(typeof(BinaryTestOfUInt64))]
    [XmlInclude(typeof(BinaryTestOfBoolean))]
    [XmlInclude(typeof(BinaryTestOfDecimal))]
    [XmlInclude(typeof(TernaryTestOfUInt64))]
    [XmlInclude(typeof(TernaryTestOfVersion))]
    [XmlInclude(typeof(TernaryTestOfDecimal))]
    [XmlInclude(typeof(InnovationMatrixTest))]
    [XmlInclude(typeof(DataSetForOpsTest))]
    [XmlInclude(typeof(InfoTest))]
    [XmlInclude(typeof(TestTerm))]
    [XmlInclude(typeof(UserAlertTestList))]
    [XmlType("IfThenTest")]
    public class IfThenTest : TestTerm
    {
        #region Consts
        /// <summary>
        /// Test not run because a precondition to this one was not met.
        /// </summary>
        private const string UNMET_PRECONDITION_MESSAGE = "Evaluation skipped due to unmet precondition.";
        #endregion Consts

        #region Data
        /// <summary>
        /// Defaults to CONTINUE when the XML gives no Action attribute.
        /// </summary>
        private TestAction _action = TestAction.CONTINUE;
        #endregion Data

        [XmlElement(ElementName = "Antecedent")]
        public TestTerm Antecedent { get; set; }

        [XmlElement(ElementName = "Consequent")]
        public TestTerm Consequent { get; set; }

        /// <summary>
        /// We restrict the valid action values because the action decides whether to
        /// stop execution, which for the Consequent is meaningless. For the Antecedent
        /// the only choice that makes any sense is FAIL_SKIP which is handled specially
        /// here anyway.
        /// </summary>
        [Description("What to do on pass or fail, one of: CONTINUE, or FAIL_SKIP.")]
        [XmlAttribute]
        public TestAction Action
        {
            get { return this._action; }
            set
            {
                // Only CONTINUE and FAIL_SKIP are accepted, so deserializing a policy with any
                // other Action value fails with the ArgumentException thrown here.
                switch (value)
                {
                    case TestAction.CONTINUE:
                    case TestAction.FAIL_SKIP:
                        this._action = value;
                        break;
                    default:
                        throw new System.ArgumentException(String.Format("IfThenTest.Action can only be CONTINUE or FAIL_SKIP, using {0}", value));
                }
            }
        }

        [Description("A human readable string sample of the AntecedentString string.")]
        [XmlAttribute(AttributeName = "AntecedentString")]
        public string AntecedentString { get; set; }

        [Description("A human readable string sample of the ConsequentString string.")]
        [XmlAttribute(AttributeName = "ConsequentString")]
        public string ConsequentString { get; set; }

        public override void SetDetector(Intel.PVT.DetectionEngineDispatcher.IDetectionDispatcher dispatcher)
        {
            // Both children must be present; a null Antecedent or Consequent throws here.
            Antecedent.SetDetector(dispatcher);
            Consequent.SetDetector(dispatcher);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stopOnFail"></param>
        /// <param name="failReason"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public override TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            IfThenTestResult ret = new IfThenTestResult(this);

            //We don't support stopping if antecedent does not pass, so run antecedent to retrieve result for reporting
            ret.AntecedentResult = Antecedent.Eval(stopOnFail, failReason, action);

            // If requested, catch antecedent failure, but don't stop running to retrieve it.
            // Then turn this off for the rest of the run, since we won't preclude running
            // the rest of the if-thens.
            if (!ret.AntecedentResult.TestPass && this.Action == TestAction.FAIL_SKIP)
            {
                // FAIL_SKIP changes only the arguments passed to the consequent, since the
                // antecedent has already run with the caller's values. Example: the antecedent
                // fails under FAIL_SKIP, so the consequent gets stopOnFail true, action FAIL_SKIP
                // and the unmet-precondition message as its reason.
                action = TestAction.FAIL_SKIP;
                stopOnFail = true;
                failReason = IfThenTest.UNMET_PRECONDITION_MESSAGE;
            }

            ret.ConsequentResult = Consequent.Eval(stopOnFail, failReason, action);

            /* The pass criteria for the IfThenTest is that we
             * evaluate the consequent if, and only if, the antecedent is true.
             * If we don't, then the test is scored as passed since it always
             * passes anytime the 'if' is false, equiv. to material implication.
             */
            ret.TestPass = (!ret.AntecedentResult.TestPass ||
                              ret.ConsequentResult.TestPass);
            // The consequent's result is stored even when it was evaluated under FAIL_SKIP, so
            // reports include both children; only TestPass is computed here.
            return ret;
        }
    }

    [XmlInclude(typeof(UserAlertTestListResult))]
    [XmlInclude(typeof(BinaryTestResultOfString))]
    [XmlInclude(typeof(BinaryTestResultOfUInt64))]
    [XmlInclude(typeof(BinaryTestResultOfDecimal))]
    [XmlInclude(typeof(BinaryTestResultOfBoolean))]
    [XmlInclude(typeof(TernaryTestResultOfUInt64))]
    [XmlInclude(typeof(TernaryTestResultOfVersion))]
    [XmlInclude(typeof(TernaryTestResultOfDecimal))]
    [XmlInclude(typeof(InnovationMatrixTestResult))]
    [XmlInclude(typeof(InfoTestResult))]
    [XmlInclude(typeof(QueryAllResult))]
    [XmlInclude(typeof(QuerySomeResult))]
    [XmlType("IfThenTest.Result")]
    [System.Xml.Serialization.XmlInclude(typeof(TestTermResult))]
    public class IfThenTestResult : TestTermResult
    {
        #region Data
        /// <summary>
        /// A fresh GUID per result instance, including instances XmlSerializer creates on read, so
        /// a deserialized result gets a new Token.
        /// </summary>
        private Guid _token;
        private string _antecedentstring;
        private string _consequentstring;
        #endregion Data

        public IfThenTestResult()
            : base()
        {
            this._token = Guid.NewGuid();
        }

        public IfThenTestResult(IfThenTest tst)
            : base()
        {
            // Name and display flags are copied by hand here, since the base is called without the
            // test.
            this._token = Guid.NewGuid();
            this._antecedentstring = tst.AntecedentString;
            this._consequentstring = tst.ConsequentString;

            this.Name = tst.Name;
            this.DisplayInReport = tst.DisplayInReport;
            this.DisplayOnWarning = tst.DisplayOnWarning;
        }

        [XmlElement(ElementName = "Antecedent.Result")]
        public TestTermResult AntecedentResult { get; set; }

        [XmlElement(ElementName = "Consequent.Result")]
        public TestTermResult ConsequentResult { get; set; }

        [XmlAttribute(AttributeName = "AntecedentString")]
        public string AntecedentString
        {
            get { return _antecedentstring; }
            // Empty setters let XmlSerializer write these read-only values as attributes; values
            // read back from XML are discarded, so only the constructor taking an IfThenTest fills
            // them.
            set { }
        }

        [XmlAttribute(AttributeName = "ConsequentString")]
        public string ConsequentString
        {
            get { return _consequentstring; }
            set { }
        }

        [XmlAttribute(AttributeName = "Token")]
        public string Token
        {
            // The name with spaces removed, followed by the GUID in N format, which is 32 hex
            // digits without dashes. For Name "My Test" it reads MyTest plus those digits, and a
            // null Name throws here.
            get { return String.Format("{0}{1}", this.Name.Replace(" ", ""), this._token.ToString("N")); }
            set { }
        }
    }
}
