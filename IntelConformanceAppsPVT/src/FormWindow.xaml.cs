/*
 * Builds a WPF questionnaire at run time from a stored form definition. Each group gets a header
 * row, and each question gets a row with its label on the left and a text box, drop-down or Browse
 * button on the right. Every answer control is kept in _formControlsList together with its field
 * and question label, and later passes walk that list to grey, highlight, check and save.
 * Window_Loaded lays the form out, applies the dependency greying its current answers imply,
 * highlights a few unanswered questions and records whether every enabled control has input.
 * Saving copies control input into the fields, commits through the forms API and sets
 * DialogResult. InitializeForm must run before the window is shown, because it loads the form and
 * calls InitializeComponent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;
using Intel.PVT.Common;
using Microsoft.Win32;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for FormWindow.xaml
    /// </summary>
    public partial class FormWindow : Window
    {
        /// <summary>
        /// Index of the last grid row added; it starts at -1 so the first AddRow makes row 0
        /// current.
        /// </summary>
        private int _currentRow;
        private const int MIN_QUESTION_TEXTBLOCK_HEIGHT = 20;
        /// <summary>
        /// Every answer control created, in layout order; greying, highlighting, saving and the
        /// completeness check all walk this list.
        /// </summary>
        private readonly List<IFormControl> _formControlsList = new List<IFormControl>();
        /// <summary>
        /// Fields that were empty when greyed out; each was taken off the unanswered count once, so
        /// it must not be counted again or highlighted.
        /// </summary>
        private readonly List<IFormField> _greyedUnansweredFormFields = new List<IFormField>(); 
        /// <summary>
        /// Replaced in InitializeForm by the factory's instance; SaveData commits through whichever
        /// instance is held at that time.
        /// </summary>
        private IFormsApi _db = new BvtFormsApi();
        private IForm _testForm;
        /// <summary>
        /// Last result of HasAllDataBeenEntered; Window_Closing passes it out as DialogResult.
        /// </summary>
        private bool _currentEditingStatus;
        /// <summary>
        /// False after any unsaved edit, and Window_Closing asks to save only while it is false.
        /// Window_Loaded sets it back to true, because building and greying the controls can raise
        /// change events.
        /// </summary>
        private bool _saved;
        /// <summary>
        /// True while the dependency pass writes control values, so the combo box handler ignores
        /// the selection changes those writes raise.
        /// </summary>
        private bool _updatingData;
        /// <summary>
        /// Set in GenerateForm from the fields' empty values and lowered by GreyoutControl;
        /// HighlightUnanswered compares it with the total.
        /// </summary>
        private int _unansweredQuestionsCount;
        private int _totalquestionsCount;
        
        public FormWindow(Window parent)
        {
            // With -1, the first AddRow call places content on row 0.
            _currentRow = -1;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;           			
            // Starts true so that closing before any edit does not prompt to save.
            _saved = true;
        }

        /// <summary>
        /// Loads the named form and then builds the XAML part. Any exception is logged with the
        /// form name through the Enterprise Library logger and is not rethrown. Window_Loaded later
        /// reads _testForm and the named XAML elements, so this call has to come first.
        /// </summary>
        public bool InitializeForm(string formName)
        {
            try
            {
                _db = UVTFormsDBFactory.GetUvtFormsApi(false);
                _testForm = _db.GetFormByName(formName);
                InitializeComponent();
            }
            catch(Exception e)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    string.Concat(
                    "Exception occurred while initializing form : ", formName, "--", e),
                                "ExportPage", 1);
                return false;
            }
            return true;
        }

        #region Private Functions
        /// <summary>
        /// Order matters here. GenerateForm fills _formControlsList and the counts. The greyout
        /// pass then lowers the unanswered count for questions it disables. HighlightUnanswered
        /// uses that reduced count and the greyed list, and the last call stores the completeness
        /// status.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GenerateForm();
            CheckEntireFormForGreyout();
            HighlightUnanswered();
            HasAllDataBeenEntered();
            // Loading and greying may have cleared _saved through change events, so it is reset
            // here; closing an untouched form then asks nothing.
            _saved = true;
            _updatingData = false;
			this.Title = "Intel® Brand Verification Tool";
        }

        /// <summary>
        /// Runs only when five or fewer questions are open, and no more than half of the total.
        /// Example: with 20 questions and 3 unanswered, 3 ≤ 5 and 3 ≤ 10, so those three are
        /// painted. With 3 questions the integer half is 1, so at most one open question qualifies,
        /// and a one-question form is never highlighted.
        /// </summary>
        private void HighlightUnanswered()
        {
            //Only hilight if small number of unanswered compared to total available answers
            if (_unansweredQuestionsCount <= 5 && _unansweredQuestionsCount <= (_totalquestionsCount / 2) &&
                _totalquestionsCount > 1)
            {
                foreach (var group in _testForm.GetGroups())
                {
                    foreach (var field in group.GetFields())
                    {
                        foreach (var control in _formControlsList)
                        {
                            // Matches by field reference; disabled controls and fields that were
                            // empty when greyed are left out.
                            if (control.Field == field && control.IsEnabled && field.GetValue() == String.Empty
                                && !_greyedUnansweredFormFields.Contains(field))
                            {
                                control.QuestionBlock.Background = Brushes.BurlyWood;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Setting InputText on a combo box changes its selection and raises this event again.
        /// Without this guard, a rollback or greying inside RetrieveDependantControls would
        /// re-enter it.
        /// </summary>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingData)
                return;
            _saved = false;
            var formControl = sender as IFormControl;
            if (formControl == null)
                return;

            RetrieveDependantControls(formControl);
        }

        /// <summary>
        /// Text box dependencies are re-evaluated only when focus leaves the box, not on each
        /// keystroke; the preview handlers mark the form unsaved instead.
        /// </summary>
        private void FormAlphaNumericBoxLostFocus(object sender, RoutedEventArgs e)
        {
            var formControl = sender as IFormControl;
            if (formControl == null)
                return;

            RetrieveDependantControls(formControl);
        }

        /// <summary>
        /// Runs the dependency pass for every control that has dependents, so a loaded form starts
        /// with the greying its stored answers imply.
        /// </summary>
        private void CheckEntireFormForGreyout()
        {
            foreach (var control in _formControlsList)
            {
                if (control.Field.Dependents != null && control.Field.Dependents.Count > 0)
                    RetrieveDependantControls(control);
            }
        }

        /// <summary>
        /// Adds f and then, recursively, every field listed under its dependents, so disabling a
        /// question also disables the questions that hang on it. Example: if A disables B and B's
        /// dependents list C, greying from A collects [B, C].
        /// </summary>
        private void PopulateGreyList(List<IFormField> l, IFormField f)
        {
            l.Add(f);
            if (f.Dependents != null && f.Dependents.Count > 0)
            {
                foreach (var ddd in f.Dependents.SelectMany(ff => ff.Fields.Cast<IFormField>()))
                {
                    PopulateGreyList(l, ddd);
                }
            }
        }

        /// <summary>
        /// For each dependency of the changed field, the control's current InputText decides
        /// whether its fields are disabled. Disabled fields and their descendants are collected for
        /// greying. Fields that are not disabled are re-enabled at once and remembered. Greying is
        /// applied only after the user agrees to lose any attachments. On refusal, the input is set
        /// to PreviousInput and the re-enabled fields are greyed again.
        /// </summary>
        private void RetrieveDependantControls(IFormControl formControl)
        {
            var greyFormList = new List<IFormField>();
            var unGreyFormList = new List<IFormField>();

            // this flag is used to prevent seg faults with the combo boxes
            // turn off the _saved flag when updatingdata
            _updatingData = true;
            if (formControl.Field.Dependents != null)
            {
                foreach (var dependency in formControl.Field.Dependents)
                {
                    foreach (var fileld in dependency.Fields)
                    {
                        var field = (IFormField)fileld;
                        if (dependency.IsDisabled(formControl.InputText))
                        {
                            PopulateGreyList(greyFormList, field);
                        }
                        else
                        {
                            // find the controls for the field and grey them out
                            GreyoutControl(field.Label, false);
                            // Remembered so that a refused change can undo this re-enabling.
                            unGreyFormList.Add(field);
                        }
                    }
                }
            }
            
            // before greying out the stuff that is supposed to be disabled
            // need to first confirm that any files the user attached are going
            // to be thrown away.
            if (UnattachFilesFromForm(greyFormList))
            {
                foreach (var field in greyFormList)
                {
                    // GreyoutControl resets each field to its default value, so the answers to
                    // these questions are discarded.
                    GreyoutControl(field.Label, true);
                }
            }
            else
            {
                // rollback
                formControl.InputText = formControl.PreviousInput;
                foreach (var field in unGreyFormList)
                {
                    GreyoutControl(field.Label, true);
                }
            }
            // Cleared so that later user selections count as edits again.
            _updatingData = false;
        }

        /// <summary>
        /// Collects the file fields about to be greyed that hold a real path, meaning not empty and
        /// not the "No File Selected" placeholder compared without case. They are listed with a
        /// running number, such as "1- path" and then "2- path". When any are found, a Yes/No box
        /// asks, and the method returns true only for Yes; a dialog closed without a choice counts
        /// as No. With nothing attached it returns true without a prompt.
        /// </summary>
        private bool UnattachFilesFromForm(IEnumerable<IFormField> greyFormList)
        {
            // get all the controls that are supposed to be grey but has a file attached
            // if this set is not empty, warn the user that changing the answer will unattach
            // the documents
            var filesToUnAttach = String.Empty;
            var fileCount = 1;
            foreach (var field in greyFormList)
            {
                if (IsButton(field) && !(String.IsNullOrEmpty(field.GetValue()) ||
                                          String.Equals(field.GetValue(), "No File Selected",
                                                        StringComparison.OrdinalIgnoreCase)))
                {
                    filesToUnAttach +=
                        string.Concat(fileCount++.ToString(PvtConstants.AppCulture), "- ", field.GetValue(), Environment.NewLine);
                }
            }
            if (!String.IsNullOrEmpty(filesToUnAttach))
            {
                var warning = "The following previously attached file(s) will be unattached by this change in answer:" + Environment.NewLine +
                              filesToUnAttach + Environment.NewLine +
                              "If you proceed, the files will become unattached. Would you like to continue?";
                var dlg = new MsgBox((Window)null, 1, warning, Properties.Resources.Yes, Properties.Resources.No);
                var result = dlg.ShowDialog();
                return result.HasValue && result.Value;
            }
            return true;
        }

        /// <summary>
        /// Controls are matched by label text rather than by field reference, so every control
        /// whose field has this label is changed. Un-greying restores the question colour and
        /// enables the control but leaves the default value that greying wrote.
        /// </summary>
        private void GreyoutControl(String label, bool makeGrey)
        {
            foreach (var control in _formControlsList)
            {
                if (control.Field.Label.Equals(label))
                {
                    if (makeGrey)
                    {
                        // An empty field is listed and counted off only on its first greying, so
                        // repeated passes over the same question keep the unanswered count right.
                        if (!_greyedUnansweredFormFields.Contains(control.Field) && control.Field.GetValue() == String.Empty)
                        {
                            _greyedUnansweredFormFields.Add(control.Field);
                            _unansweredQuestionsCount--;
                        }

                        // The stored answer and the shown input both become the default value, so
                        // greying throws away what was entered.
                        control.Field.SetValue(control.Field.DefaultValue);
                        control.InputText = control.Field.DefaultValue;
                        control.IsEnabled = false;
                        control.QuestionBlock.Foreground = Brushes.Gray;
                    }
                    else
                    {
                        var converter = new BrushConverter();
                        control.QuestionBlock.Foreground =
                            (Brush)converter.ConvertFrom("#0860AB");
                        control.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// This handler looks to prevent irregular characters from being enter into a TextBox.
        /// It is used specifically for "string type" fields.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewStringInput(object sender, TextCompositionEventArgs e)
        {
            _saved = false;
            // Typed text containing any character outside the 7-bit ASCII range is rejected; every
            // keystroke, accepted or not, marks the form unsaved.
            e.Handled = Regex.IsMatch(e.Text, "[^\x00-\x7F]");
        }

        /// <summary>
        /// This handler looks to insure that only numbers (0 through 9) are entered into a field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewIntegerInput(object sender, TextCompositionEventArgs e)
        {
            _saved = false;
            
            // allow only integers values in permittable int field
            e.Handled = !Regex.IsMatch(e.Text, "[0-9]");
        }

        /// <summary>
        /// This handler looks to enforce the number of digits allowed after the decimal point as described by the parent FormField.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewDecimalInput(object sender, TextCompositionEventArgs e)
        {
            _saved = false;
            var sbox = sender as FormTextBox;
            if (sbox == null)
                return;
            // Pattern: an optional minus, up to six integer digits, and an optional point followed
            // by up to Precision decimals. With Precision "2", "-123.45" passes, while "123.456"
            // and "1234567" fail.
            var regexDecimalWithXprecision = "^\\-?\\d{0,6}(\\.\\d{0," + sbox.Precision + "})?$";
            // Tests the text as it would read after the keystroke replaces any selected text. For
            // example, typing "3" at the end of "1.2" gives "1.23", which passes with precision 2.
            var resultString = Regex.Match(sbox.Text.Remove(sbox.SelectionStart, sbox.SelectionLength).Insert(sbox.SelectionStart, e.Text), regexDecimalWithXprecision);

            e.Handled = !resultString.Success;
        }

        private void OnPasteCommand(object sender, DataObjectEventArgs e)
        {
        }

        /// <summary>
        /// Call this before creating each header or question: it adds an auto-height row and
        /// advances _currentRow, and the next controls are placed on that row.
        /// </summary>
        private void AddRow()
        {
            var autoRow = new RowDefinition { Height = GridLength.Auto };
            FormGrid.RowDefinitions.Add(autoRow);
            _currentRow++;
        }

        /// <summary>
        /// Places a fixed-size Browse button in column 1 of the current row. The button is linked
        /// to its field, to the file-name text block it updates and to the question label used for
        /// greying and highlighting.
        /// </summary>
        private void CreateBrowseButton(IFormField field, TextBlock fileSelectionTextBlock, TextBlock qBlock)
        {
            var tt = new ToolTip { Content = "Browse your computer to find a file to attach." };
            var button = new FormButton
                             {
                                 ToolTip = tt,
                                 Content = "Browse",
                                 VerticalAlignment = VerticalAlignment.Top, // FIXED height and width
                                 HorizontalAlignment = HorizontalAlignment.Left,
                                 Margin = new Thickness(0, 0, 0, 4),
                                 Width = 130,
                                 Height = 20
                             };
            button.SetResourceReference(StyleProperty, "ButtonStyle1");
            button.Click += browseButton_Click;
            Grid.SetColumn(button, 1);
            Grid.SetRow(button, _currentRow);
            FormGrid.Children.Add(button);
            button.AttachmentFilename = fileSelectionTextBlock;
            button.Field = field;
            button.QuestionBlock = qBlock;
            // Starts from the stored path, so saving an untouched form writes the same value back.
            button.InputText = field.GetValue();
            _formControlsList.Add(button);
        }

        /// <summary>
        /// Stacks the question label over the file name in column 0, so a file question still takes
        /// one row like the others.
        /// </summary>
        private void CreateSelectedFileTextBlock(TextBlock questionTextBlock, TextBlock fileAttachedTextBlock)
        {
            var sp = new StackPanel { Orientation = Orientation.Vertical };
            sp.Children.Add(questionTextBlock);
            sp.Children.Add(fileAttachedTextBlock);
            sp.Margin = new Thickness(0, 0, 0, 4);
            sp.MinHeight = 20;
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, _currentRow);
            FormGrid.Children.Add(sp);
        }

        /// <summary>
        /// Shows the stored path in black, or the "No File Selected" placeholder in dark grey when
        /// the field is empty.
        /// </summary>
        private TextBlock GenerateFileSelectedTextBlock(IFormField field)
        {
            string text = "No File Selected";
            SolidColorBrush c = Brushes.DarkGray;
            var fieldValue = field.GetValue();
            if (fieldValue != String.Empty)
            {
                text = fieldValue;
                c = Brushes.Black;
            }
            var textBlock = new TextBlock
            {
                Text = text,
                FontSize = 9,
                FontWeight = FontWeights.DemiBold,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 500,
                Foreground = (c)
            };
            var converter = new BrushConverter();
            textBlock.Background = (Brush)converter.ConvertFrom("#F2F2F2");
            return textBlock;
        }

        /// <summary>
        /// Builds the question label and places it in column 0 of the current row; file questions
        /// place their label inside a stack panel instead.
        /// </summary>
        private TextBlock CreateTextBlock(string question)
        {
            var textBlock = GenerateQuestionTextBlock(question);
            textBlock.MinHeight = 20;
            textBlock.Margin = new Thickness(0, 0, 0, 4);
            
            Grid.SetColumn(textBlock, 0);
            Grid.SetRow(textBlock, _currentRow);
            FormGrid.Children.Add(textBlock);

            return textBlock;
        }

        /// <summary>
        /// Returns the label without placing it in the grid. The fixed 500 width with wrapping lets
        /// long questions grow in height, and the auto rows follow.
        /// </summary>
        private TextBlock GenerateQuestionTextBlock(string question)
        {
            var textBlock = new TextBlock
            {
                Text = question,
                FontSize = 11,
                FontWeight = FontWeights.DemiBold,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                TextWrapping = TextWrapping.Wrap,
                Width = 500
            };
            var converter = new BrushConverter();
            textBlock.Background =
                (Brush)converter.ConvertFrom("#F2F2F2");
            var converter2 = new BrushConverter();
            textBlock.Foreground =
                (Brush)converter2.ConvertFrom("#0860AB");
            return textBlock;
        }

        /// <summary>
        /// The field type picks the keystroke filter. Integer fields accept digits, decimal fields
        /// use the precision pattern, and all other fields accept ASCII text.
        /// </summary>
        private void CreateAlphaNumericBox(IFormField f, TextBlock qBlock)
        {
            var formtextbox = new FormTextBox
                                  {
                                      Text = f.GetValue(),
                                      ToolTip = new ToolTip { Content = f.Description },
                                      FontSize = 11,
                                      FontWeight = FontWeights.DemiBold,
                                      Background = Brushes.Beige,
                                      VerticalAlignment = VerticalAlignment.Top, // FIXED height and width
                                      HorizontalAlignment = HorizontalAlignment.Left,
                                      Margin = new Thickness(0, 0, 0, 4),
                                      Width = 130,
                                      Height = 20,
                                      BorderBrush = Brushes.LightGray
                                  };

            DataObject.AddPastingHandler(formtextbox, OnPasteCommand);
            formtextbox.LostFocus += FormAlphaNumericBoxLostFocus;
            
            // Set the type that this TextBox mimics and set up anything that would only be unique to one particular type
            if (f.FieldType == FormFieldType.Integer)
            {
                formtextbox.PreviewTextInput += PreviewIntegerInput;
            }
            else if (f.FieldType == FormFieldType.Decimal)
            {
                formtextbox.PreviewTextInput += PreviewDecimalInput;
                // PreviewDecimalInput and SaveData both read this string, so it must be set for
                // every decimal box.
                formtextbox.Precision = ((DecimalFormField)f).Precision.ToString(PvtConstants.AppCulture);
            }
            else
                formtextbox.PreviewTextInput += PreviewStringInput;

            // A field MaxLength of 0 leaves the text box limit unchanged.
            if (f.MaxLength != 0)
                formtextbox.MaxLength = f.MaxLength;

            Grid.SetColumn(formtextbox, 1);
            Grid.SetRow(formtextbox, _currentRow);
            FormGrid.Children.Add(formtextbox);
            formtextbox.Field = f;
            formtextbox.QuestionBlock = qBlock;
            _formControlsList.Add(formtextbox);
        }

        /// <summary>
        /// Items are added in AllowedValues order, and FormComboBox.InputText relies on that order
        /// when it selects by index.
        /// </summary>
        private void CreateComboBox(IFormField f, TextBlock qBlock)
        {
            var combobox = new FormComboBox
                               {
                                   FontSize = 11,
                                   FontWeight = FontWeights.DemiBold,
                                   Background = Brushes.Beige,
                                   VerticalAlignment = VerticalAlignment.Top, // FIXED height and width
                                   HorizontalAlignment = HorizontalAlignment.Left,
                                     Margin = new Thickness(0, 0, 0, 4),
                                   Width = 130,
                                   Height = 20,
                                   BorderBrush = Brushes.LightGray,
                                   ToolTip =new ToolTip { Content ="Select a value from the dropdown box by clicking the down arrow." }
                               };
            foreach (var listItem in f.AllowedValues)
            {
                var item = new ComboBoxItem { Content = listItem };
                combobox.Items.Add(item);
                if (listItem.Equals(f.GetValue()))
                {
                    // IndexOf returns the first equal entry, so a repeated allowed value selects
                    // its first occurrence.
                    combobox.SelectedIndex = f.AllowedValues.IndexOf(listItem);
                }
            }
            // Hooked up only after the initial selection is set, so filling the box does not run
            // the dependency pass or mark the form unsaved.
            combobox.SelectionChanged += ComboBoxSelectionChanged;
            
            Grid.SetColumn(combobox, 1);
            Grid.SetRow(combobox, _currentRow);
            FormGrid.Children.Add(combobox);

            combobox.Field = f;
            combobox.QuestionBlock = qBlock;
            _formControlsList.Add(combobox);
        }

        /// <summary>
        /// Spans both columns so the group title runs across the label and answer columns.
        /// </summary>
        private void CreateGroupHeader(string title)
        {
            var textBlock = new TextBlock
                                {
                                    Text = title,
                                    FontSize = 12,
                                    FontWeight = FontWeights.Bold,
                                    FontFamily = new FontFamily("Microsoft Sans Serif"),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    Width = 635,
                                    Height = 17,
                                    Foreground = Brushes.Black,
                                    Margin = new Thickness(0, 0, 0, 7)
                                };
            var qHeader = new BrushConverter();
            textBlock.Background =
                (Brush)qHeader.ConvertFrom("#DDF3F9");
            
            Grid.SetColumn(textBlock, 0);
            Grid.SetColumnSpan(textBlock, 2);
            Grid.SetRow(textBlock, _currentRow);
            FormGrid.Children.Add(textBlock);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Opens a single-file dialog filtered by the field's FileFilter. On OK, the path goes to
        /// the shown label, the control and the field, and the form is marked unsaved. Cancelling
        /// changes nothing. Attachments do not run the dependency pass.
        /// </summary>
        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (FormButton)sender;
            var field = (FileAttachmentFormField)button.Field;
            var dlg = new OpenFileDialog
                          {
                              Multiselect = false,
                              Filter = field.FileFilter
                          };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                var filePath = dlg.FileName;
                button.AttachmentFilename.Text = filePath;
                button.InputText = filePath;
                button.AttachmentFilename.Foreground = Brushes.Black;
                button.Field.SetValue(filePath);
                _saved = false;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which offers to save any unsaved edits.
            Close();
        }

        /// <summary>
        /// When edits are unsaved, offers to save them, and Yes runs SaveData. DialogResult then
        /// takes the last completeness result, from load or from the last successful save. The
        /// close itself is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_saved)
            {
                var dlg = new MsgBox((Window)null, 1, "\nWould you like to save the data you have entered?",
                    Properties.Resources.Yes, Properties.Resources.No);
                var result = dlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    SaveData();
                }               
            }
            DialogResult = _currentEditingStatus;
            e.Cancel = false;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Copies every control's input into its field. Button and combo box values are written as
        /// they are. Text fields are cleared first and then set from the text unless it is empty,
        /// ".", or "-". A decimal or ulong field that refuses its value is collected as a bad
        /// input. The forms still named by test info are passed to the API, and the database is
        /// committed. Any exception shows a warning and skips the rest.
        /// </summary>
        private void SaveData()
        {
            try
            {
                var badInputs = new List<IFormField>();
                foreach (var control in _formControlsList)
                {
                    if (control.Field != null)
                    {
                        if (IsButton(control) || IsComboBox(control))
                        {
                            control.Field.SetValue(control.InputText);
                        }
                        else
                        {
                            // null this field and set it based on input
                            // We do this to reset the IntegerField min/max values
                            control.Field.SetValue("");

                            var text = control.InputText;
                            if (control.Field.GetType() == typeof(DecimalFormField) ||
                                    control.Field.GetType() == typeof(UlongFormField))
                            {
                                // Spaces are removed, so "1 234.5" becomes "1234.5".
                                text = control.InputText.Replace(" ", "");
                            }
                            // A lone "." or "-" can remain after the decimal filter as a partial
                            // number; it is saved as empty instead.
                            if (text.Length != 0 && text != "." && text != "-")
                            {
                                var valueChanged = false;
                                if (control.Field.GetType() == typeof(DecimalFormField))
                                {
                                    //set number of decimal places to be saved. fixes non alphnumeric characters entering db
                                    var pre = "{0:F" + ((FormTextBox)((object)control)).Precision.ToString(BvtFormsApi.GetUsEnglishCultureInfo()) + "}";

                                    // Parsed with US English culture, so "." is the decimal
                                    // separator. Text that cannot be parsed throws, and the catch
                                    // shows a warning before anything is committed.
                                    decimal d = Convert.ToDecimal(text, BvtFormsApi.GetUsEnglishCultureInfo());
                                    var result = String.Format(BvtFormsApi.GetUsEnglishCultureInfo(), pre, d);

                                    valueChanged = control.Field.SetValue(result);

                                }
                                else
                                {
                                    valueChanged = control.Field.SetValue(text);
                                }
                                if (control.Field.GetType() == typeof(DecimalFormField) ||
                                    control.Field.GetType() == typeof(UlongFormField))
                                {
                                    // A false result from SetValue is taken as a refused value,
                                    // such as one out of range, and that field is later painted
                                    // Coral.
                                    if (!valueChanged && !(text == ""))
                                        badInputs.Add(control.Field);
                                }
                            }
                        }
                    }
                }

                // Clean up the forms that areno longer needed
                var formsToKeep = new List<string>();
                // Only test entries with a non-empty form name are collected.
                foreach (var testInfo in UBVTTestInfoMgr.GetTestInfoList())
                {
                    if (!string.IsNullOrEmpty(testInfo.FormName))
                        formsToKeep.Add(testInfo.FormName);
                }
                _db.FormsToKeep(formsToKeep);
                _db.CommitDb();
                // Set even when bad inputs were found, so closing afterwards does not prompt
                // again.
                _saved = true;

                // With bad inputs, the window stays open showing the highlights. Otherwise
                // DialogResult takes the completeness result, which also refreshes
                // _currentEditingStatus.
                if (CheckForBadINputs(badInputs))
                    DialogResult = badInputs.Count == 0 && HasAllDataBeenEntered();
            }
            catch (Exception e)
            {
                string warning = string.Format("Unable to save the form data. {0}", e.Message);
                var dlg = new MsgBox((Window)null, warning, "Warning!", UserAlertOptions.Ok, Icons.warning, FontColor.Blue, FontWght.Normal);
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Returns true when the list is empty. Otherwise it warns and returns false. When the
        /// message box returns true, every question background is reset to the default and the bad
        /// fields are painted Coral, which also clears the highlighting from HighlightUnanswered.
        /// </summary>
        private bool CheckForBadINputs(List<IFormField> badInputs)
        {
            var retVal = true;
            if (badInputs.Count > 0)
            {
                retVal = false;
                var warning = String.Format("The value entered for one or more questions is outside the allowed range.\n" +
                                              "Please enter an appropiate value for each highlighted question.\n\n" +
                                              "Move the mouse pointer over an answer field to see the allowed range."
                                              );
                var dlg = new MsgBox((Window)null, warning, "Warning!", UserAlertOptions.Ok, Icons.warning, FontColor.Blue, FontWght.Normal);
                var result = dlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    foreach (var control in _formControlsList)
                    {
                        var converter = new BrushConverter();
                        control.QuestionBlock.Background = (Brush)converter.ConvertFrom("#F2F2F2");
                        
                        // set the offending textboxes w red highlight!
                        foreach (var field in badInputs)
                        {
                            if (control.Field == field)
                                control.QuestionBlock.Background = Brushes.Coral;
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion
        
        /// <summary>
        /// Counts the empty fields across all groups before any control exists, then adds a header
        /// row per group and one row per field. File attachment fields get a label with a file name
        /// and a Browse button. Fields with more than one allowed value get a drop-down, and all
        /// other fields get a text box. _totalquestionsCount includes questions that are greyed
        /// later.
        /// </summary>
        private void GenerateForm()
        {
            FormTitle.Content = _testForm.Label;

            // count the questions that have no answer yet
            _unansweredQuestionsCount = _testForm.GetGroups().SelectMany(g => g.GetFields()).Count(field => field.GetValue() == String.Empty);

            foreach (var group in _testForm.GetGroups())
            {
                // create a new row to contain this header
                AddRow();
                CreateGroupHeader(group.Label);
                
                // create a new row for each question
                foreach (var field in group.GetFields())
                {
                    _totalquestionsCount++;
                    AddRow();
                    if (IsButton(field))
                    {
                        var questionTextBlock = GenerateQuestionTextBlock(field.Label);
                        var fileSelectionTextBlock = GenerateFileSelectedTextBlock(field);
                        CreateSelectedFileTextBlock(questionTextBlock, fileSelectionTextBlock);
                        CreateBrowseButton(field, fileSelectionTextBlock, questionTextBlock);
                    }
                    else
                    {
                        var qBlock = CreateTextBlock(field.Label);
                        if (IsComboBox(field))
                        {
                            CreateComboBox(field, qBlock);
                        }
                        else
                        {
                            CreateAlphaNumericBox(field, qBlock);
                        }
                    }
                }
            }
        }

        private bool HasAllDataBeenEntered()
        {
            // Only enabled controls are checked, so greyed questions never block completion, and
            // an empty list gives true. The result is also stored in _currentEditingStatus.
            return _currentEditingStatus = _formControlsList.Where(fc => fc.IsEnabled).All(fc => fc.HasInput);
        }

        private bool IsComboBox(IFormField field)
        {
            // A field with zero or one allowed value gets a text box instead.
            return field.AllowedValues.Count > 1;
        }

        private bool IsComboBox(IFormControl control)
        {
            // Exact type comparison, so a subclass of FormComboBox would not count.
            return control.GetType() == typeof(FormComboBox);
        }

        private bool IsButton(IFormControl control)
        {
            return control.GetType() == typeof(FormButton);
        }

        private bool IsButton(IFormField field)
        {
            // Exact type comparison; only FileAttachmentFormField fields get the Browse layout.
            return field.GetType() == typeof(FileAttachmentFormField);
        }
    }

    #region controls
    /// <summary>
    /// Text box that carries its field and question label. Precision holds the number of decimal
    /// places as a string, read by PreviewDecimalInput and SaveData.
    /// </summary>
    public class FormTextBox : TextBox, IFormControl
    {
        public string Precision { get; set; }
        public IFormField Field { get; set; }
        public TextBlock QuestionBlock { get; set; }
        private string _previousInput;
        public string PreviousInput
        {
            get { return _previousInput ?? Text; }
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            _previousInput = Text;
            base.OnGotFocus(e);
        }
        public string InputText
        {
            get { return Text; }
            set { Text = value; }
        }
        public bool HasInput
        {
            get { return !String.IsNullOrEmpty(Text); }
        }
        /// <summary>
        /// Writes through the interface go to the WPF IsEnabled property, which disables the box.
        /// </summary>
        bool IFormControl.IsEnabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }
    }

    /// <summary>
    /// Drop-down that carries its field and question label; its input is the content of the
    /// selected item.
    /// </summary>
    public class FormComboBox : ComboBox, IFormControl
    {
        public IFormField Field { get; set; }
        public String PreviousInput
        {
            get { return Text; }
        }
        public string InputText
        {
            get
            {
                // Falls back to Text when nothing is selected.
                var selectedValue = SelectedItem == null ?
                    Text : ((ComboBoxItem)SelectedItem).Content.ToString();
                return selectedValue;
            }
            set 
            { 
                // Selects by position in Field.AllowedValues, which matches the item positions
                // because CreateComboBox adds the items in that order; Field must be set before
                // this is written.
                SelectedIndex = Field.AllowedValues.IndexOf(value); 
            }
        }
        public TextBlock QuestionBlock { get; set; }
        public bool HasInput
        {
            // True when there is a selection, or otherwise non-empty Text.
            get { return !String.IsNullOrEmpty(InputText); }
        }
        bool IFormControl.IsEnabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }
    }
    #endregion
}
