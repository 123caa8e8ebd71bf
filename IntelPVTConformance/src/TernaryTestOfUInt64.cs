/*
 * Test item that compares a detected 64-bit unsigned value with two required values under any
 * defined TernaryOperator. Required values arrive as strings and are parsed by ParseUlongValue.
 * The first also fixes DisplayRadix, so FormatRequiredValue shows it in the base it was written
 * in. Evaluation is delegated to the base EvalInner with a TernaryTestResultOfUInt64.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
	/// <summary>
	///   TernaryTestOfUInt64: Global compare conformance test class of uint64.
	/// </summary>
	public class TernaryTestOfUInt64 : TestItem
	{
		#region Constants

		private const string THIS_MODULE = "TernaryTestOfUInt64";

		#endregion

		#region Properties

		/// <summary>
		/// Display number by hex or dec.
		/// </summary>
		[XmlIgnore]
		public Radix DisplayRadix { get; private set; }

		private TernaryOperator _op;

		/// <remarks>
		/// Note: COUT can remove Range requirement. COUT is related to Return.count (number of display result).
		/// </remarks>
		[Description("Operation to be applied, one of: Range, BIT_EQUAL")]
		[XmlAttribute (AttributeName = "Op")]
		public TernaryOperator Op
		{
			get { return _op; }
			set
			{
				// Enum.IsDefined rejects numeric casts that name no member, such as
				// (TernaryOperator)99.
				if (Enum.IsDefined(typeof(TernaryOperator), value))
				{
					_op = value;
				}
				else
				{
					throw (new ArgumentException("TernaryTestOfUInt64.Op error, " + value + ", is not a valid binary operator."));
				}
			}
		}

		/// <remarks>
		/// These properties import/export string data with XML serialization, and convert those into 
		/// numeric values that are used internally when executing tests.
		/// </remarks>
		/// <summary>
		/// First required value of test.
		/// </summary>
		[XmlIgnore]
		public ulong ReqVal1 { get; set; }

		private string _strReqVal2;

		private ulong _reqVal2;

		private bool _reqVal2Pending;

		/// <summary>
		/// Second required value of test.
		/// </summary>
		[XmlIgnore]
		public ulong ReqVal2
		{
			get
			{
				if (_reqVal2Pending && ReqVal2Type != RequiredValueType.PATH)
				{
					_reqVal2 = ParseUlongValue(_strReqVal2);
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
		///  Raw data inputted as second comparator string.
		/// </summary>
		[Description("Second comparator.")]
		[XmlAttribute (AttributeName = "ReqVal2")]
		public string StrReqVal2 {
			get { return _strReqVal2; }
			set
			{
				_strReqVal2 = value;

				// The string is parsed when ReqVal2 is next read, so ReqVal2Type may be set before
				// or after it; a PATH string stays unparsed.
				_reqVal2Pending = true;
			}
		}

		/// <summary>
		/// Second required value of test type, can be: Value, URL, PATH, or Text.
		/// </summary>
		[XmlAttribute (AttributeName = "ReqValType2")]
		public RequiredValueType ReqVal2Type { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public TernaryTestOfUInt64 ()
		{
		}


		public TernaryTestOfUInt64 (string name, string path, TernaryOperator op, ulong val1, ulong val2)
		{
			Name = name;
			Path = path;
			// Op goes through the validating setter. DisplayRadix is not set here and stays at its
			// default.
			Op = op;

			ReqVal1 = val1;
			ReqVal2 = val2;
			_strReqVal2 = val2.ToString();
		}

		#endregion

		#region Nonreference Donors

		/// <summary>
		/// Override from TestItem base: Do request and compare concerned target value for global compare.
		/// </summary>
		public override TestTermResult Eval (bool stopOnFail, string failReason, TestAction action)
		{
			using (new Tracer(THIS_MODULE))
			{
				Logger.Write("Name: " + Name + " Path: " + Path + " Op: " + Op + " ReqVal1: " + ReqVal1, THIS_MODULE, 4);

				// Set up test item on evaluating
				var retVal = new TernaryTestResultOfUInt64(this);

				// Realize own eval method
				retVal = (TernaryTestResultOfUInt64) (object) EvalInner(retVal, stopOnFail, failReason);

				return (retVal);
			}
		}

		#endregion

		#region Native Donors

		protected override void ParseRequiredValue (string strVal)
		{
			// Judge denominary system
			bool isHexNumber = strVal.StartsWith("0x");
			DisplayRadix = isHexNumber ? Radix.Hex : Radix.Decimal;

			// Set ReqVal1
			ReqVal1 = ParseUlongValue(strVal);
		}

		/// <summary>
		///  Set up string of required value according to ReqVal type via FormatNumberAsString.
		/// </summary>
		internal override string FormatRequiredValue ()
		{
			// Formats ReqVal1 in the radix chosen when it was parsed.
			return (FormatNumberAsString(DisplayRadix, ReqVal1));
		}

		#endregion
	}
}
