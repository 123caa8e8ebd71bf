/*
 * Base for tests that either repeat their child tests for each detected device instance or count
 * how many children pass. A count rule supplied by the derived class then decides the batch
 * result. SetDetector must run before evaluation, because EvalInner reads the instance count from
 * Path/Count through Detector and throws if none is set. EvalInner points every child's BasePath
 * at Path[index] before each pass, while EvalRange evaluates the children once. Both hide failing
 * children when the batch passes, then record notes and vector results.
 */
#region

using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.DetectionEngineDispatcher;
using Microsoft.Practices.EnterpriseLibrary.Logging;

#endregion

namespace Intel.PVT.Conformance
{
	/// <summary>
	///  QuantifiedTestList is a "virtual" base class derived from
	///  TestList which performs model-specific device detection
	///  by querying for a conformance criteria.
	/// </summary>
	public abstract class QuantifiedTestList : TestList
	{
		#region Properties

		private const string THIS_MODULE = "QuantifiableTestList";

		/// <summary>
		/// The minimum count of occurrences of a device.
		/// </summary>
		[XmlAttribute]
		public ulong MinOccurs { get; set; }

		[XmlAttribute]
		public string Path { get; set; }

		[XmlAttribute]
		public string DisplayTag { get; set; }

		/// <summary>
		/// Whether failing OR results should appear in HTML report.
		/// </summary>
		[Description("Whether failing OR results should appear in HTML report.")]
		[XmlAttribute (AttributeName = "DisplayFails")]
		public bool DisplayFails { get; set; }

		/// <summary>
		///  Act as a place holder of the count of occurrences of a device.
		/// </summary>
		protected ulong DeviceCount;

	    #endregion

