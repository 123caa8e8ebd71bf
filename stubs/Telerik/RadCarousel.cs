// Stand-in for Telerik's RadCarousel (Telerik UI for WPF, Telerik.Windows.Controls.Navigation), a
// licensed control that no package registry serves. It declares what the wizard's platform page
// uses, as plain WPF controls rather than a look-alike: the carousel is an ItemsControl whose items
// stand in one horizontal row that scrolls, inside a RadCarouselPanel; clicking an item selects it
// and raises SelectionChanged. The selected item, or the item last brought into view, is the top
// container, and the panel raises TopContainerChanged when that changes. Items do not move, so the
// panel never animates, and the Path it is given is kept but not followed.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public delegate void SelectionChangeEventHandler(object sender, SelectionChangeEventArgs e);

    /// <summary>
    /// The items that left and entered the selection
    /// </summary>
    public class SelectionChangeEventArgs : RoutedEventArgs
    {
        public SelectionChangeEventArgs(RoutedEvent routedEvent, IList removedItems, IList addedItems)
            : base(routedEvent)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    /// <summary>
    /// Shows its items in a row and lets the user select one
    /// </summary>
    public class RadCarousel : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadCarousel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangeEventHandler), typeof(RadCarousel));

        /// <summary>
        /// The item whose container is the top container.
        /// </summary>
        private object _topItem;

        static RadCarousel()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(RadCarousel),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(RadCarouselPanel)))));
        }

        public RadCarousel()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scrollViewer.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            border.AppendChild(scrollViewer);
            Template = new ControlTemplate(typeof(RadCarousel)) { VisualTree = border };
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event SelectionChangeEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// The panel that holds the item containers, or null before the carousel is laid out.
        /// </summary>
        public RadCarouselPanel FindCarouselPanel()
        {
            ApplyTemplate();
            return FindPanel(this);
        }

        /// <summary>
        /// Makes the item's container the top container and scrolls it into view.
        /// </summary>
        public void BringDataItemIntoView(object dataItem)
        {
            _topItem = dataItem;
            UpdateTopContainer();
            var container = ItemContainerGenerator.ContainerFromItem(dataItem) as FrameworkElement;
            if (container != null)
            {
                container.BringIntoView();
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CarouselItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CarouselItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((CarouselItem)element).Item = item;
        }

        /// <summary>
        /// An item that left the list leaves the selection and the top as well.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem != null && !Items.Contains(SelectedItem))
            {
                SelectedItem = null;
            }
            if (_topItem != null && !Items.Contains(_topItem))
            {
                _topItem = null;
            }
            UpdateTopContainer();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var carousel = (RadCarousel)d;
            carousel._topItem = e.NewValue;
            carousel.UpdateTopContainer();

            var removed = e.OldValue == null ? new object[0] : new[] { e.OldValue };
            var added = e.NewValue == null ? new object[0] : new[] { e.NewValue };
            carousel.RaiseEvent(new SelectionChangeEventArgs(SelectionChangedEvent, removed, added));
        }

        /// <summary>
        /// Hands the top item's container to the panel; a container not yet generated is handed
        /// over once the generator has made it.
        /// </summary>
        private void UpdateTopContainer()
        {
            var container = _topItem == null ? null : ItemContainerGenerator.ContainerFromItem(_topItem) as CarouselItem;
            if (_topItem != null && container == null)
            {
                ItemContainerGenerator.StatusChanged -= OnGeneratorStatusChanged;
                ItemContainerGenerator.StatusChanged += OnGeneratorStatusChanged;
                return;
            }
            var panel = FindPanel(this);
            if (panel != null)
            {
                panel.SetTopContainer(container);
            }
        }

        private void OnGeneratorStatusChanged(object sender, System.EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                ItemContainerGenerator.StatusChanged -= OnGeneratorStatusChanged;
                UpdateTopContainer();
            }
        }

        private static RadCarouselPanel FindPanel(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var panel = child as RadCarouselPanel ?? FindPanel(child);
                if (panel != null)
                {
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// Called by a container the user clicked.
        /// </summary>
        internal void OnItemClicked(CarouselItem container)
        {
            SelectedItem = container.Item;
        }
    }

    /// <summary>
    /// The row that holds a carousel's item containers
    /// </summary>
    public class RadCarouselPanel : StackPanel
    {
        public static readonly RoutedEvent TopContainerChangedEvent = EventManager.RegisterRoutedEvent(
            "TopContainerChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(RadCarouselPanel));

        public static readonly RoutedEvent IsAnimatingChangedEvent = EventManager.RegisterRoutedEvent(
            "IsAnimatingChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(RadCarouselPanel));

        public RadCarouselPanel()
        {
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// The path the items would travel along; kept, not followed.
        /// </summary>
        public System.Windows.Shapes.Path Path { get; set; }

        /// <summary>
        /// The container of the selected item, or of the item last brought into view.
        /// </summary>
        public object TopContainer { get; private set; }

        /// <summary>
        /// Always false: the items do not move.
        /// </summary>
        public bool IsAnimating
        {
            get { return false; }
        }

        public event RoutedEventHandler TopContainerChanged
        {
            add { AddHandler(TopContainerChangedEvent, value); }
            remove { RemoveHandler(TopContainerChangedEvent, value); }
        }

        public event RoutedEventHandler IsAnimatingChanged
        {
            add { AddHandler(IsAnimatingChangedEvent, value); }
            remove { RemoveHandler(IsAnimatingChangedEvent, value); }
        }

        internal void SetTopContainer(CarouselItem container)
        {
            if (ReferenceEquals(TopContainer, container))
            {
                return;
            }
            TopContainer = container;
            RaiseEvent(new RoutedEventArgs(TopContainerChangedEvent, this));
        }
    }

    /// <summary>
    /// The container of one carousel item
    /// </summary>
    public class CarouselItem : ContentControl
    {
        /// <summary>
        /// The data item the container shows.
        /// </summary>
        public object Item { get; internal set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var carousel = ItemsControl.ItemsControlFromItemContainer(this) as RadCarousel;
            if (carousel != null)
            {
                carousel.OnItemClicked(this);
            }
        }
    }
}
