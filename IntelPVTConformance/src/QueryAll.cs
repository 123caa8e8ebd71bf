/*
 * Device-instance test that passes only when every detected instance passes its child conditions
 * and at least MinOccurs instances exist. Evaluation runs through the base EvalInner with
 * QueryAllIterationResultEval as the batch rule.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Conformance;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
	/// <summary>
	///  Class QueryAll used to perform conformance tests by model-specific device detection. 
	///  Requires that all detected devices pass the "visible" test conditions. 
	///  Though the QueryAll class has for tests that check conformance of 
	///  the count of detected devices, these tests are hidden from the user 
	///  and are not included in the report output. The count of detected devices
	///  is determined by querying the path at Path+"/Count". 
	/// </summary>
	public class QueryAll : QuantifiedTestList
	{
		#region Properties

		private const string THIS_MODULE = "QueryAll";

		#endregion

		#region Public Methods
		public QueryAll ()
		{
			// Instances created without arguments, as by XML deserialization, appear in the
			// report.
			DisplayInReport = true;
		}

		/// <summary>
		///  QueryAll Constructor
		///  Create a new instance of QueryAll by name and operator 
		/// </summary>
		/// <param name="name"> Name of test case</param>
		/// <param name="op"> Operator for test </param>
		/// 
		public QueryAll (string name, LogicalOperator op)
		{
			Name = name;
			Action = TestAction.CONTINUE;
			Op = op;
			// A fresh list so the caller can add child conditions after construction.
			Tests = new List<TestTerm>();
		}
		#endregion

		#region Nonreference Donors

		/// <summary>
		///  Iteration result evaluation: passes only if at least MinOccurs devices passed and all detected devices passed.
		/// </summary>
		protected bool QueryAllIterationResultEval (ulong passCount)
		{
			// With 3 instances and MinOccurs 2, three passes give true but two passes give false.
			// With 0 instances and MinOccurs 0, 0 >= 0 and 0 == 0, so the test passes.
			return (passCount >= MinOccurs && passCount == DeviceCount);
		}


		/// <summary>
		///  Conformance test of multiple device instances. Test will
		///  pass only if all child tests pass.
		/// </summary>
		public override TestTermResult Eval (bool stopOnFail, string failReason, TestAction action)
		{
			using (new Tracer("QuerySome"))
			{
				Logger.Write($"QueryAll: Name={Name}, Path={Path}, MinOccurs={MinOccurs}", THIS_MODULE, 4);

				// Initialize
				TestListResult retVal = new QueryAllResult(this);

				// Evaluate
				EvalInner(ref retVal, stopOnFail, failReason, QueryAllIterationResultEval);

				// The result is a QueryAllResult, so the serialized report also carries MinOccurs,
				// Path and DisplayFails.
				return (retVal);
			}
		}

		#endregion
	}
}
