/*
 * Answers operations on the data sets that DataSetForOps terms gathered earlier in the same run.
 * The engine hands over its collection of sets (TestSpec.DataSetResults), keyed by each term's
 * resolved Path; a path is a key followed by one operation:
 *   <key>/Count      the number of values (ulong)
 *   <key>/Sum        their sum
 *   <key>/Average    their mean
 *   <key>/Min        the smallest value
 *   <key>/Max        the largest value
 * for example /DataSetOps/TestValues/Average. A path claims nothing until its set exists, so a set
 * that was never gathered (a term not yet run, or a child without a value) leaves the path to no
 * detector. An unknown operation, or Sum/Average/Min/Max of an empty set, is a DetectionException.
 */
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Detects the results of operations on gathered data sets.
    /// </summary>
    public class DataSetOpsDetector : PvtDetector
    {
        private const string THIS_MODULE = "DataSetOpsDetector";

        /// <summary>
        /// The engine's data sets by key; sets added during the run are seen at once.
        /// </summary>
        private readonly Dictionary<string, DataSetOpsData> _dataSets;

        /// <summary>
        /// Answers operations on the given data sets.
        /// </summary>
        /// <param name="dataSets">The data sets by key, filled while the policy runs.</param>
        public DataSetOpsDetector(Dictionary<string, DataSetOpsData> dataSets)
        {
            _dataSets = dataSets;
        }

        /// <summary>
        /// Claims a path whose part before the last "/" is the key of a data set.
        /// </summary>
        public override bool ClaimsPath(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash > 0 && _dataSets.ContainsKey(path.Substring(0, slash));
        }

        /// <summary>
        /// Applies the path's operation to its data set.
        /// </summary>
        protected override object DetectValue(string path)
        {
            using (new Tracer(THIS_MODULE))
            {
                int slash = path.LastIndexOf('/');
                List<decimal> data = _dataSets[path.Substring(0, slash)].Data;
                string operation = path.Substring(slash + 1);
                if (operation == "Count")
                {
                    return (ulong)data.Count;
                }
                if (data.Count == 0)
                {
                    throw Error("The data set of the path " + path + " is empty.");
                }
                switch (operation)
                {
                    case "Sum":
                        return data.Sum();
                    case "Average":
                        return data.Average();
                    case "Min":
                        return data.Min();
                    case "Max":
                        return data.Max();
                    default:
                        throw Error("Unknown data set operation " + operation + " in the path " + path);
                }
            }
        }

        /// <summary>
        /// Logs an error and returns it as the exception to throw.
        /// </summary>
        private static DetectionException Error(string msg)
        {
            Logger.Write(msg, THIS_MODULE, (int)Loglevel.ERR);
            return new DetectionException(msg);
        }
    }   // class DataSetOpsDetector
}   // namespace Intel.PVT.DetectionEngineDispatcher
