/*
 * Test item that compares a detected decimal against two required values and accepts only the
 * RANGE operator. The first bound is parsed from the inherited required-value string through
 * ParseRequiredValue. The second comes from StrReqVal2, which is parsed only when its type is not
 * PATH. Evaluation is delegated to the base EvalInner with a TernaryTestResultOfDecimal, and
 * afterwards the detected value may be truncated to DisplayPrecision.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace Intel.PVT.Conformance
{
	/// <summary>
	///   TernaryTestOfDecimal: Global compare conformance test class of float-point datum.
	/// </summary>
	public class TernaryTestOfDecimal : TestItem
	{
		#region Constants

		/// <summary>
		/// Leave the result unchanged.
		/// </summary>
		private const uint RESULT_PRECISION_UNCHANGED = 0;

		private const string THIS_MODULE = "TernaryTestOfDecimal";

		#endregion

		#region Properties

		private TernaryOperator _op;

		/// <summary>
		///  Comparator(s).
		/// </summary>
		[Description("Operation to be applied, only: RANGE")]
		[XmlAttribute (AttributeName = "Op")]
		public TernaryOperator Op
		{
			get { return _op; }
			set
			{
				// Any other operator throws ArgumentException, whether it comes from XML or from
				// the constructor.
				if (value == TernaryOperator.RANGE)
				{
					_op = value;
				}
				else
				{
					throw (new ArgumentException("TernaryTestOfDecimal.Op error, " + value + ", is not a valid operator."));
				}
			}
		}

		/// <summary>
		/// Native first comparator.
		/// </summary>
		[XmlIgnore]
		public decimal ReqVal1 { get; set; }

		//Required value in string, can be value or path:
		//ReqVal & ReqValType are members of TestItem
		private string _strReqVal2;

		private decimal _reqVal2;

		private bool _reqVal2Pending;

		/// <summary>
		/// Native second comparator.
		/// </summary>
		[XmlIgnore]
		public decimal ReqVal2
		{
			get
			{
				if (_reqVal2Pending && ReqVal2Type != RequiredValueType.PATH)
				{
					_reqVal2 = decimal.Parse(_strReqVal2, CultureInfo.InvariantCulture);
					_reqVal2Pending = false;
				}
				return _reqVal2;
			}
			set
			{
				_reqVal2 = value;
				_reqVal2Pending = false;
			}
		}

		/// <summary>
		///  Second comparator.
		/// </summary>
		[Description("Second comparator.")]
		[XmlAttribute (AttributeName = "ReqVal2")]
		public string StrReqVal2 {
			get { return _strReqVal2; }
			set
			{
				_strReqVal2 = value;

				// The string is parsed as invariant text when ReqVal2 is next read, so ReqVal2Type
				// may be set before or after it; a PATH string stays unparsed.
				_reqVal2Pending = true;
			}
		}

		/// <summary>
		/// Second required value can be "VALUE", "URL", "PATH" or "Text".
		/// </summary>
		[XmlAttribute (AttributeName = "ReqValType2")]
		public RequiredValueType ReqVal2Type { get; set; }

		/// <summary>
		/// The precision that detection result should be displayed.
		/// A value e.g. 2 means only display two digits after decimal point. 0 means do not change.
		/// </summary>
		[XmlAttribute (AttributeName = "DisplayPrecision")]
		public uint DisplayPrecision { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// The default constructor.
		/// </summary>
		public TernaryTestOfDecimal ()
		{
		}


		public TernaryTestOfDecimal (string name, string path, TernaryOperator op, decimal val1, decimal val2, uint displayPrecision = RESULT_PRECISION_UNCHANGED)
		{
			Name = name;
			Path = path;
			Op = op;
			ReqVal1 = val1;
			// The string form of the second bound is kept alongside the numeric one.
			_strReqVal2 = val2.ToString(CultureInfo.InvariantCulture);
			ReqVal2 = val2;
			DisplayPrecision = displayPrecision;
		}

		#endregion

		#region Nonreference Donors

		/// <summary>
		/// Override from TestItem base: Do request and compare concerned target value for global compare.
		/// </summary>
		public override TestTermResult Eval (bool stopOnFail, string failReason, TestAction action)
		{
			Logger.Write("Name: " + Name + " Path: " + Path + " Op: " + Op + " ReqVal1: " + ReqVal1, THIS_MODULE, 4);

			// Set up test item on evaluating
			var retVal = new TernaryTestResultOfDecimal(this);

			// Realize own eval method
			retVal = (TernaryTestResultOfDecimal) (object) EvalInner(retVal, stopOnFail, failReason);

			// Fetch customized accuracy
			if (retVal.DetectedVal != 0 && DisplayPrecision != RESULT_PRECISION_UNCHANGED)
			{
				decimal result = NumHelper.Truncate(retVal.DetectedVal, DisplayPrecision);

				// The stored detected value itself is replaced, so the result and the report carry
				// the shortened number.
				retVal.DetectedVal = result;
			}

			return (retVal);
		}

		#endregion

		#region Native Donors

		/// <summary>
		///  Set required value (string) as native ReqVal.
		/// </summary>
		protected override void ParseRequiredValue (string strVal)
		{
			// Parsed with decimal.Parse, so a non-numeric string throws here.
			ReqVal1 = decimal.Parse(strVal, CultureInfo.InvariantCulture);
		}

		/// <summary>
		///  Get native ReqVal1 in invariant culture string.
		/// </summary>
		internal override string FormatRequiredValue ()
		{
			// Invariant culture always writes a period as the decimal separator, e.g. "1.5".
			return (ReqVal1.ToString(CultureInfo.InvariantCulture));
		}

		#endregion
	}
}
