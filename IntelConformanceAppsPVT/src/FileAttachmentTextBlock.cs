/*
 * Groups a question text block and an attachment file name text block on a FrameworkElement; it
 * has no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Intel.PVT.Common;
using Intel.PVT.Forms;

namespace Intel.ConformanceApps.PVT
{
    public class FileAttachmentTextBlock : FrameworkElement
    {
        public TextBlock QuestionBlock
        {
            get;
            set;
        }

        public TextBlock AttachmentFilename
        {
            get;
            set;
        }


    }
}
