/*
 * What an exported form says about itself: the platform, form and test, who exported it and why,
 * when the answers were last saved and when they were exported, and the versions of the forms
 * database and of the tool.
 */
using System;
using Intel.PVT.Common;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    public class FormExportInfo
    {
        public string PlatformName { get; set; }

        public string FormName { get; set; }

        /// <summary>
        /// Name of the test the form belongs to.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Label, under the name the export and import window binds.
        /// </summary>
        public string TestName { get { return Label; } }

        /// <summary>
        /// The platform's EL, the key an import is matched on.
        /// </summary>
        public string EvaluationLevel { get; set; }

        public string ProjectName { get; set; }

        public string UserCompany { get; set; }

        public string UserComments { get; set; }

        public DateTime FormModifyDate { get; set; }

        public DateTime ExportDate { get; set; }

        /// <summary>
        /// Version of the spec the answers were saved against.
        /// </summary>
        public string FormDbVersion { get; set; }

        public UVTVersion AppVersion { get; set; }

        /// <summary>
        /// AppVersion, under the name the export and import window binds.
        /// </summary>
        public UVTVersion Version { get { return AppVersion; } }
    }
}
