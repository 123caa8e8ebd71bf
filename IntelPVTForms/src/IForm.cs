/*
 * One form of a platform's forms spec: a titled questionnaire made of groups of fields.
 */
using System.Collections.Generic;

namespace Intel.PVT.Forms
{
    /// <summary>
    /// A form as the wizard shows it: its title and its groups of questions, in spec order.
    /// </summary>
    public interface IForm
    {
        /// <summary>
        /// Title shown above the form.
        /// </summary>
        string Label { get; }

        IEnumerable<FormGroup> GetGroups();
    }
}
