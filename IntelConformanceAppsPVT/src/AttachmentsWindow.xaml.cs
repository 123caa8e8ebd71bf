/*
 * Dialog that lists the user's stored attachments, shows the details of the selected one, and lets
 * the user delete it or save a copy elsewhere. The owner creates it with the console page and
 * calls Initialize before showing it; Initialize loads the list through an attachment manager over
 * the forms database. Deleting commits the database, reloads the list, and marks the owning form
 * untested on the console page. The list box is bound to the same list, so its selected index is
 * used to pick the item shown in the details panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;

using Intel.PVT.Common;
using Intel.PVT.Forms;
using Intel.PVT.Conformance;
using Intel.PVT.Detection.Platform;
using System.IO;
using Intel.ConformanceApps.UX;
using Intel.PVT.ApplicationModel;
using Intel.PVT.ApplicationModel.TestInfo;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for AttachmentsWindow.xaml
    /// </summary>
    public partial class AttachmentsWindow : System.Windows.Window
    {
        private IFormsApi _db;
        private List<UserAttachmentInfo> _attachmentList;
        private UserAttachmentManager _mgr;
        /// <summary>
        /// Console page whose form status is reset after an attachment is deleted.
        /// </summary>
        private readonly ConsolePage _consoelPage;

        public AttachmentsWindow(ConsolePage consolePage)
        {
            InitializeComponent();
            _attachmentList = new List<UserAttachmentInfo>();
            // Placeholder database and empty list, so HasAttachments and Window_Loaded work even
            // if Initialize is never called.
            _db = new BvtFormsApi();
            _consoelPage = consolePage;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Replaces the placeholder database with the forms database and reloads the attachment
        /// list; both the dialog and the delete path depend on this order.
        /// </summary>
        public void Initialize()
        {
            _db = UVTFormsDBFactory.GetUvtFormsApi(false);
            _mgr = new UserAttachmentManager(_db);
            _attachmentList = _mgr.UserAttachments;
        }

        /// <summary>
        /// Tells whether any attachments exist.
        /// </summary>
        public bool HasAttachments
        {
            get
            {
                return _attachmentList.Count > 0;
            }
        }

        /// <summary>
        /// Provides the interface for the Delete Button, and subsequently restores the GUI
        /// </summary>
        private void SetupWindowAfterDelete()
        {
            //refresh the list...
            Initialize();
            attachmentsNumber.Text = string.Format(" {0} attachments found",
                _attachmentList.Count.ToString(PvtConstants.AppCulture));

            // Bindings are cleared before the list is reloaded so the panel does not keep showing
            // the deleted attachment.
            AttachmentPanelCtrl.DataContext = null;
            AttachmentsListbox.ItemsSource = null;
            // If nothing to choose from, dissable buttons and return
            if (_attachmentList.Count == 0)
            {
                DisableButtons();
                return;
            }
            //restore the list and line up the highlight at the top, and populate the details
            AttachmentsListbox.ItemsSource = _attachmentList;
            // Selecting the first item keeps the details panel in step with a fresh list; it only
            // runs when at least one attachment remains.
            AttachmentsListbox.SelectedItem = AttachmentsListbox.Items[0];
            AttachmentPanelCtrl.DataContext = _attachmentList[AttachmentsListbox.SelectedIndex];
        }

        /// <summary>
        /// Provides the swap out of the details of the whatever file is being addressed at the index of the user's choice
        /// </summary>
        private void AttachmentsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared ItemsSource reports index -1, which would not be a valid index into the
            // list.
            if (AttachmentsListbox.SelectedIndex >= 0)
            {
                AttachmentPanelCtrl.DataContext = _attachmentList[AttachmentsListbox.SelectedIndex];
            }

        }

        /// <summary>
        /// Provides the delete button interface, one should be careful of the last attachment issie if you come back after deleting the last
        /// </summary>
        private void DeleteSelectedBtn_Click(object sender, RoutedEventArgs e)
        {
            string msg = string.Format("Are you sure you want to delete the selected file?");
            MsgBox mess = new MsgBox(null, msg, "Warning!", UserAlertOptions.OKCancel, Icons.warning, FontColor.Blue, FontWght.Normal);

            if (mess.ShowDialog() == true)
            {
                // The owner form name is captured first, because the selected item is removed by
                // the delete that follows.
                var ownerFormName = ((UserAttachmentInfo)AttachmentsListbox.SelectedValue).OwnerFormName;
                _mgr.DeleteAttachment((UserAttachmentInfo)AttachmentsListbox.SelectedValue);
                // The deletion is committed before the reload so Initialize reads the updated
                // database.
                _db.CommitDb();
                SetupWindowAfterDelete();
                //refresh the console page...
                _consoelPage.UpdateFormStatus(ownerFormName, TestStatus.Untested);
            }
            
        }
        /// <summary>
        /// Provides the cancel interface for this dialog.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the Titlebar
            Title = "Intel® Brand Verification Tool - Attachments Window";

            // Clear the ListBox
            AttachmentsListbox.ItemsSource = null;
            if (_attachmentList.Count == 0)
            {
                DisableButtons();
            }

            AttachmentsListbox.ItemsSource = _attachmentList;
            attachmentsNumber.Text = string.Format(" {0} attachments found", _attachmentList.Count.ToString(PvtConstants.AppCulture));
            // On an empty list no item can be selected, so the index check below keeps the list
            // from being indexed.
            AttachmentsListbox.SelectedIndex = 0;
            AttachmentsListbox.Focus();
            if (AttachmentsListbox.SelectedIndex >= 0)
            {
                AttachmentPanelCtrl.DataContext = _attachmentList[AttachmentsListbox.SelectedIndex];
            }
        }

        private void DisableButtons()
        {
            DeleteSelectedBtn.IsEnabled = false;
            CopySelectedBtn.IsEnabled = false;
            CancelBtn.Focus();
        }

        private void ListBoxMouse_DoubleClick(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Lets the window close every time it is asked to.
            e.Cancel = false;
        }


        private void CopySelectedBtn_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog())
            {
                dlg.DefaultExt = "*.*";
                dlg.Filter = "All files (*.*)|*.*";

                var temp = (UserAttachmentInfo)AttachmentsListbox.SelectedValue;

                try
                {
                    // The suggested name is the attachment's original file name, but the copy is
                    // made from the stored file.
                    dlg.FileName = System.IO.Path.GetFileName(temp.SourceFilePath);

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string filePath = dlg.FileName;
                        // Overwrites any file already at the chosen path; copy failures are
                        // reported in the warning box below.
                        File.Copy(temp.DestinationFileFullName, filePath, true);
                    }
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Unable to copy the attachment. {0}", ex.Message);
                    MsgBox mess = new MsgBox(null, msg, "Warning!", UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                    mess.ShowDialog();
                }
            }
        }
    }
}
