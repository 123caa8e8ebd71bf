/*
 * Result record of a QuerySome evaluation. Besides what TestListResult copies, it holds both count
 * bounds, the path, visibility and the DisplayFails flag as XML attributes for the report.
 * XmlSerializer uses the public parameterless constructor.
 */
#region

using System.ComponentModel;
using System.Xml.Serialization;

#endregion

namespace Intel.PVT.Conformance
{
	/// <summary>
	///   QuerySomeResult: Test result for the multiple device instance query.
	/// </summary>
	public class QuerySomeResult : TestListResult
	{
		#region Properties

		/// <summary>
		///  Set result MinOccurs.
		/// </summary>
		[XmlAttribute (AttributeName = "MinOccurs")]
		public ulong MinOccurs { get; set; }

		/// <summary>
		///  Set result MaxOccurs.
		/// </summary>
		[XmlAttribute (AttributeName = "MaxOccurs")]
		public ulong MaxOccurs { get; set; }

		/// <summary>
		///  Set result test Path.
		/// </summary>
		[XmlAttribute (AttributeName = "Path")]
		public string Path { get; set; }

		/// <summary>
		/// Whether failing OR results should appear in HTML report.
		/// </summary>
		[Description("Whether failing OR results should appear in HTML report.")]
		[XmlAttribute (AttributeName = "DisplayFails")]
		public bool DisplayFails { get; set; }

		#endregion

		#region Methods

		/// <summary>
		///  Default constructor
		/// </summary>
		public QuerySomeResult ()
		{
		}

		/// <summary>
		///  Constructor for conformance criteria specification matching
		/// </summary>
		/// <param name="tst"></param>
		internal QuerySomeResult (QuerySome tst)
			: base((TestList) tst) // copy name, note, BasePath, and results
		{
			// The cast on the base call makes overload resolution choose the TestList constructor.
			// The values below are copied once, so later changes to the test do not alter this
			// result.
			MinOccurs = tst.MinOccurs;
			Path = tst.Path;
			MaxOccurs = tst.MaxOccurs;
			DisplayInReport = tst.DisplayInReport;
			DisplayFails = tst.DisplayFails;
		}

		#endregion
	}
}
