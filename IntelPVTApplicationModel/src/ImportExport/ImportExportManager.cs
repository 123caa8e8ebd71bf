/*
 * Exports a test's result or a form's answers to one XML file, and imports such a file into the
 * program data of another installation. A results export (TestResultExport) carries the export
 * description, the fingerprint taken with the result and the result files; a form export
 * (FormExportPackage) carries the form's answers and the files attached to them.
 *
 * An import runs in two steps so that the wizard can show what it read first: Begin reads the
 * file and checks it against the target, End stores it. A results import is refused unless it is
 * for the same test and platform (EL), brings every result file the test needs, and was made by
 * a tool at least as new as the test's minimum import version (IgnoreVersionCheck skips that
 * last check). A form import is refused unless it is for the same form and platform. Files are
 * stored by file name only, inside the program data and attachments folders.
 */
using System;
using System.IO;
using System.Linq;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.Common;
using Intel.PVT.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    public class ImportExportManager
    {
        private const string THIS_MODULE = "ImportExportManager";

        /// <summary>
        /// The results import read by the last successful BeginImportResults.
        /// </summary>
        private TestResultExportPackage _importedResult;

        /// <summary>
        /// Folder that imported result and fingerprint files are written to.
        /// </summary>
        public DirectoryInfo ProgramDataDir { get; set; }

        /// <summary>
        /// Folder that the copies of files attached to form answers are kept in.
        /// </summary>
        public DirectoryInfo AttachmentsDir { get; set; }

        /// <summary>
        /// When set, a results import is not checked against the test's minimum import version.
        /// </summary>
        public bool IgnoreVersionCheck { get; set; }

        /// <summary>
        /// The description of the result that BeginImportResults read, or null before that.
        /// </summary>
        public TestResultInfo ImportTestResultInfo
        {
            get { return _importedResult == null ? null : _importedResult.ExportInfo; }
        }

        /// <summary>
        /// Writes the result's description, its fingerprint (read from resultInfo.FingerprintFile)
        /// and its result files (full paths; an optional file that is missing is left out) to the
        /// export file.
        /// </summary>
        public void ExportResults(TestResultInfo resultInfo, FileInfo exportFile)
        {
            using (new Tracer(THIS_MODULE))
            {
                var fingerprint = new SystemFingerprintInfo();
                fingerprint.DeserializeFromPath(resultInfo.FingerprintFile);
                var package = new TestResultExportPackage { ExportInfo = resultInfo, Fingerprint = fingerprint };
                foreach (var resultFile in resultInfo.ResultFiles)
                {
                    if (resultFile.Optional && !File.Exists(resultFile.Name))
                    {
                        continue;
                    }
                    package.ResultFiles.Add(new FileAttachment
                        {
                            FileName = Path.GetFileName(resultFile.Name),
                            Content = File.ReadAllBytes(resultFile.Name)
                        });
                }
                Write(package, exportFile);
                Logger.Write(string.Format("Results of test '{0}' exported to {1}", resultInfo.TestName, exportFile.FullName),
                    THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// Reads a results export and checks it against the target test; it is stored only by
        /// EndImportResults.
        /// </summary>
        /// <exception cref="InvalidDataException">The file is not a results export, or it is for
        /// another test or platform, lacks a result file the test needs, or is too old.</exception>
        public void BeginImportResults(TestImportRequest request, FileInfo importFile)
        {
            using (new Tracer(THIS_MODULE))
            {
                _importedResult = null;
                var package = new TestResultExportPackage();
                package.DeserializeFromPath(importFile.FullName);
                var info = package.ExportInfo;
                if (info == null)
                {
                    throw new InvalidDataException("The file holds no exported test results.");
                }

                CheckTarget("test", request.TestName, info.TestName);
                CheckTarget("platform", request.EvaluationLevel, info.EvaluationLevel);
                var version = UVTVersion.Make(info.Version);
                if (!IgnoreVersionCheck && version < request.MinRequiredVersion)
                {
                    throw new InvalidDataException(string.Format(
                        "The results were made with version {0}; this test imports results of version {1} or later.",
                        version, request.MinRequiredVersion));
                }
                foreach (var needed in request.ResultFiles.Where(f => !f.Optional))
                {
                    if (!package.ResultFiles.Any(f => f.FileName == Path.GetFileName(needed.Name)))
                    {
                        throw new InvalidDataException("The exported results lack the result file " + needed.Name + ".");
                    }
                }

                _importedResult = package;
                Logger.Write(string.Format("Results of test '{0}' (version {1}) read from {2} for version {3}", info.TestName,
                    version, importFile.FullName, request.Version), THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// The fingerprint of the result that BeginImportResults read; null before that or when the
        /// export holds none.
        /// </summary>
        public SystemFingerprintInfo GetImportedResultFingerprint()
        {
            return _importedResult == null ? null : _importedResult.Fingerprint;
        }

        /// <summary>
        /// Writes the result files and the fingerprint read by BeginImportResults into program
        /// data, each under its file name; the fingerprint keeps the name it was exported with
        /// (the result file's name with .fp.xml), and ImportTestResultInfo.FingerprintFile becomes
        /// its path here.
        /// </summary>
        public void EndImportResults()
        {
            using (new Tracer(THIS_MODULE))
            {
                if (_importedResult == null)
                {
                    throw new InvalidOperationException("No test results have been read for import.");
                }
                ProgramDataDir.Create();
                foreach (var resultFile in _importedResult.ResultFiles)
                {
                    File.WriteAllBytes(Path.Combine(ProgramDataDir.FullName, Path.GetFileName(resultFile.FileName)), resultFile.Content);
                }
                if (_importedResult.Fingerprint != null)
                {
                    var info = _importedResult.ExportInfo;
                    info.FingerprintFile = Path.Combine(ProgramDataDir.FullName, Path.GetFileName(info.FingerprintFile));
                    File.WriteAllText(info.FingerprintFile, Serializeable.Serialize(_importedResult.Fingerprint),
                        Serializeable.GetDefaultEncoding());
                }
                Logger.Write(string.Format("Results of test '{0}' imported into {1}", _importedResult.ExportInfo.TestName,
                    ProgramDataDir.FullName), THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// Writes the form's answers held by the forms API, and the copies of the files attached to
        /// them, to the export file; with commitDb the forms database is written first.
        /// </summary>
        public void ExportForm(BvtFormsApi formsApi, FormExportInfo exportInfo, FileInfo exportFile, bool commitDb)
        {
            using (new Tracer(THIS_MODULE))
            {
                if (commitDb)
                {
                    formsApi.CommitDb();
                }
                var form = formsApi.GetFormData(exportInfo.FormName);
                if (form == null)
                {
                    throw new InvalidOperationException("The forms database holds no answers of the form " + exportInfo.FormName + ".");
                }
                var package = new FormExportPackage { ExportInfo = exportInfo, ExportedForm = form };
                foreach (var copy in formsApi.GetExportedFiles(exportInfo.FormName))
                {
                    package.Attachments.Add(new FileAttachment { FileName = Path.GetFileName(copy), Content = File.ReadAllBytes(copy) });
                }
                Write(package, exportFile);
                Logger.Write(string.Format("Form '{0}' exported to {1}", exportInfo.FormName, exportFile.FullName), THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// Reads a form export and checks it against the target form. With storeForm it is stored
        /// at once (EndImportForm), and with commitDb the forms database is then written; the
        /// wizard passes false for both to show the package before it is stored.
        /// </summary>
        /// <exception cref="InvalidDataException">The file is not a form export, or it is for
        /// another form or platform.</exception>
        public FormExportPackage BeginImportForm(BvtFormsApi formsApi, FormImportRequest request, FileInfo importFile,
                                                 bool storeForm, bool commitDb)
        {
            using (new Tracer(THIS_MODULE))
            {
                var package = new FormExportPackage();
                package.DeserializeFromPath(importFile.FullName);
                if (package.ExportInfo == null || package.ExportedForm == null)
                {
                    throw new InvalidDataException("The file holds no exported form.");
                }

                CheckTarget("form", request.FormName, package.ExportedForm.Name);
                CheckTarget("platform", request.EvaluationLevel, package.ExportInfo.EvaluationLevel);
                Logger.Write(string.Format("Form '{0}' read from {1}", package.ExportedForm.Name, importFile.FullName), THIS_MODULE, 3);

                if (storeForm)
                {
                    EndImportForm(formsApi, package);
                }
                if (commitDb)
                {
                    formsApi.CommitDb();
                }
                return package;
            }
        }

        /// <summary>
        /// Stores an imported form: the copies of the files now attached to the form are deleted,
        /// the package's copies are written to the attachments folder, and the package's answers
        /// replace the form's answers in the forms API. The caller writes the database (CommitDb).
        /// </summary>
        public void EndImportForm(BvtFormsApi formsApi, FormExportPackage package)
        {
            using (new Tracer(THIS_MODULE))
            {
                foreach (var copy in formsApi.GetExportedFiles(package.ExportedForm.Name))
                {
                    File.Delete(copy);
                }
                AttachmentsDir.Create();
                foreach (var attachment in package.Attachments)
                {
                    File.WriteAllBytes(Path.Combine(AttachmentsDir.FullName, Path.GetFileName(attachment.FileName)), attachment.Content);
                }
                formsApi.SetFormData(package.ExportedForm);
                Logger.Write(string.Format("Form '{0}' imported", package.ExportedForm.Name), THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// Refuses an import whose test, form or platform is not the one it is imported for.
        /// </summary>
        private static void CheckTarget(string what, string expected, string found)
        {
            if (string.CompareOrdinal(expected, found) != 0)
            {
                throw new InvalidDataException(string.Format("The file is for the {0} '{1}', not '{2}'.", what, found, expected));
            }
        }

        private static void Write(Serializeable package, FileInfo file)
        {
            File.WriteAllText(file.FullName, Serializeable.Serialize(package), Serializeable.GetDefaultEncoding());
        }
    }
}
