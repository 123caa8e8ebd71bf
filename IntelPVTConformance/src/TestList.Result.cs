/*
 * Holds the outcome of evaluating one test list: the logical operator it was evaluated with, the
 * child results in report order, and an identifying token. The XmlInclude list names the concrete
 * result subclasses so the serializer can write and read them polymorphically inside Results. The
 * internal constructor copies Op and DisplayInReport from the source list and passes it to the
 * base constructor; TestList.Eval then fills Results.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Conformance
{
    [XmlInclude(typeof(BinaryTestResultOfString)), XmlInclude(typeof(BinaryTestResultOfUInt64)),
    XmlInclude(typeof(BinaryTestResultOfDecimal)), XmlInclude(typeof(BinaryTestResultOfBoolean)),
    XmlInclude(typeof(TernaryTestResultOfUInt64)), XmlInclude(typeof(TernaryTestResultOfVersion)),
    XmlInclude(typeof(TernaryTestResultOfDecimal)), XmlInclude(typeof(InnovationMatrixTestResult)),
    XmlInclude(typeof(InfoTestResult)), XmlInclude(typeof(TestTermResult)), XmlInclude(typeof(QueryAllResult)),
    XmlInclude(typeof(QuerySomeResult)), XmlInclude(typeof(UserAlertTestListResult)),
    XmlInclude(typeof(IfThenTestResult))]
    [XmlType(AnonymousType = false, TypeName = "TestList.Result")]
    public class TestListResult : TestTermResult
    {
        Guid _token;

        #region public properties
        [XmlAttribute(AttributeName = "Op")]
        public LogicalOperator Op { get; set; }

        [XmlElement(ElementName = "TestElement.Result")]
        public List<TestTermResult> Results { get; set; }

        [XmlAttribute(AttributeName = "Token")]
        public string Token
        {
            // The token is Name with spaces removed, followed by the GUID as 32 hex digits without
            // dashes, so "Disk Check" yields "DiskCheck" plus those digits. The setter discards
            // incoming values, so a deserialized object keeps the fresh GUID made by its
            // constructor.
            get { return string.Format("{0}{1}", this.Name.Replace(" ", ""), _token.ToString("N")); }
            set { }
        }
        #endregion

        #region public methods
        public TestListResult()
        {
            _token = Guid.NewGuid();
            this.Results = new List<TestTermResult>();
        }

        internal TestListResult(TestList tl)
            : base(tl)
        {
            _token = Guid.NewGuid();
            this.Op = tl.Op;
            this.DisplayInReport = tl.DisplayInReport;
            this.Results = new List<TestTermResult>();
        }
        #endregion
 
    }
}
