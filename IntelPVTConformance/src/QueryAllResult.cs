/*
 * Result record of a QueryAll evaluation. Besides what TestListResult copies, it carries
 * MinOccurs, Path, DisplayInReport and DisplayFails as XML attributes, so the report shows the
 * rule the instances were judged by. XmlSerializer uses the public parameterless constructor.
 */
#region

using System.ComponentModel;
using System.Xml.Serialization;

#endregion

namespace Intel.PVT.Conformance
{
	/// <summary>
	///   QueryAllResult: Test result for the multiple device instance query.
	/// </summary>
	public class QueryAllResult : TestListResult
	{
		#region Properties

		/// <summary>
		///  Set result MinOccurs.
		/// </summary>
		[XmlAttribute (AttributeName = "MinOccurs")]
		public ulong MinOccurs { get; set; }

		/// <summary>
		///  Set result test Path.
		/// </summary>
		[XmlAttribute (AttributeName = "Path")]
		public string Path { get; set; }

		/// <summary>
		/// Whether failing OR results should appear in HTML report.
		/// </summary>
		[Description("Whether failing OR results should appear in HTML report.")]
		[XmlAttribute(AttributeName = "DisplayFails")]
		public bool DisplayFails { get; set; }

		#endregion

		#region Methods

		/// <summary>
		///  Default constructor
		/// </summary>
		public QueryAllResult ()
		{
		}

		/// <summary>
		///  Constructor for conformance criteria specification matching
		/// </summary>
		/// <param name="tst"></param>
		internal QueryAllResult (QueryAll tst)
			: base(tst) // copy name, note, BasePath, and results
		{
			// Values are copied once at construction, and later assignments on the test do not
			// reach this result.
			MinOccurs = tst.MinOccurs;
			Path = tst.Path;
			DisplayInReport = tst.DisplayInReport;
			DisplayFails = tst.DisplayFails;
		}

		#endregion
	}
}
