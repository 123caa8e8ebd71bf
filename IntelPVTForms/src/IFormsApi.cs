/*
 * The forms API that the wizard edits forms through. One instance holds the forms of a platform's
 * spec together with their answers from the forms database; answers set on the fields stay in
 * memory until CommitDb writes the database file.
 */
using System.Collections.Generic;

namespace Intel.PVT.Forms
{
    /// <summary>
    /// Reads the forms of a platform and stores the answers given to their fields.
    /// </summary>
    public interface IFormsApi
    {
        /// <summary>
        /// Returns the form of the spec with this name (compared ordinally), or null when the spec
        /// has none.
        /// </summary>
        IForm GetFormByName(string formName);

        /// <summary>
        /// Writes every answer held in memory to the forms database file.
        /// </summary>
        void CommitDb();

        /// <summary>
        /// Drops from the database the answers of every form whose name is not in the list; the
        /// next CommitDb writes the database without them.
        /// </summary>
        void FormsToKeep(List<string> formNames);

        /// <summary>
        /// Returns the version of the spec that the database answers were last written against.
        /// </summary>
        string GetDbVersion();
    }
}
