/*
 * The files attached to form answers: every answer of the forms database that has a copy in the
 * attachments folder. Deleting one deletes the copy and clears the answer; the caller writes the
 * database (CommitDb).
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.PVT.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.ApplicationModel
{
    public class UserAttachmentManager
    {
        private const string THIS_MODULE = "UserAttachmentManager";

        private readonly BvtFormsApi _formsApi;

        /// <summary>
        /// Works on the forms API's database; an API of another kind has no attachments.
        /// </summary>
        public UserAttachmentManager(IFormsApi formsApi)
        {
            _formsApi = formsApi as BvtFormsApi;
        }

        /// <summary>
        /// The attached files whose copies exist, form by form.
        /// </summary>
        public List<UserAttachmentInfo> UserAttachments
        {
            get
            {
                var attachments = new List<UserAttachmentInfo>();
                if (_formsApi == null)
                {
                    return attachments;
                }
                foreach (var formName in _formsApi.GetDbFormNames())
                {
                    foreach (var field in _formsApi.GetFormData(formName).Fields.Where(f => !string.IsNullOrEmpty(f.StoredFile)))
                    {
                        var copy = new FileInfo(Path.Combine(_formsApi.AttachmentsDirectory, field.StoredFile));
                        if (!copy.Exists)
                        {
                            continue;
                        }
                        var source = new FileInfo(field.Value);
                        var described = source.Exists ? source : copy;
                        attachments.Add(new UserAttachmentInfo
                            {
                                SourceFilePath = field.Value,
                                DestinationFileFullName = copy.FullName,
                                OwnerFormName = formName,
                                AttachDate = copy.CreationTime,
                                SourceCreationDate = described.CreationTime,
                                SourceModifiedDate = described.LastWriteTime,
                                SourceFileSize = described.Length
                            });
                    }
                }
                return attachments;
            }
        }

        /// <summary>
        /// Deletes the copy of the attached file and clears the answer it was attached to.
        /// </summary>
        public void DeleteAttachment(UserAttachmentInfo attachment)
        {
            using (new Tracer(THIS_MODULE))
            {
                var storedFile = Path.GetFileName(attachment.DestinationFileFullName);
                foreach (var field in _formsApi.GetFormData(attachment.OwnerFormName).Fields.Where(f => f.StoredFile == storedFile))
                {
                    field.Value = string.Empty;
                    field.StoredFile = null;
                }
                File.Delete(attachment.DestinationFileFullName);
                Logger.Write(string.Format("Attachment {0} of form '{1}' deleted", attachment.SourceFilePath, attachment.OwnerFormName),
                    THIS_MODULE, 3);
            }
        }
    }
}
