/*
 * Holds the audit report header that is written into the results file: the result ID and date,
 * operating system and client details, and a summary. The internal constructor fills every field
 * from one engine TestPolicyResult and passes selectedEl and overallRes through to the summary
 * unchanged. XmlSerializer needs the public parameterless constructor to read the report back.
 */
#region

using System.Xml.Serialization;
using Intel.PVT.Common;

#endregion

namespace Intel.PVT.Conformance
{
	/// <summary>
	///   This class defines the EEAUDIT test summary information included in the results file.
	/// </summary>
	public class SctuEAuditTestReport : Serializeable
	{
		#region Properties

		/// <summary>
		/// Serialized as an attribute of the report element, while the other fields become child
		/// elements.
		/// </summary>
		[XmlAttribute (AttributeName = "ID")]
		public string ID;

		[XmlElement (ElementName = "Date")]
		public string AuditDate;

		[XmlElement (ElementName = "OSInfo")]
		public SctuOsInfo OsInfo;

		[XmlElement (ElementName = "ClientInfo")]
		public SCTUClientInfo ClientInfo;

		[XmlElement (ElementName = "Summary")]
		public SctuEAuditSummary Summary;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public SctuEAuditTestReport()
		{
		}

		#endregion

		#region  Internal Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="res">A TestPolicyResult created by engine.Eval() containing the test results</param>
		internal SctuEAuditTestReport (TestPolicyResult res, string selectedEl, bool overallRes)
		{
			ID = res.ResultId;
			AuditDate = res.Date;
			ClientInfo = new SCTUClientInfo(res.AppData);
			OsInfo = new SctuOsInfo(res);
			// The summary gets the spec result's El value and Pass flag together with the caller's
			// selection and overall outcome.
			Summary = new SctuEAuditSummary(res.TestSpecResult.El, res.TestSpecResult.Pass, selectedEl, overallRes);
		}
		#endregion
	}
}
