/*
 * What the wizard's answer controls (text box, drop-down, Browse button) share, so the form window
 * can grey, highlight, check and save them in one pass. The controls themselves are WPF classes of
 * the application.
 */
using System.Windows.Controls;

namespace Intel.PVT.Forms
{
    public interface IFormControl
    {
        /// <summary>
        /// The field whose answer the control shows and edits.
        /// </summary>
        IFormField Field { get; set; }

        /// <summary>
        /// The question label beside the control, coloured when greyed or highlighted.
        /// </summary>
        TextBlock QuestionBlock { get; set; }

        /// <summary>
        /// The answer as the control currently shows it.
        /// </summary>
        string InputText { get; set; }

        /// <summary>
        /// The answer to restore when the user refuses a change.
        /// </summary>
        string PreviousInput { get; }

        /// <summary>
        /// True when the control holds an answer.
        /// </summary>
        bool HasInput { get; }

        /// <summary>
        /// False while a dependency greys the control out; disabled controls are not required.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
