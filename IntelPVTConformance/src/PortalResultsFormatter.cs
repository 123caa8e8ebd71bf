/*
 * Serializes the engine's conformance results to XML for a portal, with optional attached files,
 * and can encrypt that text after reducing it to ASCII. Both report kinds take the same path. They
 * read engine.ConformanceResults, wrap them in a results object and serialize with
 * Serializeable.Serialize. The encrypted variants then pass the string through ToAscii and try AES
 * before falling back to DES. The attachment helpers either copy the files listed in the
 * FileAttachmentManifest configuration section into the attachments directory, or attach an
 * existing directory as it is. The GetPathValue methods walk a result tree recursively to find the
 * detected value recorded for a given path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Intel.Cryptography;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
	public class PortalResultsFormatter
	{
		#region Constants

		private const string THIS_MODULE = "PortalResultsFormatter";

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Empty directories make GenerateSctuResults skip attachment handling, so these results
		/// carry no attachments.
		/// </summary>
		public static byte[] GenerateEncryptedSctuResults (ConformanceEngine engine)
		{
			return (GenerateEncryptedSctuResults(engine, string.Empty, string.Empty));
		}

		public static byte[] GenerateEncryptedSctuResults (ConformanceEngine engine, string programDataDirectory, string attachmentsDirectory)
		{
			string resultsString = (GenerateSctuResults(engine, programDataDirectory, attachmentsDirectory));

			// A null string means the engine had no results yet, and that is reported as an
			// exception instead of an empty cipher buffer.
			if (string.IsNullOrEmpty(resultsString))
				throw (new ConformanceEngineException("GenerateSctuResults returns empty results."));

			byte[] cipherBuffer;
			string asciiString = ToAscii(resultsString);

			// AES with the shared conformance key is tried first. Only when it reports failure is
			// the same ASCII text encrypted with DES. IsAesSupported probes the same AES routine
			// ahead of time.
			if (!AESCrypto.EncryptBuffer(asciiString, out cipherBuffer, Constants.ConformanceAESKey))
			{
				DesCrypto.EncryptBuffer(asciiString, ref cipherBuffer, "DES_KEY_PLACEHOLDER");
			}

			return (cipherBuffer);
		}

		/// <summary>
		/// Returns null when the engine has produced no results, otherwise the serialized XML text.
		/// </summary>
		public static string GenerateSctuResults (ConformanceEngine engine, string programDataDirectory, string attachmentsDirectory)
		{
			TestPolicyResult engineResults = engine.ConformanceResults;

			if (null == engineResults)
				return (null);

			var results = new SCTUResults(engineResults);

			if (!string.IsNullOrEmpty(attachmentsDirectory))
			{
				// With a data directory, the manifest files are first copied into the attachments
				// directory. Without one, whatever already sits in the attachments directory is
				// attached.
				results.Attachments = (string.IsNullOrEmpty(programDataDirectory) ? GenerateAttachments(attachmentsDirectory) : GenerateAttachments(programDataDirectory, attachmentsDirectory));
			}

			return (Serializeable.Serialize(results));
		}

		private static List<FileAttachment> GenerateAttachments (string programDataDirectory, string attachmentsDirectory)
		{
			DirectoryInfo di = new DirectoryInfo(attachmentsDirectory);

			// The destination is created when missing, unlike the single-argument overload, which
			// gives up on a missing directory.
			if (!di.Exists)
			{
				di.Create();
			}

			try
			{
				// If the section is absent, GetSection returns null and the loop below throws. The
				// catch turns that into a null attachment list.
				var fileAttachmentSection = (FileAttachmentManifest)ConfigurationManager.GetSection("Intel.PVT.FileAttachmentManifest");

				foreach (FileAttachmentManifestEntry attachmentManifestEntry in fileAttachmentSection.AttachmentManifest)
				{
				    string fileWithPath = attachmentManifestEntry.FileName;
				    // The same manifest file name is combined with both directories, so the copy
				    // keeps its relative location. For example, logs/a.txt goes from
				    // data/logs/a.txt to attachments/logs/a.txt.
				    string sourceFilePath = Path.Combine(programDataDirectory, fileWithPath);
				    string destinationFilePath = Path.Combine(attachmentsDirectory,fileWithPath);
				    FileInfo fileInfo = new FileInfo(destinationFilePath);
				    fileInfo.Directory.Create();
				    // Deleting the old copy first keeps a file that is no longer in the data
				    // directory from being attached from an earlier run. FileInfo.Delete does
				    // nothing when the file is absent.
				    fileInfo.Delete();
					FileInfo fi = new FileInfo(sourceFilePath);

					if (fi.Exists)
					{
						fi.CopyTo(destinationFilePath, true);
					}
				}

				// The list is built from the directory after copying, so it reflects the copied
				// files.
				return (FileAttachmentList.Create(di, true));
			}
			catch (Exception exc)
			{
				// Frame 1 is the caller of this method, so the log names the method that asked for
				// attachments.
				string currentMethod = new StackTrace().GetFrame(1).GetMethod().Name;
				Logger.Write($"{currentMethod} error {exc.GetType().Name}: {exc.Message}.", THIS_MODULE, 1);

				// Any failure leaves the results without attachments rather than failing the whole
				// report.
				return (null);
			}
		}

		private static List<FileAttachment> GenerateAttachments (string attachmentsDirectory)
		{
			DirectoryInfo di = new DirectoryInfo(attachmentsDirectory);

			// Here a missing folder is only logged and not created.
			if (!di.Exists)
			{
				Logger.Write("Attachment folder does not exist.", THIS_MODULE, 1);
				return (null);
			}

			return (FileAttachmentList.Create(di, true));
		}

		public static string GenerateEauditResults (ConformanceEngine engine, string selectedEl, bool overallRes)
		{
			TestPolicyResult engineResults = engine.ConformanceResults;

			if (null == engineResults)
				return (null);

			// selectedEl and overallRes go into the audit results unchanged.
			return (Serializeable.Serialize(new SctuEAuditResults(engineResults, selectedEl, overallRes)));
		}

		public static byte[] GenerateEncryptedEauditResults (ConformanceEngine engine, string selectedEl, bool overallRes)
		{
			// The Enterprise Library Tracer brackets the whole operation in trace log entries
			// until disposal.
			using (new Tracer("PVTResultsFormatConverter"))
			{
				string resultsString = (GenerateEauditResults(engine, selectedEl, overallRes));

				if (string.IsNullOrEmpty(resultsString))
					throw (new ConformanceEngineException("GenerateEauditResults returns empty results."));

				var asciiString = ToAscii(resultsString);

			    byte[] cipherBuffer;
			    if (!AESCrypto.EncryptBuffer(asciiString, out cipherBuffer, Constants.ConformanceAESKey))
			    {
			        DesCrypto.EncryptBuffer(asciiString, ref cipherBuffer, "DES_KEY_PLACEHOLDER");
			    }

			    return (cipherBuffer);
			}
		}

		public static bool IsAesSupported ()
		{
			byte[] buffer;

			// Encrypts a fixed test string and discards the output, only to learn whether the AES
			// routine reports success.
			return (AESCrypto.EncryptBuffer("Test String", out buffer, "DEADBEEF"));
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		///  Returns a null termed ASCII string representation of a subset of a given string
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		private static string ToAscii (string source)
		{
			using (new Tracer("PVTResultsFormatConverter"))
			{
				Logger.Write("ToAscii. Source[0]= " + source.Substring(0, Math.Min(100, source.Length)));
				Logger.Write("ToAscii. Source[1600]= " + (source.Length > 1600 ? source.Substring(1600, Math.Min(100, source.Length - 1600)) : string.Empty));

				// Symbols with no ASCII form are spelled out before the conversion below so they
				// are not lost. The comparison signs become XML-escaped text because the output is
				// XML, so "≥ 5" becomes "&gt;= 5".
				var regex = new Regex("®");
				string outStr = regex.Replace(source, "(R)");

				regex = new Regex("™");
				outStr = regex.Replace(outStr, "(TM)");

				regex = new Regex("©");
				outStr = regex.Replace(outStr, "(C)");

				regex = new Regex("≥");
				outStr = regex.Replace(outStr, "&gt;=");

				regex = new Regex("≤");
				outStr = regex.Replace(outStr, "&lt;=");
				// Encodes with the system ANSI code page and decodes as ASCII, so the result
				// contains only ASCII characters and anything else is replaced.
				outStr = Encoding.ASCII.GetString(Encoding.Default.GetBytes(outStr));
				// Drops everything before the first '<', such as a converted byte order mark, so
				// the output starts at the XML markup.
				outStr = outStr.Substring(outStr.IndexOf('<'));

				Logger.Write("ToAscii. outStr[0]= " + outStr.Substring(0, Math.Min(100, outStr.Length)));
				Logger.Write("ToAscii. outStr[1600]= " + (outStr.Length > 1600 ? outStr.Substring(1600, Math.Min(100, outStr.Length - 1600)) : string.Empty));

				return (outStr);
			}
		}

		/// <summary>
		///  Retrieve a detected value for a matching path in a TestPolicyResult.
		/// </summary>
		/// <param name="polRes"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		internal static string GetPathValueFromPolicyResults (TestPolicyResult polRes, string path)
		{
			// Groups and their terms are searched in order, and the first non-empty match wins. A
			// match whose value is empty is passed over and the search goes on.
			string detectedValue = null;

			foreach (TestListResult tstLstRes in polRes.TestSpecResult.TestGroupResults)
			{
				foreach (TestTermResult tstTrmRes in tstLstRes.Results)
				{
					detectedValue = GetPathValueFromTestTermResults(tstTrmRes, path);

					if (!string.IsNullOrEmpty(detectedValue))
					{
						return (detectedValue);
					}
				}
			}

			// Reached only when no non-empty value was found, and holds what the last term
			// returned, normally null.
			return (detectedValue);
		}

		/// <summary>
		///  Retrieve a detected value for a matching path in a TestListResult.
		/// </summary>
		/// <param name="lstRes"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		private static string GetPathValueFromTestListResults (TestListResult lstRes, string path)
		{
			string detectedValue = null;
			// For each test 
			foreach (TestTermResult tstRes in lstRes.Results)
			{
				// Skipping these means a value recorded only inside a conditional branch is never
				// found through a list.
				if (tstRes is IfThenTestResult)
				{
					// Skip any conditional "IF" tests
					continue;
				}

				detectedValue = GetPathValueFromTestTermResults(tstRes, path);

				if (!string.IsNullOrEmpty(detectedValue))
				{
					break;
				}
			}

			return (detectedValue);
		}

		/// <summary>
		///  Retrieve a detected value for a matching path in a TestTermResult.
		/// </summary>
		/// <param name="termRes"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		internal static string GetPathValueFromTestTermResults (TestTermResult termRes, string path)
		{
			// Leaf results are matched against their own Path. Anything else is searched as a
			// list, which recurses back here for each child.
			return ((IsPrimitiveTestResult(termRes)) ? GetPathValueFromPrimitiveTestResults(termRes, path) : GetPathValueFromTestListResults(termRes as TestListResult, path));
		}

		private static bool IsPrimitiveTestResult (TestTermResult termRes)
		{
			bool isPrimitive = false;
			Type type = termRes.GetType();

			// IsSubclassOf is false for the exact generic types, so for those three only derived
			// result classes count. The other checks use "is" and also accept the named types
			// themselves.
			if (type.IsSubclassOf(typeof(TestItemResult<string>))
			    || type.IsSubclassOf(typeof(TestItemResult<bool>))
			    || type.IsSubclassOf(typeof(TestItemResult<ulong>))
			    || termRes is TernaryTestResultOfUInt64
			    || termRes is TernaryTestResultOfDecimal
			    || termRes is InnovationMatrixTestResult
			    || termRes is InfoTestResult)
			{
				// The DetectedVal has the VALUE we actually want
				isPrimitive = true;
			}

			return (isPrimitive);
		}

		/// <summary>
		///  Retrieve a detected value for a matching path in a TestItemResult.
		/// </summary>
		/// <param name="trmRes"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		private static string GetPathValueFromPrimitiveTestResults (TestTermResult trmRes, string path)
		{
			// Every branch compares Path with the requested path by exact, case-sensitive string
			// equality and returns the detected value as text. When no branch matches, the result
			// is null.
			string detectedValue = null;
			var type = trmRes.GetType();

			if (type.IsSubclassOf(typeof(TestItemResult<string>)))
			{
				var primLst = trmRes as TestItemResult<string>;

				if (null != primLst)
				{
					if (primLst.Path == path)
					{
						detectedValue = primLst.DetectedVal;
					}
				}
			}
			else if (type.IsSubclassOf(typeof(TestItemResult<bool>)))
			{
				var primLst = trmRes as TestItemResult<bool>;

				if (null != primLst)
				{
					if (primLst.Path == path)
					{
						// detected value
						detectedValue = primLst.DetectedVal.ToString();
					}
				}
			}
			else if (type.IsSubclassOf(typeof(TestItemResult<ulong>)))
			{
				TestItemResult<ulong> primLst = trmRes as TestItemResult<ulong>;

				if (null != primLst)
				{
					if (primLst.Path == path)
					{
						// detected value
						detectedValue = primLst.DetectedVal.ToString(CultureInfo.InvariantCulture);
					}
				}
			}
			else if (trmRes is InfoTestResult)
			{
				var primLst = trmRes as InfoTestResult;

				if (null != primLst)
				{
					if (primLst.Path == path)
					{
						// detected value
						detectedValue = primLst.StrDetectedValue;
					}
				}
			}
			else if (trmRes is TernaryTestResultOfUInt64)
			{
				// The detected value is what's required, because DetectionEngine configuration 
				// sets a required value of "properly behaving hardware".
				var primLst = trmRes as TernaryTestResultOfUInt64;

				if (null != primLst)
				{
					if (primLst.Path == path)
					{
						// detected value
						detectedValue = primLst.StrDetectedVal;
					}
				}
			}
			else if (trmRes is TernaryTestResultOfDecimal)
			{
                TernaryTestResultOfDecimal primLst = trmRes as TernaryTestResultOfDecimal;

                if (primLst != null && primLst.Path == path)
                {
                    detectedValue = primLst.StrDetectedVal;
                }
            }

            return (detectedValue);
		}

		#endregion
	}
}
