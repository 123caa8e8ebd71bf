/*
 * Lets the user pick a platform Brand from a Telerik carousel, narrowing the list by year through
 * the combo box and by type or auto-detection through the radio buttons. Each filter fills one of
 * three Brand lists, _yearFilterSet, _platformTypeFilterSet or _dataAuto, and that list becomes
 * the carousel's ItemsSource, after which ReArrangeCarousel centers its middle item. Whenever a
 * new slide comes to the top, Carousel_TopContainerChanged updates the info panel, the beta and
 * production notices, the Next step through the main window callback, and the shared EL in
 * UBVTTestInfoMgr.TopSlideEL. Type filters read _yearFilterSet, so the year filter must have run
 * before them. ButtonSelect_Clicked commits _selectedEL and reloads the test info data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Telerik.Windows.Controls;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Conformance;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for CarouselPage.xaml
    /// </summary>
    public partial class CarouselPage
    {
        private readonly MainWindow.MainWindowCallback _mainCallback;
        public ImageBrush _bkgnd;

        /// <summary>
        /// Holds the single Brand found by auto-detection; it is shown when Auto detect is checked.
        /// </summary>
        private List<Brand> _dataAuto;
        /// <summary>
        /// Brands from _yearFilterSet that match the checked type button; cleared and rebuilt on
        /// each type filter.
        /// </summary>
        private List<Brand> _platformTypeFilterSet;
        /// <summary>
        /// Brands for the selected year, or every brand whose Type is not "None" for "Any year". It
        /// is also the default ItemsSource and is cleared and refilled in place, which is why every
        /// reassignment to the carousel goes through null first.
        /// </summary>
        private List<Brand> _yearFilterSet;

        private readonly TestWorker PVTTestWorker;
        private readonly ConformanceEngine _engine;
        private readonly InfoPanel _infoPanelControl;
        /// <summary>
        /// EL of the slide most recently brought to the top or selected; ButtonSelect_Clicked
        /// commits it.
        /// </summary>
        private string _selectedEL;

        private const string THIS_MODULE = "CarouselPage.xaml.cs";

        private int _lastSlideIndex;        // Index of the slide centered before last left or right scroll
        /// <summary>
        /// Combo box index of the last real year chosen; it is restored when the blank entry left
        /// by auto-detection is selected.
        /// </summary>
        private int _lastYearIndex;
        /// <summary>
        /// Set when a filter change starts, so RecordCarouselEvent ignores the slides passed during
        /// the re-centering animation.
        /// </summary>
        private bool _radioButtonClicked = false;
        /// <summary>
        /// Set true in this page only once the question-mark slide has been on top; until then
        /// platform slides do not enable the Next step.
        /// </summary>
        public bool EnableSelectBtn { get; set; }

        /// <summary>
        /// Lets Carousel_Loaded run its one-time setup only on the first load.
        /// </summary>
        private bool _first_load = true;
        private List<string> yearsArray = new List<string>();

        public CarouselPage(ConformanceEngine engine, MainWindow.MainWindowCallback CallbackFunc, InfoPanel infoPanelControl)
        {
            // InitData must run before PopulateYearComboBox, because setting the combo box index
            // there raises ComboBox_SelectionChanged, which fills _yearFilterSet; the
            // question-mark slide is then inserted into that filled list before it becomes the
            // ItemsSource.
            InitializeComponent();
            _bkgnd = (ImageBrush)FindResource("PlatformSelectBkgnd");
            InitData();

            PopulateYearComboBox();

            InsertQuestionMarkSlide();

            CarouselCtrl.ItemsSource = _yearFilterSet;

            _engine = engine;
            PVTTestWorker = new TestWorker(_engine);
            _mainCallback = CallbackFunc;
            _infoPanelControl = infoPanelControl;
            _infoPanelControl.CarouselInfoGrid.Visibility = Visibility.Collapsed;
        }

        private void PopulateYearComboBox()
        {
            // Collects the distinct first four characters of each non-empty Name as a year;
            // nameless brands are skipped. Sorting then reversing puts the newest first, so 2014,
            // 2016, 2015 become 2016, 2015, 2014, followed by "Any year" as the last entry.
            foreach (Brand b in BrandsDataMgr._brandList)
            {
                if ((!string.IsNullOrEmpty(b.Name)) && (!yearsArray.Contains(b.Name.Substring(0, 4))))
                {
                    yearsArray.Add(b.Name.Substring(0, 4));
                }
            }
            yearsArray.Sort();
            yearsArray.Reverse();
            yearsArray.Add("Any year");
            YearSelectionComboBox.ItemsSource = yearsArray;
            // Selecting index 0 raises ComboBox_SelectionChanged, which fills _yearFilterSet for
            // the newest year; the repeated assignment of 0 raises nothing since the index is
            // unchanged.
            YearSelectionComboBox.SelectedIndex = 0;
            _lastYearIndex = YearSelectionComboBox.SelectedIndex = 0;
            // If the newest year has fewer than five brands, the last entry, "Any year", is
            // selected instead, which refills _yearFilterSet with every brand whose Type is not
            // "None".
            if (_yearFilterSet.Count < 5)
            {
                _lastYearIndex = YearSelectionComboBox.SelectedIndex = yearsArray.Count - 1;
            }
        }

        private void InsertQuestionMarkSlide()
        {
            // The slide goes in the middle, rounded up for odd counts: 4 items give index 2, 5
            // items give 2 + 1 = 3.
            int insertIndex = Math.Max(0, _yearFilterSet.Count / 2);
            insertIndex = _yearFilterSet.Count % 2 == 0 ? insertIndex : insertIndex + 1;

            foreach (Brand b in BrandsDataMgr._brandList)
            {
                // Every nameless brand not yet in the list is inserted at that same index, so each
                // later one pushes the earlier ones to the right.
                if (string.IsNullOrEmpty(b.Name) && !_yearFilterSet.Contains(b))
                {
                    _yearFilterSet.Insert(insertIndex, b);
                }
            }
        }

        private void InitData()
        {
            _platformTypeFilterSet = new List<Brand>();
            _yearFilterSet = new List<Brand>();
            _dataAuto = new List<Brand>();
        }

        /// <summary>
        /// Hides the carousel info while another page is shown; Carousel_Loaded shows it again.
        /// </summary>
        private void Carousel_Unloaded(object sender, RoutedEventArgs e)
        {
            _infoPanelControl.CarouselInfoGrid.Visibility = Visibility.Collapsed;
        }

        private void Carousel_Loaded(object sender, RoutedEventArgs e)
        {
            _infoPanelControl.CarouselInfoGrid.Visibility = Visibility.Visible;

            // After loading, FindCarouselPanel is used to set the path the items travel along and
            // to listen for a new top slide.
            var path = CreateLinePath();
            CarouselCtrl.FindCarouselPanel().Path = path;
            CarouselCtrl.FindCarouselPanel().TopContainerChanged += Carousel_TopContainerChanged;

            ReArrangeCarousel();

            if (_first_load)
            {
                _first_load = false;
                // Filter buttons without Content, such as FourthSetBtn in the markup, are hidden.
                if (SecondSetBtn.Content == null)
                    SecondSetBtn.Visibility = Visibility.Collapsed;
                if (ThirdSetBtn.Content == null)
                    ThirdSetBtn.Visibility = Visibility.Collapsed;
                if (FourthSetBtn.Content == null)
                    FourthSetBtn.Visibility = Visibility.Collapsed;

                // When an EL was kept from an earlier visit, the slide whose Platform.EL matches
                // is selected and brought into view, and the Next step is enabled at once.
                if (UBVTTestInfoMgr.TopSlideEL != null)
                {
                    foreach (Brand item in CarouselCtrl.ItemsSource)
                    {
                        if (item.Platform.EL == UBVTTestInfoMgr.TopSlideEL)
                        {
                            CarouselCtrl.SelectedItem = item;
                            CarouselCtrl.BringDataItemIntoView(CarouselCtrl.SelectedItem);
                        }
                    }

                    _mainCallback.Invoke(WizardStepPage.Carousel, MainWindow.UIcallbackOptions.Enable);
                }
                else
                {
                    // Otherwise the carousel is re-centered once any running animation ends; the
                    // direct call covers the case where nothing is animating, in which the handler
                    // re-centers and detaches itself straight away.
                    CarouselCtrl.FindCarouselPanel().IsAnimatingChanged += (Carousel_IsAnimatingChanged);
                    Carousel_IsAnimatingChanged(null, null);
                }
            }
            else
            {
                // This branch reads TopSlideEL without a null check, so it relies on a value set
                // during the first load or by a slide change.
                if (!UBVTTestInfoMgr.TopSlideEL.Equals("00"))
                {
                    _mainCallback.Invoke(WizardStepPage.Carousel, MainWindow.UIcallbackOptions.Enable);
                }
            }
        }

        /// <summary>
        /// Builds a two-point horizontal line, both points at the same y, with a 2-pixel stroke,
        /// stretched to fill the panel; the carousel lays its items along this geometry.
        /// </summary>
        private System.Windows.Shapes.Path CreateLinePath()
        {
            var line = new System.Windows.Shapes.Path();

            var converter = new PathFigureCollectionConverter();
            var figure = converter.ConvertFromString("M30,347 L307.5,347");

            var geometry = new PathGeometry();

            line.Stretch = Stretch.Fill;

            var colorConverter = new BrushConverter();
            line.Stroke = (SolidColorBrush)colorConverter.ConvertFromString("#FF0998f8");
            line.StrokeThickness = 2;

            geometry.Figures = (PathFigureCollection)figure;
            line.Data = geometry;

            return line;
        }

        /// <summary>
        /// Records scroll steps only once EnableSelectBtn is set. A user scroll is logged as
        /// LineRight when the new top index is above _lastSlideIndex and LineLeft otherwise, so 2
        /// to 3 gives LineRight. After a filter change, top indexes are ignored until the middle,
        /// Count / 2, is reached; that index becomes the baseline and _radioButtonClicked is
        /// cleared.
        /// </summary>
        private void RecordCarouselEvent(int curIndex)
        {
            if (EnableSelectBtn)
            {
                if (!_radioButtonClicked)
                    AutomationEventRecorder.CarouselEvent("Button",
                        (curIndex) > _lastSlideIndex ? "LineRight" : "LineLeft");
                else
                {
                    int middleIndex = Math.Max(0, ((List<Brand>)CarouselCtrl.ItemsSource).Count / 2);
                    if (curIndex != middleIndex)
                        return;
                }
                _lastSlideIndex = curIndex;
                _radioButtonClicked = false;
            }
        }

        /// <summary>
        /// Runs whenever a new slide becomes the top item; it is the main place where page state
        /// follows the carousel.
        /// </summary>
        private void Carousel_TopContainerChanged(object sender, RoutedEventArgs e)
        {
            var container = (CarouselItem)CarouselCtrl.FindCarouselPanel().TopContainer;
            if (container != null)
            {
                var slideData = (Brand)container.Item;

                // If recording, record scrolling event
                if (AutomationEventRecorder.IsRecording)
                    RecordCarouselEvent(((List<Brand>)CarouselCtrl.ItemsSource).IndexOf(slideData));

                PlatformName.Text = slideData.Technology;
                // A Type of "None" marks the question-mark slide: Next is disabled, help is shown,
                // production mode is turned off, and EnableSelectBtn is set so later platform
                // slides may enable Next.
                if (slideData.Type == "None")
                {
                    _mainCallback.Invoke(WizardStepPage.Carousel, MainWindow.UIcallbackOptions.Disable);
                    BetaNotice.Visibility = Visibility.Collapsed;
                    ProductionWarning.Visibility = Visibility.Collapsed;
                    _infoPanelControl.CtlGrid.Visibility = Visibility.Collapsed;
                    _infoPanelControl.HelpGrid.Visibility = Visibility.Visible;
                    EnableSelectBtn = true;
                    UBVTTestInfoMgr.TopSlideEL = slideData.Platforms[0].EL;
                    _lastSlideIndex = ((List<Brand>)CarouselCtrl.ItemsSource).IndexOf(slideData);
                    ConformanceEngine.ProductionEnabled = false;
                }
                else
                {
                    // Non-production platforms show both the beta notice and the production
                    // warning, and the static ConformanceEngine.ProductionEnabled follows the
                    // slide's platform.
                    BetaNotice.Visibility = slideData.Platform.ProductionEnabled ? Visibility.Hidden : Visibility.Visible;
                    ProductionWarning.Visibility = slideData.Platform.ProductionEnabled
                                                       ? Visibility.Hidden
                                                       : Visibility.Visible;
                    if (EnableSelectBtn)
                        _mainCallback.Invoke(WizardStepPage.Carousel, MainWindow.UIcallbackOptions.Enable);
                    _infoPanelControl.CtlGrid.Visibility = Visibility.Visible;
                    _infoPanelControl.HelpGrid.Visibility = Visibility.Collapsed;
                    _infoPanelControl.SelectedPlatform.Text = slideData.Platforms[0].Name;
                    // Source is cleared first, so the help panel is assigned afresh even when the
                    // new URI equals the old one.
                    _infoPanelControl.CarouselHelpPanel.Source = null;
                    _infoPanelControl.CarouselHelpPanel.Source = new Uri(App.FullResourcePath + slideData.Platforms[0].InfoFile);
                    // _selectedEL and TopSlideEL always take Platforms[0].EL, while the notices
                    // and ProductionEnabled read slideData.Platform.
                    _selectedEL = slideData.Platforms[0].EL;
                    UBVTTestInfoMgr.TopSlideEL = _selectedEL;
                    _infoPanelControl.PDFLink.DataContext = slideData.Platforms[0];
                    ConformanceEngine.ProductionEnabled = slideData.Platform.ProductionEnabled;
                }
            }
        }

        /// <summary>
        /// Handles direct selection, such as clicking a slide; events raised before the control is
        /// loaded, or with nothing added, are ignored.
        /// </summary>
        private void CarouselCtrl_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (!CarouselCtrl.IsLoaded)
                return;
            if (e.AddedItems.Count == 0)
                return;

            var slideData = (Brand)e.AddedItems[0];
            PlatformName.Text = slideData.Technology;
            _selectedEL = slideData.Platforms[0].EL;
            UBVTTestInfoMgr.TopSlideEL = _selectedEL;
            // Refresh, from ExtensionMethods below, makes the dispatcher process pending rendering
            // before returning.
            CarouselCtrl.Refresh();
        }

        # region Filter controls

        /// <summary>
        /// Swaps the carousel's ItemsSource for the chosen filter. Each branch sets ItemsSource to
        /// null before the new list, because the same list instance may be reassigned after being
        /// changed in place. Failures go through DisplayMsg, which falls back to _yearFilterSet.
        /// </summary>
        internal void ChangeDataset(DataSets dataSet)
        {
            string autoType = "";

            switch (dataSet)
            {
                case DataSets.All:
                    try
                    {
                        CarouselCtrl.ItemsSource = null;
                        // An empty year set falls back to the full BrandsDataMgr._brandList.
                        CarouselCtrl.ItemsSource = _yearFilterSet.Count == 0 ? BrandsDataMgr._brandList : _yearFilterSet;
                    }
                    catch (Exception exception)
                    {
                        DisplayMsg(exception.Message);
                    }
                    break;


                case DataSets.AutoDetect:
                    try
                    {
                        // AutoDetect fills autoType with a config name, which UpdateAutoData
                        // matches against each platform's ConfigFile.
                        if (PVTTestWorker.AutoDetect(ref autoType))
                        {
                            if (UpdateAutoData(autoType))
                            {
                                CarouselCtrl.ItemsSource = null;
                                CarouselCtrl.ItemsSource = _dataAuto;
                                // A blank entry is appended, selected and removed again.
                                // ComboBox_SelectionChanged ignores the empty year, so the
                                // auto-detected list stays, and FilterRadioButton_Checked later
                                // restores _lastYearIndex when it sees the blank selection.
                                yearsArray.Add("");
                                YearSelectionComboBox.SelectedIndex = yearsArray.Count - 1;
                                yearsArray.Remove("");
                            }
                            else
                            {
                                DisplayMsg(Properties.Resources.ErrorAutoDetectConfigMatch);
                            }
                        }
                        else
                        {
                            DisplayMsg(Properties.Resources.ErrorAutoDetectFail);
                        }
                    }
                    catch (Exception exception)
                    {
                        DisplayMsg(exception.Message);
                    }
                    break;

                default:
                    // The numeric value of dataSet minus one indexes BrandsDataMgr._pTypes, so the
                    // type sets must map onto that array in order.
                    string curType = BrandsDataMgr._pTypes[(int)dataSet - 1];
                    _platformTypeFilterSet.Clear();

                    foreach (var brandItem in _yearFilterSet)
                    {
                        // Only brands in the current year set are searched; a brand matches on its
                        // DataSetType, or when its Type contains the type string.
                        if (brandItem.DataSetType == dataSet ||
                            brandItem.Type.Contains(curType))
                        {
                            _platformTypeFilterSet.Add(brandItem);
                        }
                    }
                    if (_platformTypeFilterSet.Count == 0)
                    {
                        DisplayMsg(Properties.Resources.ErrorNoSuchItem);
                        // Returning here leaves ItemsSource as DisplayMsg reset it.
                        return;
                    }
                    CarouselCtrl.ItemsSource = null;
                    CarouselCtrl.ItemsSource = _platformTypeFilterSet;
                    break;
            }
        }

        /// <summary>
        /// Shows msg modally, then resets to the All filter and the year set. When ShowAllBtn was
        /// not already checked, checking it raises FilterRadioButton_Checked, so the All filter may
        /// also be applied through ProcessRadioButtonChecked.
        /// </summary>
        private void DisplayMsg(string msg)
        {
            Cursor = Cursors.Arrow;
            var msgBox = new MsgBox(null, MsgBoxButton.OK, msg, Properties.Resources.OK);
            msgBox.ShowDialog();

            ShowAllBtn.IsChecked = true;
            CarouselCtrl.ItemsSource = null;
            CarouselCtrl.ItemsSource = _yearFilterSet;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Finds the first platform whose ConfigFile equals detectedConfig plus ".xml", ignoring
        /// case, so "abc" matches "ABC.xml". Its brand becomes the only entry in _dataAuto, the
        /// matched platform becomes BrandsDataMgr.selectedPlatform, and the EL of that brand's
        /// first platform becomes the selection. Returns false, with _dataAuto empty, when nothing
        /// matches.
        /// </summary>
        private bool UpdateAutoData(string detectedConfig)
        {
            _dataAuto.Clear();
            foreach (Brand b in BrandsDataMgr._brandList)
            {
                foreach (Platform p in b.Platforms)
                {
                    if (string.Compare(p.ConfigFile.ToLower(), detectedConfig.ToLower() + ".xml", StringComparison.Ordinal) == 0)
                    {
                        _dataAuto.Add(b);
                        BrandsDataMgr.selectedPlatform = p;
                        _selectedEL = b.Platforms[0].EL;
                        UBVTTestInfoMgr.TopSlideEL = _selectedEL;
                        return true;
                    }                        
                }
            }
            return false;
        }

        private object GetQuestionMarkSlide()
        {
            foreach (Brand b in _yearFilterSet)
            {
                if (string.IsNullOrEmpty(b.Name))
                    return b;
            }
            return _yearFilterSet[_yearFilterSet.Count / 2];
        }

        #endregion

        #region Events

        /// <summary>
        /// Restoring the index raises ComboBox_SelectionChanged, which runs
        /// ProcessRadioButtonChecked itself, so returning avoids filtering twice.
        /// </summary>
        private void FilterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Prevent blank selection.
            if (YearSelectionComboBox.SelectedItem != null && YearSelectionComboBox.SelectedItem.ToString().Equals(""))
            {
                YearSelectionComboBox.SelectedIndex = _lastYearIndex;
                return;
            }

            ProcessRadioButtonChecked();
        }

        /// <summary>
        /// Applies the checked filter only once the page is loaded, so the year changes made in the
        /// constructor only fill _yearFilterSet. The radio buttons stay disabled until
        /// Carousel_IsAnimatingChanged sees the carousel stop moving, re-centers it and detaches
        /// itself.
        /// </summary>
        private void ProcessRadioButtonChecked()
        {
            if (this.IsLoaded)
            {
                _radioButtonClicked = true;
                EnableRadioButtons(false);
                Cursor = Cursors.Wait;

                if (ShowAllBtn.IsChecked == true)
                    ChangeDataset(DataSets.All);
                else if (FirstSetBtn.IsChecked == true)
                    ChangeDataset(DataSets.FirstSet);
                else if (SecondSetBtn.IsChecked == true)
                    ChangeDataset(DataSets.SecondSet);
                else if (ThirdSetBtn.IsChecked == true)
                    ChangeDataset(DataSets.ThirdSet);
                else if (FourthSetBtn.IsChecked == true)
                    ChangeDataset(DataSets.FourthSet);
                else if (AutoDetectBtn.IsChecked == true)
                    ChangeDataset(DataSets.AutoDetect);

                CarouselCtrl.FindCarouselPanel().IsAnimatingChanged += (Carousel_IsAnimatingChanged);
                ReArrangeCarousel();
                Cursor = Cursors.Arrow;
            }
        }

        private void EnableRadioButtons(bool enableFlag)
        {
            ShowAllBtn.IsEnabled = enableFlag;
            FirstSetBtn.IsEnabled = enableFlag;
            SecondSetBtn.IsEnabled = enableFlag;
            ThirdSetBtn.IsEnabled = enableFlag;
            AutoDetectBtn.IsEnabled = enableFlag;

        }

        /// <summary>
        /// Commits _selectedEL when it differs from the current platform, and returns whether the
        /// wizard may go on. An unchanged platform returns true without work; a missing test list
        /// info file, or any exception, shows an error and returns false.
        /// </summary>
        public bool ButtonSelect_Clicked()
        {
            try
            {
                if (UBVTTestInfoMgr.IsPlatformChanged(_selectedEL))
                {
                    string checkFile = App.FullResourcePath + BrandsDataMgr._brandList[BrandsDataMgr.SelectedBrandIndex(_selectedEL)].Platforms[0].TestListInfo;

                    //enable next button only if testlist effo info file exists
                    if (File.Exists(checkFile))
                    {
                        if (BrandsDataMgr.SetSelectedBrand(_selectedEL))
                        {
                            UBVTTestInfoMgr.TopSlideEL = _selectedEL;
                            UBVTTestInfoMgr._tl.EL = _selectedEL;
                        }
                        UBVTTestInfoMgr.CleanProgramData();
                        UBVTTestInfoMgr.ReadTestInfoData();

                        // The selection is set again after program data is cleaned and test info
                        // is re-read, so TopSlideEL and _tl.EL hold _selectedEL after those calls.
                        if (BrandsDataMgr.SetSelectedBrand(_selectedEL))
                        {
                            UBVTTestInfoMgr.TopSlideEL = _selectedEL;
                            UBVTTestInfoMgr._tl.EL = _selectedEL;
                        }
                        Logger.Write(string.Format("Selected EL: {0}", _selectedEL), THIS_MODULE, 1);
                    }
                    else
                    {
                        MsgBox msgBox = new MsgBox(null, "\nTest list info file is missing for this platform. Filename: " + checkFile, "Error:",
                            UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                        msgBox.ShowDialog();
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                MsgBox msgBox = new MsgBox(null, "Exception after selecting platform. " + exception.Message, "Error:",
                    UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                msgBox.ShowDialog();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the slide to center: Count / 2, except that four items give index 1. For example,
        /// 5 items give 2, 3 give 1, and 1 gives 0. The list must not be empty.
        /// </summary>
        private object GetMidDataItem(List<Brand> brandArray)
        {
            int middleIndex = Math.Max(0, brandArray.Count / 2);
            if (brandArray.Count == 4)
                middleIndex--;
            return brandArray[middleIndex];
        }

        /// <summary>
        /// ItemsSource must be a List&lt;Brand&gt; here, which every branch of ChangeDataset and
        /// DisplayMsg keeps.
        /// </summary>
        private void ReArrangeCarousel()
        {
            CarouselCtrl.SelectedItem = GetMidDataItem((List<Brand>)CarouselCtrl.ItemsSource);
            CarouselCtrl.BringDataItemIntoView(CarouselCtrl.SelectedItem);
        }

        /// <summary>
        /// Once the carousel stops moving, it is re-centered, the handler detaches itself so it
        /// runs once per filter change, and the radio buttons are enabled again.
        /// </summary>
        private void Carousel_IsAnimatingChanged(object sender, RoutedEventArgs e)
        {
            if (!CarouselCtrl.FindCarouselPanel().IsAnimating)
            {
                ReArrangeCarousel();
                CarouselCtrl.FindCarouselPanel().IsAnimatingChanged -= (Carousel_IsAnimatingChanged);
                EnableRadioButtons(true);
            }
        }

        /// <summary>
        /// Refills _yearFilterSet from the full brand list for the chosen year, then reapplies the
        /// type filter. "Any year" takes every brand whose Type is not "None"; a year takes the
        /// brands whose Name contains it. An empty selection, the blank left by auto-detection, is
        /// ignored.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_yearFilterSet != null)
            {
                var combo = sender as ComboBox;
                if (combo != null)
                {
                    string selectYear = combo.SelectedItem.ToString();
                    if (!string.IsNullOrEmpty(selectYear))
                    {
                        _lastYearIndex = combo.SelectedIndex;
                        _yearFilterSet.Clear();
                        foreach (Brand brand in BrandsDataMgr._brandList)
                        {
                            if (selectYear == "Any year" && brand.Type != "None")
                            {
                                _yearFilterSet.Add(brand);
                            }
                            else if (brand.Name.Contains(selectYear))
                            {
                                _yearFilterSet.Add(brand);
                            }
                        }
                        // Auto-detection does not use the year, so a year change switches back to
                        // All.
                        if (AutoDetectBtn.IsChecked == true)
                        {
                            AutoDetectBtn.IsChecked = false;
                            ShowAllBtn.IsChecked = true;
                        }
                        ProcessRadioButtonChecked();
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Refresh makes a synchronous Invoke of an empty delegate at Render priority, so it returns
    /// only after the dispatcher has worked through pending operations of that priority and above,
    /// including rendering.
    /// </summary>
    public static class ExtensionMethods
    {
        private static readonly Action EmptyDelegate = delegate { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
