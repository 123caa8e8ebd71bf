/*
 * Represents a loaded test policy: descriptive attributes plus one TestSpec that holds the tests.
 * Both constructors create an empty TestSpec and register two schema files through SetSchema from
 * the Serializeable base. SetDetector forwards a dispatcher to the spec. Eval runs the spec and
 * wraps its outcome in a TestPolicyResult that copies the policy's attributes.
 */
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    [XmlType(AnonymousType = false, TypeName = "TestPolicy")]
    [XmlInclude(typeof (TestList))]
    public class TestPolicy : Serializeable
    {
        #region public properties

        [XmlAttribute(AttributeName = "ProductionStatus")]
        public string ProductionStatus { get; set; }

        [XmlAttribute(AttributeName = "PVTversion")]
        public string PvtVersion { get; set; }

        [XmlAttribute(AttributeName = "TargetApp")]
        public string TargetApp { get; set; }

        [XmlElement("ConfigFileVersion")]
        public string ConfigFileVersion { get; set; }

        [XmlAttribute(AttributeName = "Brand")]
        public string Brand { get; set; }

        [XmlAttribute(AttributeName = "Year")]
        public string Year { get; set; }

        [XmlElement(ElementName = "TestSpec")]
        public TestSpec TestSpec { get; set; }

        /// <summary>
        /// It is excluded from XML, so it is never read from the policy file and must be assigned
        /// in code. It is copied into the result's CfgFileName.
        /// </summary>
        [XmlIgnore]
        public string ConfigFileName { get; set; }
        #endregion

        #region public methods

        public TestPolicy()
        {
            TestSpec = new TestSpec();
            SetSchema("xmldsig.xsd");
            SetSchema("configSchema.xsd");
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so TestSpec and the schemas are set
        /// before the attributes are assigned.
        /// </summary>
        public TestPolicy(string brand, string year, string version, string targetApp) : this()
        {
            Brand = brand;
            Year = year;
            PvtVersion = version;
            TargetApp = targetApp;
        }

        public void SetDetector(IDetectionDispatcher detectorDispatcher)
        {
            TestSpec.SetDetectorStub(detectorDispatcher);
        }

        public TestPolicyResult Eval()
        {
            using (new Tracer("TestPolicy"))
            {
                // The constructor creates an empty TestSpecResult, which the initializer then
                // replaces with the outcome of TestSpec.Eval.
                var result = new TestPolicyResult(this) { TestSpecResult = TestSpec.Eval() };
                return result;
            }
        }

        #endregion
    }
}
