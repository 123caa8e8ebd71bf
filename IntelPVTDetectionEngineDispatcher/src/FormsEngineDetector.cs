/*
 * Answers the fields of the forms that the user filled in, from the forms database (…DB.xml):
 *   /Forms/<form name>/<field name>
 * for example /Forms/BatteryForm/Capacity. The answer is the stored text ("" while the field is
 * unanswered), which the base converts to the type the test wants. The database is read on every
 * request, so answers committed after Initialize are seen. A relative database path is taken
 * under the data directory. A missing database, form or field is a DetectionException.
 */
using System;
using System.IO;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Detects the answers stored in the forms database.
    /// </summary>
    public class FormsEngineDetector : PvtDetector
    {
        private const string THIS_MODULE = "FormsEngineDetector";
        private const string ROOT = "/Forms/";

        /// <summary>
        /// The forms database file.
        /// </summary>
        private readonly string _dbPath;

        /// <summary>
        /// Answers forms paths from a forms database.
        /// </summary>
        /// <param name="formsDatabaseFilePath">The forms database file.</param>
        /// <param name="uvtDataDir">Directory that a relative database path is taken under.</param>
        public FormsEngineDetector(string formsDatabaseFilePath, string uvtDataDir)
        {
            _dbPath = Path.Combine(uvtDataDir ?? string.Empty, formsDatabaseFilePath ?? string.Empty);
        }

        /// <summary>
        /// Claims the paths under /Forms/.
        /// </summary>
        public override bool ClaimsPath(string path)
        {
            return path.StartsWith(ROOT, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads the answer of one field of one form.
        /// </summary>
        protected override object DetectValue(string path)
        {
            using (new Tracer(THIS_MODULE))
            {
                string[] names = path.Substring(ROOT.Length).Split('/');
                if (names.Length != 2)
                {
                    throw Error("The forms path " + path + " does not name a form and a field.");
                }
                if (!File.Exists(_dbPath))
                {
                    throw Error("No forms database at '" + _dbPath + "' for the path " + path);
                }

                BvtFormsDb db = new BvtFormsDb();
                try
                {
                    db.DeserializeFromPath(_dbPath);
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException)
                {
                    throw Error("The forms database '" + _dbPath + "' cannot be read: " + e.Message);
                }
                string value = db.GetFieldValue(names[0], names[1]);
                if (value == null)
                {
                    throw Error("The forms database has no field " + names[1] + " in the form " + names[0] + " (" + path + ").");
                }
                return value;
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
    }   // class FormsEngineDetector
}   // namespace Intel.PVT.DetectionEngineDispatcher
