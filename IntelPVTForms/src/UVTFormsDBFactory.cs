/*
 * Finds the forms files of the selected platform and opens the forms API on them. The platform's
 * spec ships in the resources folder under its TestFormsSpec name ("XSpec.xml"); its answers are
 * kept in program data as "XDB.xml", the name the wizard also builds when it deletes or reads the
 * database itself. A forms session works on a copy of the spec placed beside the database, which
 * DeleteFormSpecFile removes when the session ends, so program data keeps answers only.
 */
using System;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Forms
{
    public static class UVTFormsDBFactory
    {
        private const string THIS_MODULE = "UVTFormsDBFactory";
        private const string SPEC_SUFFIX = "Spec.xml";
        private const string DB_SUFFIX = "DB.xml";

        /// <summary>
        /// The selected platform's TestFormsSpec, such as "XSpec.xml"; the application sets it when
        /// the platform is known. While it is empty there is no spec and no database.
        /// </summary>
        public static string FormSpecFileName { get; set; }

        /// <summary>
        /// Folder the specs ship in: "Resources" under the start-up folder, or the start-up folder
        /// itself when it has none (as the application finds its resources).
        /// </summary>
        public static string ResourceDirectory { get; set; }

        /// <summary>
        /// Folder of the forms database: the application's program data folder, which the
        /// application sets at start.
        /// </summary>
        public static string ProgramDataDirectory { get; set; }

        static UVTFormsDBFactory()
        {
            var resources = Path.Combine(Environment.CurrentDirectory, "Resources");
            ResourceDirectory = Directory.Exists(resources) ? resources : Environment.CurrentDirectory;
        }

        /// <summary>
        /// Opens the forms API of the selected platform. With dbOnly the database alone is read
        /// (database version, IsEmpty, exports); otherwise the spec is read too, for editing and
        /// completeness, and the session should end with DeleteFormSpecFile.
        /// </summary>
        public static IFormsApi GetUvtFormsApi(bool dbOnly)
        {
            using (new Tracer(THIS_MODULE))
            {
                var dbFile = GetDbPath();
                if (dbFile == null)
                {
                    Logger.Write("No forms spec is selected.", THIS_MODULE, 3);
                    return new BvtFormsApi();
                }
                return new BvtFormsApi(dbOnly ? null : GetFormSpecFile(), dbFile);
            }
        }

        /// <summary>
        /// Returns the path of the forms database file, or "" while it does not exist.
        /// </summary>
        public static string GetFormDbFile()
        {
            var dbFile = GetDbPath();
            return dbFile != null && File.Exists(dbFile) ? dbFile : string.Empty;
        }

        /// <summary>
        /// Places a copy of the platform's spec beside the database and returns its path, or ""
        /// when no spec is selected or the resources folder lacks it.
        /// </summary>
        public static string GetFormSpecFile()
        {
            if (string.IsNullOrEmpty(FormSpecFileName))
            {
                return string.Empty;
            }
            var source = Path.Combine(ResourceDirectory, FormSpecFileName);
            if (!File.Exists(source))
            {
                Logger.Write("Forms spec not found: " + source, THIS_MODULE, 1);
                return string.Empty;
            }
            var copy = Path.Combine(ProgramDataDirectory, FormSpecFileName);
            File.Copy(source, copy, true);
            return copy;
        }

        /// <summary>
        /// Removes the copy of the spec that GetFormSpecFile placed beside the database.
        /// </summary>
        public static void DeleteFormSpecFile()
        {
            if (string.IsNullOrEmpty(FormSpecFileName))
            {
                return;
            }
            var copy = Path.Combine(ProgramDataDirectory, FormSpecFileName);
            if (File.Exists(copy))
            {
                File.Delete(copy);
            }
        }

        private static string GetDbPath()
        {
            return string.IsNullOrEmpty(FormSpecFileName)
                ? null
                : Path.Combine(ProgramDataDirectory, FormSpecFileName.Replace(SPEC_SUFFIX, DB_SUFFIX));
        }
    }
}
