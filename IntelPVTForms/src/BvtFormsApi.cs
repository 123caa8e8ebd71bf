/*
 * The forms API over a spec file and a forms database file. Reading binds every field of the
 * spec to its answer record in the database (adding empty records for fields not yet answered),
 * so answers set on the fields are database content and CommitDb only has to store attached files
 * and write the file. Without a spec the API holds the database alone: enough for the database
 * version, IsEmpty and exports, while GetFormByName finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Forms
{
    public class BvtFormsApi : IFormsApi
    {
        private const string THIS_MODULE = "BvtFormsApi";

        /// <summary>
        /// Folder, beside the database file, that attached files are copied into.
        /// </summary>
        private const string ATTACHMENTS_DIR = "Attachments";

        private readonly BvtFormsSpec _spec = new BvtFormsSpec();
        private readonly BvtFormsDb _db = new BvtFormsDb();
        private readonly string _dbFile;

        /// <summary>
        /// An API with no forms and no database file.
        /// </summary>
        public BvtFormsApi()
        {
        }

        /// <summary>
        /// Reads the spec (none when specFile is null or empty) and the database file when it
        /// exists; CommitDb writes to dbFile.
        /// </summary>
        public BvtFormsApi(string specFile, string dbFile)
        {
            using (new Tracer(THIS_MODULE))
            {
                _dbFile = dbFile;
                if (!string.IsNullOrEmpty(specFile))
                {
                    _spec.DeserializeFromPath(specFile);
                    _spec.ResolveDependencies();
                }
                if (File.Exists(dbFile))
                {
                    _db.DeserializeFromPath(dbFile);
                }
                foreach (var form in _spec.Forms)
                {
                    var answers = _db.GetForm(form.Name, true);
                    foreach (var field in form.AllFields)
                    {
                        field.Bind(answers.GetField(field.Name, true));
                    }
                }
                Logger.Write(string.Format("Forms spec '{0}' ({1} forms), database '{2}'", specFile,
                    _spec.Forms.Count, dbFile), THIS_MODULE, 3);
            }
        }

        public IForm GetFormByName(string formName)
        {
            return FindForm(formName);
        }

        /// <summary>
        /// Copies newly attached files into the Attachments folder (deleting the copies of files
        /// no longer attached), records the spec version and writes the database file.
        /// </summary>
        public void CommitDb()
        {
            using (new Tracer(THIS_MODULE))
            {
                StoreAttachments();
                _db.Version = _spec.Version ?? _db.Version;
                File.WriteAllText(_dbFile, Serializeable.Serialize(_db), Serializeable.GetDefaultEncoding());
                Logger.Write("Forms database written: " + _dbFile, THIS_MODULE, 3);
            }
        }

        public void FormsToKeep(List<string> formNames)
        {
            _db.FormsToKeep(formNames);
        }

        public string GetDbVersion()
        {
            return _db.Version;
        }

        /// <summary>
        /// True when the database holds no answer for the form.
        /// </summary>
        public bool IsEmpty(string formName)
        {
            var form = _db.GetForm(formName, false);
            return form == null || form.Fields.All(f => string.IsNullOrEmpty(f.Value));
        }

        /// <summary>
        /// True when every field of the form is answered, except the fields its answers disable
        /// through dependencies (as the wizard greys them); false for a form the spec lacks.
        /// </summary>
        public bool IsComplete(string formName)
        {
            var form = FindForm(formName);
            if (form == null)
            {
                return false;
            }
            var disabled = new HashSet<IFormField>();
            foreach (var field in form.AllFields)
            {
                foreach (var dependency in field.Dependents.Where(d => d.IsDisabled(field.GetValue())))
                {
                    dependency.Fields.ForEach(f => AddWithDependents(disabled, f));
                }
            }
            return form.AllFields.All(f => disabled.Contains(f) || f.GetValue().Length != 0);
        }

        /// <summary>
        /// Returns the full paths of the copies of the files attached to the form.
        /// </summary>
        public List<string> GetExportedFiles(string formName)
        {
            var form = _db.GetForm(formName, false);
            if (form == null)
            {
                return new List<string>();
            }
            return form.Fields.Where(f => !string.IsNullOrEmpty(f.StoredFile))
                .Select(f => Path.Combine(AttachmentsDirectory, f.StoredFile)).ToList();
        }

        /// <summary>
        /// The culture that form answers are read and written in, whatever the user's settings.
        /// </summary>
        public static CultureInfo GetUsEnglishCultureInfo()
        {
            return new CultureInfo("en-US", false);
        }

        /// <summary>
        /// Returns the database's answers of the form, or null when it holds none. The record is
        /// the database's own: what is changed in it is written by the next CommitDb.
        /// </summary>
        public FormData GetFormData(string formName)
        {
            return _db.GetForm(formName, false);
        }

        /// <summary>
        /// Returns the names of the forms the database holds answers for.
        /// </summary>
        public List<string> GetDbFormNames()
        {
            return _db.Forms.Select(f => f.Name).ToList();
        }

        /// <summary>
        /// Replaces the database's answers of the form that formData names with formData, and
        /// binds the spec's fields of that form to its records (adding empty records for the
        /// fields it lacks), so the fields answer what was set.
        /// </summary>
        public void SetFormData(FormData formData)
        {
            _db.Forms.RemoveAll(f => f.Name == formData.Name);
            _db.Forms.Add(formData);
            var form = FindForm(formData.Name);
            if (form != null)
            {
                foreach (var field in form.AllFields)
                {
                    field.Bind(formData.GetField(field.Name, true));
                }
            }
        }

        private BvtForm FindForm(string formName)
        {
            return _spec.Forms.FirstOrDefault(f => f.Name == formName);
        }

        /// <summary>
        /// Folder beside the database file that the copies of attached files are kept in.
        /// </summary>
        public string AttachmentsDirectory
        {
            get { return Path.Combine(Path.GetDirectoryName(_dbFile), ATTACHMENTS_DIR); }
        }

        /// <summary>
        /// A field disabled by a dependency also disables the fields that depend on it, whatever
        /// its own answer.
        /// </summary>
        private static void AddWithDependents(HashSet<IFormField> disabled, IFormField field)
        {
            if (disabled.Add(field))
            {
                foreach (var dependent in field.Dependents.SelectMany(d => d.Fields))
                {
                    AddWithDependents(disabled, dependent);
                }
            }
        }

        /// <summary>
        /// Each attached file is copied as "Form_Field_name" while its source exists, replacing
        /// the field's earlier copy; once the source is gone the copy stands. A cleared field
        /// loses its copy.
        /// </summary>
        private void StoreAttachments()
        {
            foreach (var form in _spec.Forms)
            {
                foreach (var field in form.AllFields.OfType<FileAttachmentFormField>())
                {
                    var answer = field.Answer;
                    var oldCopy = string.IsNullOrEmpty(answer.StoredFile) ? null : Path.Combine(AttachmentsDirectory, answer.StoredFile);
                    if (field.GetValue().Length == 0)
                    {
                        if (oldCopy != null)
                        {
                            File.Delete(oldCopy);
                        }
                        answer.StoredFile = null;
                    }
                    else if (File.Exists(answer.Value))
                    {
                        var name = string.Concat(form.Name, "_", field.Name, "_", Path.GetFileName(answer.Value));
                        if (oldCopy != null && answer.StoredFile != name)
                        {
                            File.Delete(oldCopy);
                        }
                        Directory.CreateDirectory(AttachmentsDirectory);
                        File.Copy(answer.Value, Path.Combine(AttachmentsDirectory, name), true);
                        answer.StoredFile = name;
                        Logger.Write("Attached " + answer.Value + " as " + name, THIS_MODULE, 3);
                    }
                }
            }
        }
    }
}
