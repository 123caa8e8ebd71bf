/*
 * What the upgrade of program data works on: the program data and attachments folders, the test
 * list found there with its platform (EL) and file name, the resources folder of the running
 * version with the platform's test list template and forms spec, the forms API over the saved
 * answers, and the tool's short name for the backup file.
 */
using System.IO;
using Intel.PVT.ApplicationModel.TestInfo;
using Intel.PVT.Forms;

namespace Intel.PVT.ApplicationModel.UvtVersionUpgrade
{
    public class UvtVersionUpdateRequest
    {
        public DirectoryInfo ProgramDataPath { get; set; }

        public DirectoryInfo AttachmentsPath { get; set; }

        /// <summary>
        /// The test list as read from program data; its AppVersion is the version of the data.
        /// </summary>
        public TestInfoList TestInfoListInProgramData { get; set; }

        /// <summary>
        /// Folder of the running version's resources: the test list templates and forms specs.
        /// </summary>
        public string ResourcesDirectory { get; set; }

        public string ELFromProgramData { get; set; }

        /// <summary>
        /// File name of the platform's test list, the same in program data and in the resources.
        /// </summary>
        public string TestInfoListFileName { get; set; }

        /// <summary>
        /// The platform's forms spec (TestFormsSpec); empty when the platform has no forms.
        /// </summary>
        public string FormSpecFileName { get; set; }

        /// <summary>
        /// The forms API over the saved answers (the database alone); null when there is none.
        /// </summary>
        public BvtFormsApi FormsExportMgr { get; set; }

        /// <summary>
        /// After Upgrade, the forms API over the carried answers and the new spec.
        /// </summary>
        public BvtFormsApi FormsImportMgr { get; set; }

        /// <summary>
        /// Short name of the tool, the start of the backup file's name ("BVT").
        /// </summary>
        public string AppName { get; set; }
    }
}
