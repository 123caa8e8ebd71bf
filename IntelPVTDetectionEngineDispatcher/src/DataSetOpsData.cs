/*
 * One data set gathered during a conformance run: the values that a DataSetForOps term's InfoTest
 * children detected, as decimals in the order of the children. The conformance engine keeps the
 * sets by the term's resolved Path; the data-set detector answers operations on them.
 */
using System.Collections.Generic;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// The values of one data set.
    /// </summary>
    public class DataSetOpsData
    {
        /// <summary>
        /// The detected values, in the order they were gathered.
        /// </summary>
        public List<decimal> Data { get; set; }

        public DataSetOpsData()
        {
            Data = new List<decimal>();
        }
    }   // class DataSetOpsData
}   // namespace Intel.PVT.DetectionEngineDispatcher
