// Stand-in for the host's ribbon framework (AdWindows): not the host's code, only what FlowRibbon calls.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Internal.Windows;

namespace Autodesk.Windows
{
    public enum RibbonAutoHideMode
    {
        None,
        AutoHide
    }

    /// <summary>
    /// Settings shared by every ribbon. </summary>
    public static class ComponentManager
    {
        public static bool AreItemsTopJustifiedInVerticalRibbon { get; set; }
    }

    /// <summary>
    /// A ribbon: its tabs, where it is docked and the overrides for its items. </summary>
    public class RibbonControl : Control
    {
        #region Dependency Properties

        public static readonly DependencyProperty AutoHideModeProperty = DependencyProperty.Register(
            nameof(AutoHideMode), typeof(RibbonAutoHideMode), typeof(RibbonControl), new FrameworkPropertyMetadata(default(RibbonAutoHideMode)));

        public static readonly DependencyProperty ShowPanelTitleInHorizontalRibbonProperty = DependencyProperty.Register(
            nameof(ShowPanelTitleInHorizontalRibbon), typeof(bool), typeof(RibbonControl), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ShowPanelTitleInVerticalRibbonProperty = DependencyProperty.Register(
            nameof(ShowPanelTitleInVerticalRibbon), typeof(bool), typeof(RibbonControl), new FrameworkPropertyMetadata(true));

        #endregion

        private RibbonTab mActiveTab;

        public RibbonControl()
        {
            Tabs.CollectionChanged += OnTabsChanged;
        }

        /// <summary>
        /// Raised with the control's context menu when it opens. </summary>
        public event EventHandler<RibbonContextMenuEventArgs> ContextMenuOpened;

        /// <summary>
        /// Raised with the control's context menu when it closes. </summary>
        public event EventHandler<RibbonContextMenuEventArgs> ContextMenuClosed;

        #region Properties

        public RibbonAutoHideMode AutoHideMode
        {
            get { return (RibbonAutoHideMode)GetValue(AutoHideModeProperty); }
            set { SetValue(AutoHideModeProperty, value); }
        }

        public bool ShowPanelTitleInHorizontalRibbon
        {
            get { return (bool)GetValue(ShowPanelTitleInHorizontalRibbonProperty); }
            set { SetValue(ShowPanelTitleInHorizontalRibbonProperty, value); }
        }

        public bool ShowPanelTitleInVerticalRibbon
        {
            get { return (bool)GetValue(ShowPanelTitleInVerticalRibbonProperty); }
            set { SetValue(ShowPanelTitleInVerticalRibbonProperty, value); }
        }

        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();

        /// <summary>
        /// The tab that is shown: the one set, else the first visible tab. </summary>
        public RibbonTab ActiveTab
        {
            get { return mActiveTab ?? Tabs.FirstOrDefault(tab => tab.IsVisible); }
            set { mActiveTab = value; }
        }

        public RibbonDock Dock { get; set; } = RibbonDock.Top;

        /// <summary>
        /// Horizontal when docked at the top, vertical when docked at a side. </summary>
        public Orientation RibbonOrientation => Dock == RibbonDock.Top ? Orientation.Horizontal : Orientation.Vertical;

        /// <summary>
        /// Size for every item, or null for each item's own. </summary>
        public RibbonItemSize? ItemSize { get; set; }

        /// <summary>
        /// Orientation for every item, or null for each item's own. </summary>
        public Orientation? ItemOrientation { get; set; }

        /// <summary>
        /// Whether items show their text, or null for each item's own setting. </summary>
        public bool? NullableIsItemTextVisible { get; set; }

        public bool IsItemTextVisible => NullableIsItemTextVisible ?? true;

        public bool IsMainRibbon { get; set; }

        public IRibbonControlHostWindow HostWindow { get; set; }

        #endregion

        /// <summary>
        /// Lets the ribbon take the height of its content again. </summary>
        public void ResetHeight()
        {
            ClearValue(HeightProperty);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != ContextMenuProperty)
            {
                return;
            }
            if (e.OldValue is ContextMenu oldMenu)
            {
                oldMenu.Opened -= OnContextMenuOpened;
                oldMenu.Closed -= OnContextMenuClosed;
            }
            if (e.NewValue is ContextMenu newMenu)
            {
                newMenu.Opened += OnContextMenuOpened;
                newMenu.Closed += OnContextMenuClosed;
            }
        }

        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ContextMenuOpened?.Invoke(this, new RibbonContextMenuEventArgs((ContextMenu)sender));
        }

        private void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            ContextMenuClosed?.Invoke(this, new RibbonContextMenuEventArgs((ContextMenu)sender));
        }

        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (RibbonTab tab in e.NewItems)
                {
                    tab.Ribbon = this;
                }
            }
        }
    }
}
