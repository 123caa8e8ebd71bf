/*
 * The test that an import of results is for: the selected platform and test, the version of the
 * tool's test list, the result files the test needs and the oldest version whose results it
 * takes.
 */
using System.Collections.Generic;
using Intel.PVT.Common;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    public class TestImportRequest
    {
        public TestImportRequest()
        {
            ResultFiles = new List<ResultFileInfo>();
        }

        public string PlatformName { get; set; }

        public string TestName { get; set; }

        public string EvaluationLevel { get; set; }

        /// <summary>
        /// Version of the tool the results are imported into.
        /// </summary>
        public UVTVersion Version { get; set; }

        /// <summary>
        /// Oldest version whose results the test takes.
        /// </summary>
        public UVTVersion MinRequiredVersion { get; set; }

        /// <summary>
        /// The test's result files, named relative to program data.
        /// </summary>
        public List<ResultFileInfo> ResultFiles { get; set; }
    }
}