		#region Native Properties
		/// <summary>
		///  The detection dispatcher.
		/// </summary>
		[XmlIgnore]
		public IDetectionDispatcher Detector { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Set detector for current test, including init dispatcher and set dispatcher for each child test.
		/// </summary>
		/// <param name="dispatcher"></param>
		public override void SetDetector (IDetectionDispatcher dispatcher)
		{
			// The dispatcher is pushed down to every child so all nested tests query the same
			// detector.
			Detector = dispatcher;

			foreach (TestTerm term in Tests)
			{
				term.SetDetector(dispatcher);
			}
		}

		/// <summary>
		/// Receives the number of passing children or instances and returns the batch verdict.
		/// </summary>
		protected delegate bool EvalIterationResultDelegate (ulong passCount);

		/// <summary>
		///  Eval count range ([MinOccurs, MaxOccurs], Operator: RANGE).
		/// </summary>
		protected void EvalRange (ref TestListResult retVal,
		                          bool failStop, string failReason,
		                          EvalIterationResultDelegate evalIterationResult)
		{
			ulong totalPassCount = 0;

			// Test requirement by count range in a batch and display
			foreach (TestTerm term in Tests)
			{
				// Children always run with CONTINUE, whatever the caller's action, so every child
				// is evaluated and counted even after failures.
				TestTermResult res = term.Eval(failStop, failReason, TestAction.CONTINUE);

				if (res.TestPass)
				{
					totalPassCount++;
				}

				retVal.Results.Add(res);
			}

			// Then see if test batch pass
			retVal.TestPass = evalIterationResult(totalPassCount);

			// Unlike EvalInner, failing children stay visible here when MinOccurs is zero.
			if (retVal.TestPass && MinOccurs != 0)
			{
				foreach (TestTermResult res in retVal.Results)
				{
					if (!res.TestPass && !DisplayFails)
					{
						res.DisplayInReport = false;
					}
				}
			}

			// These steps run after TestPass is final because the vector records that verdict.
			SetResultTestInfoNote(retVal);

			// Set vector result.
			SetVectorTestPass(retVal.TestPass);
			SetResultTestVector(retVal);

			AddVectorToInnovationMatrixArray();
			
		}

		/// <summary>
		///  Eval according to specific operators (AND, OR, etc.).
		/// </summary>
		protected void EvalInner (ref TestListResult retVal,
		                          bool failStop, string failReason,
		                          EvalIterationResultDelegate evalIterationResult)
		{
			// Get test count
			retVal.TestPass = true;
			GetCount(ref retVal);
			bool countFailed = !retVal.TestPass;

			// Reset success count
			ulong successCount = 0;

			// With Path "Net/Adapter" and index 2, every child gets the base path
			// "Net/Adapter[2]".
			string pathTemplate = Path + "[";
			ulong index;
			string deviceTag = string.IsNullOrEmpty(DisplayTag) ? "Device" : DisplayTag;
			// Each instance group inherits this list's visibility in the report.
			bool isBatchItem = DisplayInReport;

			// for all devices
			for (index = 0; index < DeviceCount; index++)
			{
				// Prepare test path for each device
				SetBasePath(this, pathTemplate + index + "]");

				// single device test result
				bool pass = (Op == LogicalOperator.AND);

				TestListResult single = new TestListResult
				{
					Op = Op,
					Name = DeviceCount > 1
						? $"Detected {deviceTag}[{index}]"
						: $"Only Detected {deviceTag}",
					DisplayInReport = isBatchItem
				};

				// for all conditions in test
				foreach (TestTerm term in Tests)
				{
					TestTermResult res = term.Eval(failStop, failReason, TestAction.CONTINUE);

					// Names get an index suffix only when there are several instances, so "Speed"
					// becomes "Speed[1]".
					if (DeviceCount > 1)
					{
						res.Name = $"{res.Name}[{index}]";
					}

					// Only single device test pass if (1) all visible conditions pass or (2) isolated OR-conditions pass
					if (Op == LogicalOperator.AND)
					{
						pass = (pass && res.TestPass);
					}
					else if (Op == LogicalOperator.OR)
					{
						pass = (pass || res.TestPass);
					}

					single.Results.Add(res);
				}

				single.TestPass = pass;
				retVal.Results.Add(single);

				// Batch might pass or fail based on how many devices passed
				if (pass)
				{
					successCount++;
				}
			}

			// successCount counts whole instances, not individual conditions.
			retVal.TestPass = evalIterationResult(successCount) && !countFailed;

			if (retVal.TestPass)
			{
				foreach (TestTermResult res in retVal.Results)
				{
					if (!res.TestPass && !DisplayFails)
					{
						res.DisplayInReport = false;
					}
				}

			}

			SetResultTestInfoNote(retVal);

			// Set vector result.
			SetVectorTestPass(retVal.TestPass);
			SetResultTestVector(retVal);

			AddVectorToInnovationMatrixArray();
		}

		#endregion

		#region Helpers
		/// <summary>
		///  Get the count of devices from testSpec.
		/// </summary>
		private void GetCount (ref TestListResult testResult)
		{
			if (null == Detector)
			{
				var errMsg = $"{GetType().Name}.GetCount error: Detector not initialized.";
				Logger.Write(errMsg, THIS_MODULE, 1);
				throw new ConformanceEngineException(errMsg);
			}

			using (new Tracer("QuerySome"))
			{
				string path = $"{Path}/Count";

				try
				{
					// A DetectionException, such as a missing count path, counts as one instance.
					// A TargetInvocationException also counts as one instance but additionally
					// marks the result as failing.
					DeviceCount = Detector.DetectIngredient <ulong>(path);
					Logger.Write("QuerySome DeviceCount: " + DeviceCount, THIS_MODULE, 3);
				}
				catch (DetectionException e)
				{
					DeviceCount = 1; // if no count path, default to one device
					Logger.Write("testName) " + e.GetType().Name + ".Message: " + e.Message, THIS_MODULE, 1);
				}
				catch (TargetInvocationException e)
				{
					testResult.TestPass = false;
					Logger.Write("testName) " + e.GetType().Name + ".Message: " + e.Message, THIS_MODULE, 1);
					DeviceCount = 1; // if no count path, default to one device
				}
			}
		}

		/// <summary>
		///  Prepare test path for each device
		/// </summary>
		private static void SetBasePath (TestTerm term, string path)
		{
			using (new Tracer("QuerySome"))
			{
				// The path is set on this term and then recursively on every nested list. Leaf
				// terms only receive it.
				term.BasePath = path;

				TestList lst = term as TestList;

				if (null == lst)
				{
					return;
				}

				foreach (TestTerm trm in lst.Tests)
				{
					SetBasePath(trm, path);
				}
			}
		}

		#endregion
	}
}
