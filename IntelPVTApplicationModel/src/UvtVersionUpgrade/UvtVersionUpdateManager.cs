/*
 * Brings program data saved by another version of the tool up to the running version. The
 * version of the data is the AppVersion of its test list. Upgrade first zips the program data
 * folder (attachments included) into <AppName>_VersionUpdate_Backup_<time>.zip in the folder
 * above it; then it writes the running version's test list template for the platform, carrying
 * over from the saved list the status and the result, HTML and fingerprint files of every test the
 * template still has, and opens the saved forms answers with the running version's forms spec and
 * writes them back. If that fails, the backup is unzipped over program data and the error passed
 * on; an IOException (a file in use) is passed on at once, and the backup is left for the user to
 * restore. ClearProgramData deletes the saved work for a fresh start.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Intel.PVT.ApplicationModel.TestInfo;
using Intel.PVT.Common;
using Intel.PVT.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.ApplicationModel.UvtVersionUpgrade
{
    public class UvtVersionUpdateManager
    {
        private const string THIS_MODULE = "UvtVersionUpdateManager";
        private const string BACKUP_NAME = "{0}_VersionUpdate_Backup_{1:yyyy_MM_dd.HH_mm_ss}.zip";
        private const string SPEC_SUFFIX = "Spec.xml";
        private const string DB_SUFFIX = "DB.xml";

        private readonly UvtVersionUpdateRequest _request;

        public UvtVersionUpdateManager(UvtVersionUpdateRequest request)
        {
            _request = request;
        }

        /// <summary>
        /// Version of the tool that made the program data; set by Initialize.
        /// </summary>
        public UVTVersion ProgramDataUVTVersion { get; private set; }

        /// <summary>
        /// Version of the running tool; set by Initialize.
        /// </summary>
        public UVTVersion CurrentUVTVersion { get; private set; }

        /// <summary>
        /// Reads the two versions.
        /// </summary>
        public void Initialize()
        {
            ProgramDataUVTVersion = UVTVersion.Make(_request.TestInfoListInProgramData.AppVersion);
            CurrentUVTVersion = UVTVersion.PvtVersionInfo();
            Logger.Write(string.Format("Program data version {0}, tool version {1}", ProgramDataUVTVersion, CurrentUVTVersion),
                THIS_MODULE, 3);
        }

        public bool IsProgramDataFromNewerVersionOfUvt()
        {
            return ProgramDataUVTVersion > CurrentUVTVersion;
        }

        public bool IsProgramDataFromOlderVersionOfUvt()
        {
            return ProgramDataUVTVersion < CurrentUVTVersion;
        }

        /// <summary>
        /// Backs up program data, then carries its test list and forms answers over to the
        /// running version; restores the backup when that fails for any reason but an IOException.
        /// </summary>
        public void Upgrade()
        {
            using (new Tracer(THIS_MODULE))
            {
                var backup = BackUpProgramData();
                try
                {
                    UpgradeTestInfoList();
                    UpgradeFormsDb();
                }
                catch (IOException e)
                {
                    Logger.Write("Upgrade failed; program data is backed up in " + backup.FullName + ": " + e.Message, THIS_MODULE, 1);
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Write("Upgrade failed, restoring program data from " + backup.FullName + ": " + e.Message, THIS_MODULE, 1);
                    RestoreProgramData(backup);
                    throw;
                }
                Logger.Write(string.Format("Program data upgraded from {0} to {1}", ProgramDataUVTVersion, CurrentUVTVersion),
                    THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// Deletes the saved work: the files of program data (except the trace logs and the
        /// licence acceptance, eula_pg.txt) and the attachments.
        /// </summary>
        public void ClearProgramData()
        {
            using (new Tracer(THIS_MODULE))
            {
                foreach (var file in _request.ProgramDataPath.GetFiles())
                {
                    if (!file.Name.Contains("Trace_") && !file.Name.Equals("eula_pg.txt"))
                    {
                        file.Delete();
                    }
                }
                if (_request.AttachmentsPath.Exists)
                {
                    foreach (var file in _request.AttachmentsPath.GetFiles())
                    {
                        file.Delete();
                    }
                }
                Logger.Write("Program data cleared: " + _request.ProgramDataPath.FullName, THIS_MODULE, 3);
            }
        }

        private FileInfo BackUpProgramData()
        {
            var backup = new FileInfo(Path.Combine(_request.ProgramDataPath.Parent.FullName,
                string.Format(PvtConstants.AppCulture, BACKUP_NAME, _request.AppName, DateTime.Now)));
            ZipFile.CreateFromDirectory(_request.ProgramDataPath.FullName, backup.FullName);
            Logger.Write("Program data backed up to " + backup.FullName, THIS_MODULE, 3);
            return backup;
        }

        private void RestoreProgramData(FileInfo backup)
        {
            foreach (var directory in _request.ProgramDataPath.GetDirectories())
            {
                directory.Delete(true);
            }
            foreach (var file in _request.ProgramDataPath.GetFiles())
            {
                file.Delete();
            }
            ZipFile.ExtractToDirectory(backup.FullName, _request.ProgramDataPath.FullName);
            Logger.Write("Program data restored from " + backup.FullName, THIS_MODULE, 3);
        }

        /// <summary>
        /// Writes the running version's template of the platform's test list into program data,
        /// with the saved list's EL and each saved test's status and files.
        /// </summary>
        private void UpgradeTestInfoList()
        {
            var testList = new TestInfoList();
            testList.DeserializeFromPath(Path.Combine(_request.ResourcesDirectory, _request.TestInfoListFileName));
            testList.EL = _request.ELFromProgramData;
            testList.Version = ConfigurationManager.AppSettings["TestListInfoVersion"];
            testList.AppVersion = CurrentUVTVersion.VersionString;

            var savedTests = _request.TestInfoListInProgramData._testInfoList;
            foreach (var test in testList._testInfoList)
            {
                var saved = savedTests.FirstOrDefault(t => t.TestName == test.TestName);
                if (saved == null)
                {
                    continue;
                }
                test.Status = saved.Status;
                test.TestLocation = saved.TestLocation;
                test.AlertColor = saved.AlertColor;
                test.StatusIcon = saved.StatusIcon;
                test.XMLResultFile = saved.XMLResultFile;
                test.HTMLResultFile = saved.HTMLResultFile;
                test.FingerprintFile = saved.FingerprintFile;
            }

            File.WriteAllText(Path.Combine(_request.ProgramDataPath.FullName, _request.TestInfoListFileName),
                Serializeable.Serialize(testList), Serializeable.GetDefaultEncoding());
        }

        /// <summary>
        /// Opens the saved answers with the running version's spec (answers are kept by form and
        /// field name) and writes them back, now recorded against the new spec's version.
        /// </summary>
        private void UpgradeFormsDb()
        {
            if (_request.FormsExportMgr == null || string.IsNullOrEmpty(_request.FormSpecFileName))
            {
                return;
            }
            var dbFile = Path.Combine(_request.ProgramDataPath.FullName, _request.FormSpecFileName.Replace(SPEC_SUFFIX, DB_SUFFIX));
            if (!File.Exists(dbFile))
            {
                return;
            }
            _request.FormsImportMgr = new BvtFormsApi(Path.Combine(_request.ResourcesDirectory, _request.FormSpecFileName), dbFile);
            _request.FormsImportMgr.CommitDb();
            Logger.Write(string.Format("Forms database carried from spec version {0} to {1}", _request.FormsExportMgr.GetDbVersion(),
                _request.FormsImportMgr.GetDbVersion()), THIS_MODULE, 3);
        }
    }
}
