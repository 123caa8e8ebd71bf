/*
 * A WPF button that serves as a form field for a file attachment. Setting InputText stores the
 * path and shows it in gray in the AttachmentFilename text block. An empty value stores the "No
 * Files Selected" placeholder, which HasInput reports as no input.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Intel.PVT.Forms;

namespace Intel.ConformanceApps.PVT
{
    public class FormButton : Button, IFormControl
    {
        public IFormField Field { get; set; }
        public TextBlock QuestionBlock { get; set; }
        public TextBlock AttachmentFilename { get; set; }
        public string FilePath { get; set; }

        public string PreviousInput
        {
            get { return InputText; }
        }

        public string InputText
        {
            get { return FilePath; }
            set
            {
                // AttachmentFilename must be assigned before this setter runs, because the next
                // line writes to it.
                FilePath = String.IsNullOrEmpty(value) ? "No Files Selected" : value;
                AttachmentFilename.Text = FilePath;
                AttachmentFilename.Foreground = Brushes.Gray;
            }
        }

        public bool HasInput
        {
            get { return !string.Equals(FilePath, "No Files Selected"); }
        }

        bool IFormControl.IsEnabled { get { return IsEnabled; } set { IsEnabled = value; } }

    }
}
