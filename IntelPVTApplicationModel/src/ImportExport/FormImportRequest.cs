/*
 * The form that an import is for: the selected platform and the selected test's form.
 */
namespace Intel.PVT.ApplicationModel.ImportExport
{
    public class FormImportRequest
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

        public string EvaluationLevel { get; set; }
    }
}
