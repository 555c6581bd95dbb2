/*
 * These WPF menu items extend the flow ribbon's right-click menu. On the first successful load
 * they are taken out of the "RibbonContextMenu" resource menu and cached in a static array.
 * Install then moves them into whichever ContextMenu is about to open, removing them from the
 * previous one. Install also records the clicked ribbon item and panel in static fields and
 * refreshes every item through the recursive UpdateUI. Each subclass's OnUpdateUI uses that state
 * to set visibility or check marks, and its Execute, fired by Click, acts on the same state and
 * usually reflows the panel afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using Autodesk.Windows;

namespace Autodesk.Ribbon.FlowRibbon
{
    /// <summary>
    /// Base class for ribbon context menu items. It ensures that at most one decendent of this class
    /// is installed as a context menu. This avoids a common bug where a single control is used
    /// concurrently inside two different context menus. More information can be found here
    /// http://stackoverflow.com/a/2951545.
    /// </summary>
    public class FlowRibbonContextMenuItem : MenuItem
    {
        /// <summary>
        /// Dynamically load the menu items
        /// </summary>
        /// <returns>True if the menu is successfully loaded.</returns>
        private static bool Load()
        {
            // Loading happens only once: after a successful load the cached array is reused, while
            // a missing resource leaves it null so a later call tries again.
            if (mMenuItems == null)
            {
                Menu menuResource = Module.MenuResource("RibbonContextMenu");
                if (menuResource != null)
                {
                    // The items are copied into an array before the Clear below, because a WPF
                    // element can sit in only one items collection; clearing the resource frees
                    // each item for insertion into a ContextMenu.
                    mMenuItems = new Object[menuResource.Items.Count];
                    int index = 0;
                    foreach (Object menuItem in menuResource.Items)
                    {
                        mMenuItems[index++] = menuItem;
                    }
                    // From here on the static array is the only holder of these items until
                    // Install adds them to a target menu.
                    menuResource.Items.Clear();
                }
             }
    
            return mMenuItems != null;
        }
      
        /// <summary>
        /// If necessary uninstall the last installed context menu and always install the context
        /// menu for the target.
        /// </summary>
        /// <param name="target">The context menu where we wish to host the menu items.</param>
        public static void Install(ContextMenu target, RibbonItem itemClicked, RibbonPanel panelClicked)
        {
            // The clicked item and panel are stored before the early return, so OnUpdateUI and
            // Execute see the current right-click even when the same menu is reopened.
            mClickedItem = itemClicked;
            mClickedPanel = panelClicked;

            // This is a reference comparison: the same ContextMenu instance already holds the
            // items, so only their state needs refreshing.
            if (mLastInstalledContextMenu == target)
            {
                // We already have this context menu installed.
                UpdateUI(mMenuItems);
                return;
            }

            // If loading fails nothing is installed, and mLastInstalledContextMenu keeps its old
            // value.
            if (Load()) 
            {
                if (mLastInstalledContextMenu != null)
                {
                    // The items must leave the old menu before they are inserted into the new one,
                    // because an element that still has a parent in another items control cannot
                    // be added again.
                    Uninstall(mLastInstalledContextMenu, mMenuItems);
                    mLastInstalledContextMenu = null;
                }

                Install(target, mMenuItems);
                UpdateUI(mMenuItems);
                // This is set only after a successful install, so the next call with the same
                // target takes the fast path above.
                mLastInstalledContextMenu = target;
            }
        }

        /// <summary>
        /// Install the flow ribbon context menu items directly to the target context menu.
        /// </summary>
        /// <param name="target">The context menu where we wish to host the menu items.</param>
        /// <param name="menuItems">The set of flow ribbon context menu items</param>
        protected static void Install(ContextMenu target, Object[] menuItems)
        {
            if (menuItems == null)
            {
                return;
            }

            // Unplaced items go at the top in array order. Example: array [A, B with InsertAfter
            // "X", C] and target [P, X, Q]. A goes in at 0, giving [A,P,X,Q] and index 1. B finds
            // X at 2 and is inserted at 3, giving [A,P,X,B,Q] and index 4. C then lands at 4,
            // right after B.
            int insertionIndex = 0;
            foreach (Object menu in menuItems)
            {
                FlowRibbonContextMenuItem menuItem = menu as FlowRibbonContextMenuItem;
                if (menuItem == null)
                {
                    // Entries that are not flow ribbon items, such as separators, take the running
                    // position.
                    target.Items.Insert(insertionIndex++, menu);
                }
                else
                {
                    if (!string.IsNullOrEmpty(menuItem.InsertAfter))
                    {
                        // When no item matches, the index is -1 and the item keeps the current
                        // running position.
                        int index = FindMenuItemUsingCommandParameter(target.Items, menuItem.InsertAfter);
                        if (index >= 0)
                        {
                            insertionIndex = index + 1;
                        }
                    }
                    // The running index advances so that the items that follow stay after this
                    // one.
                    target.Items.Insert(insertionIndex++, menu);
                }
            }
        }

        /// <summary>
        /// Uninstall the flow ribbon context menu items directly from the target context menu.
        /// </summary>
        /// <param name="target">The context menu where we wish to uninstall the ribbon menu items from.</param>
        protected static void Uninstall(ContextMenu target, Object[] menuItems)
        {
            if (menuItems == null)
            {
                return;
            }

            foreach (Object menu in menuItems)
            {
                target.Items.Remove(menu);
            }
        }

        /// <summary>
        /// Update the ui of all installed context menu items.
        /// </summary>
        private static void UpdateUI(Object[] menuItems)
        {
            if (menuItems == null)
            {
                return;
            }

            // Only flow ribbon items are refreshed here, and each refresh also walks that item's
            // submenu.
            foreach (Object menu in menuItems)
            {
                FlowRibbonContextMenuItem menuItem = menu as FlowRibbonContextMenuItem;
                if (menuItem != null)
                {
                    menuItem.UpdateUI();
                }
            }
        }
        
        /// <summary>
        /// Returns the position of the first MenuItem whose CommandParameter text equals the given
        /// string, or -1 if there is none. Entries that are not MenuItems still count, so the
        /// result is a valid index into the target's Items.
        /// </summary>
        private static int FindMenuItemUsingCommandParameter(ItemCollection itemCollection, string commandParameter)
        {
            int index = 0;
            foreach (Object menuObject in itemCollection)
            {
                MenuItem menuItem = menuObject as MenuItem;
                // The == comparison is exact and case-sensitive, on the ToString form of the
                // parameter.
                if (menuItem != null && menuItem.CommandParameter != null && commandParameter == menuItem.CommandParameter.ToString())
                {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        /// <summary>
        /// Searches only the cached top-level items, loading them if needed, and returns null when
        /// the load fails or no match exists; submenus are not searched.
        /// </summary>
        public static MenuItem GetRibbonAppearanceMenuItem()
        {
            if (Load())
            {
                foreach (Object menuObject in mMenuItems)
                {
                    MenuItem menuItem = menuObject as MenuItem;
                    // Object.Equals is true only when CommandParameter is a string with exactly
                    // this text.
                    if (menuItem != null && "RibbonAppearance".Equals(menuItem.CommandParameter))
                    {
                        return menuItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Create new context menu
        /// </summary>
        public FlowRibbonContextMenuItem()
        {
            // Each instance wires its own Click to Execute, so subclasses only override Execute.
            Click += this.OnClick;
        }

        /// <summary>
        /// Allows you to specify the exact insert location for the registered context menu items
        /// </summary>
        public String InsertAfter {
            // The value is matched against the CommandParameter of items already in the target
            // menu when Install places this item.
            get { return mInsertAfter; }
            set { mInsertAfter = value;  }
        }

        /// <summary>
        /// Override this function to check if you want to enable or disable the
        /// associated item.
        /// </summary>
        protected virtual void OnUpdateUI()
        {
        }

        /// <summary>
        /// Override this function to execute your menu item specific task.
        /// </summary>
        protected virtual void Execute()
        {
        }

        /// <summary>
        /// Recursively update all sub menu items of this menu item.
        /// </summary>
        private void UpdateUI()
        {
            // Updates run parent first, then children, so a parent's own state is set before its
            // submenu's.
            this.OnUpdateUI();
            if (this.Items != null)
            {
                foreach (Object item in this.Items)
                {
                    FlowRibbonContextMenuItem menuItem = item as FlowRibbonContextMenuItem;
                    if (menuItem != null)
                    {
                        menuItem.UpdateUI();
                    }
                }
            }
        }

        /// <summary>
        /// Execute the action associated with teh menu item when its clicked.
        /// </summary>
        private void OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Execute();
        }
        
        /// <summary>
        /// These static fields are shared by all items and overwritten by each Install call, so
        /// they describe only the latest right-click.
        /// </summary>
        protected static RibbonItem mClickedItem = null;
        protected static RibbonPanel mClickedPanel = null;
        private string mInsertAfter = null;
        /// <summary>
        /// Null until the first successful Load, after which the same instances are reused for
        /// every menu.
        /// </summary>
        private static Object[] mMenuItems = null;
        /// <summary>
        /// Tracks the ContextMenu that currently owns the cached items, so they can be removed from
        /// it before moving.
        /// </summary>
        private static ContextMenu mLastInstalledContextMenu = null;
    }

    /// <summary>
    /// Acts like a radio option: it is checked when its appearance equals the ribbon's current one,
    /// and clicking it applies that appearance.
    /// </summary>
    public class FlowRibbonAppearanceContextMenuItem : FlowRibbonContextMenuItem
    {
        public RibbonAppearance RibbonAppearance {
            get { return mHostedAppearance; }
            set { mHostedAppearance = value; }
        }

        protected override void OnUpdateUI()
        {
            this.IsChecked = mHostedAppearance == FlowRibbonControl.GetRibbonAppearance();
        }

        protected override void Execute()
        {
            FlowRibbonControl.SetRibbonAppearance(mHostedAppearance);
        }
        RibbonAppearance mHostedAppearance;
    };

    public class FlowRibbonMoveContextMenuItem : FlowRibbonContextMenuItem
    {
        public bool ForMainItems {
            get { return mForMainItems; }
            set { mForMainItems = value; }
        }

        public bool ForExpandedItems {
            get { return mForExpandedItems; }
            set { mForExpandedItems = value; }
        }

        /// <summary>
        /// Shows the item only when the clicked item's location matches this instance's role: main
        /// panel or slideout (mForMainItems), and standalone or under an expandable parent
        /// (mForExpandedItems).
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (mClickedItem == null || mClickedPanel == null || mClickedItem is RibbonSeparator)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // mRibbonItem is computed here and read by Execute, so Execute depends on OnUpdateUI
            // having run for the current click, which Install ensures.
            mRibbonItem = mClickedItem;
            
            FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
            // Ensure that the menu's target item is actually in the collection its supposed to be.
            if (panelSource != null)
            {
                // If the clicked item lives inside a gallery in the panel, the target is replaced
                // by that gallery.
                CoerceMenuTargetItem(ref mRibbonItem, panelSource.Items);
            }
            
            IFlowRibbonExpandableParent parentOfItem;
            bool itemInSlideout;
            bool itemInMainPanel = ItemInMainPanel(out parentOfItem, out itemInSlideout);
            // When the item sits under an expandable parent, the parent's hosted item becomes the
            // target, so the move applies to the whole group.
            if (parentOfItem != null)
            {
                mRibbonItem = parentOfItem.FlowItem.HostedRibbonItem;
            }

            // Example: the item is in the slideout, so itemInMainPanel is false, and it has no
            // parent. With mForMainItems false and mForExpandedItems false, false==false holds and
            // true!=false holds, so the item is visible.
            this.Visibility = itemInMainPanel == mForMainItems && (parentOfItem == null) != mForExpandedItems ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        protected override void Execute()
        {
            if (mClickedPanel != null && mRibbonItem != null)
            {
                FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
                if (panelSource != null)
                {
                    // Items shown for the main panel move to the slideout, and the others move
                    // back. The panel is reflowed only when the source reports that something
                    // moved.
                    if ((mForMainItems ? panelSource.MoveToSlideout(mRibbonItem) : panelSource.MoveFromSlidout(mRibbonItem)))
                    {
                        FlowRibbonControl ribbon = (FlowRibbonControl)mClickedPanel.RibbonControl;
                        ribbon.ReflowPanel(mClickedPanel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the panel source is unavailable, leaving parentOfItem null and
        /// itemInSlideout false.
        /// </summary>
        private bool ItemInMainPanel(out IFlowRibbonExpandableParent parentOfItem, out bool itemInSlideout)
        {
            parentOfItem = null;
            itemInSlideout = false;
            if (mRibbonItem != null && mClickedPanel != null)
            {
                FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
                if (panelSource != null)
                {
                    return panelSource.IsItemInMainPanel(mRibbonItem, out parentOfItem, out itemInSlideout);
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the collection and, through recursion, nested RibbonRowPanels. It returns true
        /// on a direct match, or on a gallery containing the target, in which case the target is
        /// changed to that gallery. Gallery contents are checked one level deep only.
        /// </summary>
        private bool CoerceMenuTargetItem(ref RibbonItem targetItem, RibbonItemCollection collection)
        {
            if (targetItem == null || collection == null)
            {
                return false;
            }

            foreach (RibbonItem item in collection)
            {
                if (item == targetItem)
                {
                    return true;
                }

                FlowRibbonGallery gallery = item as FlowRibbonGallery;
                if (gallery != null)
                {
                    // The collected item can become a place holder for multiple gallery arrows.
                    if (gallery.Items.Contains(targetItem))
                    {
                        targetItem = gallery;
                        return true;
                    }
                }
                RibbonRowPanel panel = item as RibbonRowPanel;
                if (panel != null)
                {
                    if (CoerceMenuTargetItem(ref targetItem, panel.Items))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        // Determines if we are addressing the main or slideout panel.
        private bool mForMainItems = true;
        /// <summary>
        /// Defaults to false, meaning the item addresses entries that are not under an expandable
        /// parent.
        /// </summary>
        private bool mForExpandedItems;
        RibbonItem mRibbonItem;
    };

    public class FlowRibbonGroupContextMenuItem : FlowRibbonContextMenuItem
    {
        public bool ForGroupItems {
            get { return mForGroupItems; }
            set { mForGroupItems = value; }
        }

        /// <summary>
        /// Covers two roles chosen by mForGroupItems. The expand option shows on an expandable
        /// parent whose flyout is closed and can open. The collapse option shows on an item that
        /// reports IsExpandedItem.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (mClickedItem == null)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // An item implementing both interfaces is treated as an expandable parent, because
            // this test comes first.
            if (mClickedItem is IFlowRibbonExpandableParent)
            {
                // An expandable item is being right clicked
                //      ensures that group context menu options are only avaiable when the target's flyout is not
                // already expanded and that the target does actually have expandable items.
                if (mForGroupItems)
                {
                    bool isExpanded = ((IFlowRibbonExpandableParent)mClickedItem).FlyoutIsExpaned;
                    bool canExpand = ((IFlowRibbonExpandableParent)mClickedItem).FlyoutCanExpand;
                    if (!isExpanded && canExpand)
                    {
                        this.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                }
            }
            else if (mClickedItem is IFlowRibbonExpandedCommandItem)
            {
                // An expanded item is being right clicked. Show the "Collapse panel" menu item.
                bool isExpandedItem = ((IFlowRibbonExpandedCommandItem)mClickedItem).IsExpandedItem;
                this.Visibility = (isExpandedItem && !mForGroupItems) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                return;
            }
            // Reached for an expandable parent when mForGroupItems is false or its flyout is open
            // or cannot open, and for all other item types.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void Execute()
        {
            if (mForGroupItems)
            {
                IFlowRibbonExpandableParent expandableParent = mClickedItem as IFlowRibbonExpandableParent;
                // Expand/Show the target's flyout.
                if (expandableParent != null)
                {
                    // The flag is set before the size update and the reflow, so the reflow lays
                    // out the expanded flyout.
                    expandableParent.FlyoutIsExpaned = true;
                    this.UpdateExpandedItems(expandableParent);
                    FlowRibbonControl ribbonControl = FlowRibbonControl.CurrentRibbon();
                    ribbonControl.ReflowPanel(mClickedPanel);
                }
            }
            else
            {
                // Obtain our expanded items parent to retraction.
                IFlowRibbonExpandableParent expandableParent = (IFlowRibbonExpandableParent)((IFlowRibbonExpandedCommandItem)mClickedItem).ParentItem;
                if (expandableParent != null)
                {
                    // Close the parent's flyout.
                    expandableParent.FlyoutIsExpaned = false;
                    this.UpdateExpandedItems(expandableParent);
                }
                // The reflow runs even when no parent was found.
                FlowRibbonControl ribbonControl = FlowRibbonControl.CurrentRibbon();
                ribbonControl.ReflowPanel(mClickedPanel);
            }
        }

        /// <summary>
        /// Update the cached size settings for the items that belong to the expandable parent.
        /// </summary>
        protected void UpdateExpandedItems(IFlowRibbonExpandableParent ExpandableParent)
        {
            // Only a RibbonButton parent passes its Size and ShowText on to its expandable
            // children, so expanded items match the parent's look.
            RibbonButton button = ExpandableParent as RibbonButton;
            if (button != null)
            {
                foreach (RibbonItem item in ExpandableParent.ExpandableItems)
                {
                    if (item != null)
                    {
                        item.Size = button.Size;
                        item.ShowText = button.ShowText;

                        // Any size other than Standard gives vertical orientation, while Standard
                        // gives horizontal.
                        RibbonButton expandableButton = item as RibbonButton;
                        if (expandableButton != null)
                        {
                            // Ensure buttons are oriented correctly. 
                            expandableButton.Orientation = (item.Size != RibbonItemSize.Standard) ? System.Windows.Controls.Orientation.Vertical : System.Windows.Controls.Orientation.Horizontal;
                        }

                        // Large children are recorded in the panel source's resized-button cache.
                        if (item.Size == RibbonItemSize.Large)
                        {
                            FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
                            if (panelSource != null)
                            {
                                panelSource.CacheResizedButton(expandableButton);
                            }
                        }
                    }
                }
            }
        }

        // Determines if we are addressing the groups items or the shared expanded panel.
        private bool mForGroupItems = true; 
    };

    public class FlowRibbonMenuItemCheckList
    {
    };

    public class FlowRibbonButtonSizeContextMenuItem : FlowRibbonContextMenuItem
    {
        /// <summary>
        /// Hides the item for separators and for any target that IsButtonResizable rejects.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (mClickedItem == null || mClickedPanel == null || mClickedItem is RibbonSeparator)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            mRibbonItem = mClickedItem;
            this.Visibility = System.Windows.Visibility.Visible;

            FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
            if (panelSource != null)
            {
                if (!this.IsButtonResizable(mRibbonItem, panelSource.Items))
                {
                    this.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Returns false only for null input, a combo, an item outside the main panel, or a member
        /// of a gallery listed before a direct match. Any other case returns true. For example, an
        /// item found in no top-level entry still returns true after the loop.
        /// </summary>
        private bool IsButtonResizable(RibbonItem targetItem, RibbonItemCollection collection)
        {
            if (targetItem == null || collection == null)
            {
                return false;
            }

            if (targetItem is FlowRibbonCombo)
            {
                return false;
            }

            FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
            if (!panelSource.IsItemInMainPanel(targetItem))
            {
                return false;
            }

            foreach (RibbonItem item in collection)
            {
                // A direct match returns true before any later gallery in the collection is
                // checked.
                if (item == targetItem)
                {
                    return true;
                }

                FlowRibbonGallery gallery = item as FlowRibbonGallery;
                if (gallery != null)
                {
                    // The collected item can become a place holder for multiple gallery arrows.
                    if (gallery.Items.Contains(targetItem))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        RibbonItem mRibbonItem;
    };

    public class FlowRibbonResizeContextMenuItem : FlowRibbonContextMenuItem
    {
        public RibbonAppearance RibbonAppearance {
            get { return mContextItemChoice; }
            set { mContextItemChoice = value; }
        }

        /// <summary>
        /// The item is checked when the clicked item's current size equals this instance's choice,
        /// Standard with Standard or Large with Large; any other pairing leaves it unchecked.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (mClickedItem == null || mClickedPanel == null || mClickedItem is RibbonSeparator)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            mRibbonItem = mClickedItem;
            this.Visibility = System.Windows.Visibility.Visible;
            // The check mark is reset on every update because the same instance is reused across
            // clicks.
            this.IsChecked = false;

            RibbonItemSize sizeItem = mRibbonItem.Size;

            if (sizeItem == Autodesk.Windows.RibbonItemSize.Standard && mContextItemChoice == RibbonAppearance.Standard)
            {
                this.IsChecked = true;
            }
            else if (sizeItem == Autodesk.Windows.RibbonItemSize.Large && mContextItemChoice == RibbonAppearance.Large)
            {
                this.IsChecked = true;
            }
        }

        protected override void Execute()
        {
            if (mClickedPanel != null && mRibbonItem != null)
            {
                FlowRibbonPanelSource panelSource = mClickedPanel.Source as FlowRibbonPanelSource;
                if (panelSource != null)
                {
                    // Resizing is skipped when the item already has the chosen size, so clicking
                    // the checked option does nothing.
                    bool resizeFlag = true;

                    if (mRibbonItem.Size == Autodesk.Windows.RibbonItemSize.Standard && mContextItemChoice == RibbonAppearance.Standard)
                    {
                        resizeFlag = false;
                    }
                    else if (mRibbonItem.Size == Autodesk.Windows.RibbonItemSize.Large && mContextItemChoice == RibbonAppearance.Large)
                    {
                        resizeFlag = false;
                    }

                    if (resizeFlag)
                    {
                        string resizeTo = "";

                        // Any choice other than Large resizes to the standard setting. Example: a
                        // Standard item with choice Large gets resizeFlag true and is resized to
                        // the large setting, cached and reflowed.
                        if (mContextItemChoice == RibbonAppearance.Large)
                        {
                            resizeTo = FlowRibbonSettingConsts.SETTING_VALUE_LARGE;
                        }
                        else
                        {
                            resizeTo = FlowRibbonSettingConsts.SETTING_VALUE_STANDARD;
                        }

                        // The resize comes first, then the cache update, then the reflow, so the
                        // reflow lays out the new size.
                        panelSource.Resize(mRibbonItem, resizeTo);
                        panelSource.CacheResizedButton(mRibbonItem);
                        ((FlowRibbonControl)mClickedPanel.RibbonControl).ReflowPanel(mClickedPanel);
                    }
                }
            }
        }

        /// <summary>
        /// This is the target captured by OnUpdateUI for the current click and used by Execute.
        /// </summary>
        RibbonItem mRibbonItem;
        RibbonAppearance mContextItemChoice;
    };
};
