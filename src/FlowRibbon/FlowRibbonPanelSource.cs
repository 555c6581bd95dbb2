/*
 * Maintains two item lists for a ribbon panel: OriginalItems, the flow list that callers and XAML
 * edit, and the inherited Items, which Reflow rebuilds for display. Everything before the first
 * RibbonPanelBreak in OriginalItems is the main panel, and everything after it is the slideout.
 * The move, resize and lookup methods find items by walking the flow list and noting whether that
 * break has been passed. Moving a command swaps it for a placeholder recorded in MovedCommands,
 * and resizing records a resize placeholder in ResizedButtons. Any change to the top level of
 * OriginalItems sets NeedsReflow; Reflow then flattens the flow list, groups narrow items into
 * multi-row panels according to the ribbon appearance, and clears the flag.
 */
using Autodesk.Windows;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Collections.Specialized;
using System.Windows;

namespace Autodesk.Ribbon.FlowRibbon
{
    #region FlowRibbonPanelSource

    /// <summary>
    /// Child elements written inside this element in XAML go into OriginalItems, the list Reflow
    /// reads, rather than into the displayed Items that Reflow replaces.
    /// </summary>
    [ContentProperty("OriginalItems")]
    public class FlowRibbonPanelSource : RibbonPanelSource
    {
        #region Commands

        /// <summary>
        /// Moves an existing flow ribbon item from its original location to the slideout (if slideout exists).
        /// </summary>
        /// <param name="item">Item to move</param>
        /// <returns>True if moved, false otherwise</returns>
        public bool MoveToSlideout(RibbonItem item)
        {
            // IsMovedHere is also true for items that do not implement IFlowRibbonItem, and
            // MoveItemBack returns false for them, so such items are never moved. An item that
            // already came here from elsewhere is sent back to its placeholder rather than moved
            // again.
            if (IsMovedHere(item))
            {
                return MoveItemBack(item);
            }
            
            // The placeholder takes the item's slot, at the top level or inside one row panel, via
            // ReplaceItem. A null placeholder (non-flow item) or a slot that is not found makes
            // the move fail and leaves the list untouched.
            FlowRibbonPlaceHolder placeHolder = CreateRibbonItemPlaceHoder(item);
            if (placeHolder != null && ReplaceItem(item, placeHolder))
            {
                // The break must exist before the item is appended, so that the appended item
                // lands after it, which is what places it in the slideout.
                if (!this.HasSlideout())
                {
                    this.AddSlideout();
                }

                // Slideout items are shown at standard size and horizontal orientation.
                ToSlideoutCustomize(item);

                // Appending to the end of the flow list puts the item after the panel break. This
                // raises CollectionChanged and so sets NeedsReflow.
                this.mOriginalItems.Add(item);
                // Recorded so that MovedCommands and IsItemMoved report the move.
                mPlaceHolders.Add(placeHolder);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Moves an existing flow ribbon item from a tab to the place holder panel (the one that is showing the tab buttons (if in tab mode).
        /// </summary>
        /// <param name="item">Item to move</param>
        /// <returns>True if moved, false otherwise</returns>
        public bool MoveFromSlidout(RibbonItem item)
        {
            if (IsMovedHere(item))
            {
                return MoveItemBack(item);
            }
            
            // The same swap as MoveToSlideout, except that the item is inserted just in front of
            // the panel break instead of appended, which returns it to the main panel. No slideout
            // is created here.
            FlowRibbonPlaceHolder placeHolder = CreateRibbonItemPlaceHoder(item);
            if (placeHolder != null && ReplaceItem(item, placeHolder))
            {
                this.FromSlideoutCustomize(item);
                this.InsertBeforeSlideout(item);

                // Only the placeholder is recorded here; the item was already placed by
                // InsertBeforeSlideout.
                mPlaceHolders.Add(placeHolder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks the command up by Id or UID among top-level flow items and the members of
        /// top-level row panels, then moves it across the panel break. Items found before the first
        /// break go to the slideout, and items found after it come back to the main panel. Returns
        /// true whenever the command was found, even if the move itself returned false, and false
        /// only when nothing matched.
        /// </summary>
        public bool MoveCommand(String strInternalName)
        {
            RibbonItem ItemToMove = null;
            // Starts true and turns false at the first RibbonPanelBreak, so it tells whether the
            // match lies in the main panel.
            bool bFoundInFirstPanelBreakArea = true;
            for (int Index = 0; Index < this.mOriginalItems.Count; Index++)
            {
                RibbonItem Item = this.mOriginalItems[Index];
                if (Item is RibbonPanelBreak)
                {
					bFoundInFirstPanelBreakArea = false;
                    continue;
                }
                if (Item is RibbonRowPanel)
                {
                    RibbonRowPanel RowPanel = Item as RibbonRowPanel;
                    if (RowPanel == null)
                    {
                        continue;
                    }

                    // Only one level of row panel is searched; the Id and UID of members of a
                    // nested panel are not checked.
                    foreach(var TempItem in RowPanel.Items)
                    {
                        if ((TempItem.Id != null && TempItem.Id.Equals(strInternalName)) || (TempItem.UID != null && TempItem.UID.Equals(strInternalName)))
                        {
                            ItemToMove = TempItem;
                            break;
                        }
                    }

                    // No match in this row panel, so scanning continues with the remaining flow
                    // items.
                    if (ItemToMove == null)
                    {
                        continue;
                    }
                    break;
                }
                else if ((Item.Id != null && Item.Id.Equals(strInternalName)) || (Item.UID != null && Item.UID.Equals(strInternalName)))
                {
                    ItemToMove = Item;
                    break;
                }
            }

            if (ItemToMove != null)
            {
                if (bFoundInFirstPanelBreakArea)
                {
                    this.MoveToSlideout(ItemToMove);
                }
                else
                {
                    this.MoveFromSlidout(ItemToMove);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds a command with the same search as MoveCommand, extended into the ExpandableItems
        /// of top-level expandable parents. The command is resized to the given setting value only
        /// when it sits before the first panel break, and the resize is then cached in
        /// ResizedButtons. A match in the slideout is left unchanged but still returns true.
        /// </summary>
        public bool ResizeCommand(String strInternalName, String sResizedSize)
        {
            RibbonItem ItemToResize = null;
            bool bFoundInFirstPanelBreakArea = true;
            for (int Index = 0; Index < this.mOriginalItems.Count; Index++)
            {
                RibbonItem Item = this.mOriginalItems[Index];
                if (Item is RibbonPanelBreak)
                {
                    bFoundInFirstPanelBreakArea = false;
                    continue;
                }
                if (Item is RibbonRowPanel)
                {
                    RibbonRowPanel RowPanel = Item as RibbonRowPanel;
                    if (RowPanel == null)
                    {
                        continue;
                    }

                    foreach (var TempItem in RowPanel.Items)
                    {
                        if ((TempItem.Id != null && TempItem.Id.Equals(strInternalName)) || (TempItem.UID != null && TempItem.UID.Equals(strInternalName)))
                        {
                            ItemToResize = TempItem;
                            break;
                        }
                    }

                    if (ItemToResize == null)
                    {
                        continue;
                    }
                    break;
                }
                else if ((Item.Id != null && Item.Id.Equals(strInternalName)) || (Item.UID != null && Item.UID.Equals(strInternalName)))
                {
                    ItemToResize = Item;
                    break;
                }
                else if (Item is IFlowRibbonExpandableParent)
                {
                    // Flyout children are searched here only for top-level expandable parents. An
                    // expandable parent inside a row panel is handled by the row panel branch
                    // above, which checks only the Id and UID of the row members themselves.
                    foreach (var ExpandableItem in (Item as IFlowRibbonExpandableParent).ExpandableItems)
                    {
                        if(ExpandableItem == null)
                            continue;

                        if ((ExpandableItem.Id != null && ExpandableItem.Id.Equals(strInternalName)) || 
                            (ExpandableItem.UID != null && ExpandableItem.UID.Equals(strInternalName)))
                        {
                            ItemToResize = ExpandableItem;
                        }

                        // Linking the found child back to its parent lets Resize find the matching
                        // entry in the parent's ExpandableItems and give it the same size.
                        IFlowRibbonExpandedCommandItem ExpandedCommand = ItemToResize as IFlowRibbonExpandedCommandItem;
                        if(ExpandedCommand != null)
                        {
                            ExpandedCommand.ParentItem = Item;
                            break;
                        }
                    }
                    
                    if (ItemToResize != null)
                    {
                        break;
                    }
                }
            }

            if (ItemToResize != null)
            {
                if (bFoundInFirstPanelBreakArea)
                {
                    // Resize applies the size and orientation, and CacheResizedButton then records
                    // the result.
                    this.Resize(ItemToResize, sResizedSize);

                    // Add an entry to flowdata giving the new size 
                    this.CacheResizedButton(ItemToResize);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the setting string to a size, leaving Size unchanged for any other string, then
        /// sets a button's orientation from the resulting size: Large gives Vertical, anything else
        /// Horizontal. For an expanded command item whose ParentItem is an expandable parent, the
        /// first entry in the parent's ExpandableItems with the same Id gets the same size. When
        /// both are buttons, that entry also gets the same orientation. Always returns true.
        /// </summary>
        public bool Resize(RibbonItem item, String sResizedSize)
        {
            if (sResizedSize == FlowRibbonSettingConsts.SETTING_VALUE_LARGE)
            {
                item.Size = RibbonItemSize.Large;
            }
            else if (sResizedSize == FlowRibbonSettingConsts.SETTING_VALUE_STANDARD)
            {
                item.Size = RibbonItemSize.Standard;
            }

            RibbonButton button = item as RibbonButton;
            if(button != null)
                button.Orientation = item.Size == RibbonItemSize.Large ? Orientation.Vertical : Orientation.Horizontal;

            IFlowRibbonExpandedCommandItem expandedCommandItem = item as IFlowRibbonExpandedCommandItem;
            if(expandedCommandItem != null)
            {
                IFlowRibbonExpandableParent parent = expandedCommandItem.ParentItem as IFlowRibbonExpandableParent;
                if(parent != null)
                {
                    RibbonItem matchingItem = null;
                    foreach(var expandableItem in parent.ExpandableItems)
                    {
                        if(expandableItem != null && expandableItem.Id == item.Id)
                        {
                            matchingItem = expandableItem;
                            break;
                        }
                    }
                    if(matchingItem != null)
                    {
                        matchingItem.Size = item.Size;
                        RibbonButton RButton = matchingItem as RibbonButton;
                        if(button != null && RButton != null)
                            RButton.Orientation = button.Orientation;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces rather than duplicates the resize entry for a hosted item Id. The new
        /// placeholder starts at the standard setting value and is switched to the large value when
        /// the item is currently Large. An existing entry with the same hosted Id is replaced in
        /// place; otherwise the new one is appended. Returns false only when the item does not
        /// implement IFlowRibbonItem.
        /// </summary>
        public bool CacheResizedButton(RibbonItem item)
        {

            FlowRibbonResizePlaceHolder placeHolder = CreateRibbonItemResizePlaceHolder(item, FlowRibbonSettingConsts.SETTING_VALUE_STANDARD);
            if(placeHolder != null)
            {
                int index = -1;
                foreach (FlowRibbonResizePlaceHolder tempPlaceHolder in this.mResizePlaceHolders)
                {
                    // The index is advanced before the test, so on a match it is that entry's
                    // position.
                    ++index;
                    if (tempPlaceHolder != null && tempPlaceHolder.ActualFlowItem != null && tempPlaceHolder.ActualFlowItem.HostedRibbonItem != null)
                    {
                        var hostedItem = tempPlaceHolder.ActualFlowItem.HostedRibbonItem;
                        if(item.Id == hostedItem.Id)
                        {
                            if (item.Size == RibbonItemSize.Large)
                            {
                                placeHolder.ResizedSize = FlowRibbonSettingConsts.SETTING_VALUE_LARGE;
                            }
                            // Inserting before the entry and then removing index + 1 swaps it
                            // without moving it. The method returns at once, so the enumeration
                            // never continues over the changed collection.
                            mResizePlaceHolders.Insert(index, placeHolder);
                            mResizePlaceHolders.RemoveAt(index + 1);
                            return true;
                        }
                    }
                }
                if (item.Size == RibbonItemSize.Large)
                {
                    placeHolder.ResizedSize = FlowRibbonSettingConsts.SETTING_VALUE_LARGE;
                }
                this.mResizePlaceHolders.Add(placeHolder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convenience overload that discards the parent and slideout outputs.
        /// </summary>
        public bool IsItemInMainPanel(RibbonItem item)
        {
            IFlowRibbonExpandableParent parent;
            bool itemSlideout;
            return IsItemInMainPanel(item, out parent, out itemSlideout);
        }

        /// <summary>
        /// Walks the flow list in order, setting itemInSlideout once the first RibbonPanelBreak is
        /// passed, and returns true only when the item is found before that break. It matches
        /// top-level items, members of top-level row panels, children of expandable parents (at the
        /// top level or inside a row panel), and items of FlowRibbonGallery lists. parentOfItem is
        /// set only in the expandable-parent case, and when the item is not found both outputs end
        /// up null and false. Example: in [A, Break, B], B gives false with itemInSlideout true,
        /// while A gives true.
        /// </summary>
        public bool IsItemInMainPanel(RibbonItem item, out IFlowRibbonExpandableParent parentOfItem, out bool itemInSlideout)
        {
            parentOfItem = null;
            itemInSlideout = false;
            foreach (RibbonItem tempItem in this.OriginalItems)
            {
                if (tempItem.Equals(item))
                {
                    return !itemInSlideout;
                }
                if (tempItem is RibbonPanelBreak)
                {
                    itemInSlideout = true;
                }
                else if (tempItem is RibbonRowPanel)
                {
                    foreach (RibbonItem rowItem in (tempItem as RibbonRowPanel).Items)
                    {
                        if (rowItem.Equals(item))
                        {
                            return !itemInSlideout;
                        }
                        if (rowItem is IFlowRibbonExpandableParent)
                        {
                            IFlowRibbonExpandableParent expandableParentItem = rowItem as IFlowRibbonExpandableParent;
                            if (IsItemInExpandableParent(item, expandableParentItem))
                            {
                                parentOfItem = expandableParentItem;
                                return !itemInSlideout;
                            }
                        }
                    }
                    continue;
                }
                else if (tempItem is IFlowRibbonExpandableParent)
                {
                    IFlowRibbonExpandableParent expandableParentItem = tempItem as IFlowRibbonExpandableParent;
                    if (IsItemInExpandableParent(item, expandableParentItem))
                    {
                        parentOfItem = expandableParentItem;
                        return !itemInSlideout;
                    }
                }
                else if (tempItem is FlowRibbonGallery && tempItem is RibbonList)
                {
                    // Entries are cast directly to RibbonItem, so every gallery entry must be one.
                    foreach (object galleryItem in (tempItem as RibbonList).Items)
                    {
                        if (((RibbonItem)galleryItem).Equals(item))
                        {
                            return !itemInSlideout;
                        }
                    }
                }
            }
            itemInSlideout = false;
            return false;
        }

        /// <summary>
        /// While the flyout is expanded, the displayed buttons are the ExpandedItem copies that
        /// GetReflowItems creates for each child, so the item is compared with those. While the
        /// flyout is collapsed, it is compared with the children themselves. A null parent or child
        /// list gives false.
        /// </summary>
        private bool IsItemInExpandableParent(RibbonItem item, IFlowRibbonExpandableParent parent)
        {
            if(parent == null || parent.ExpandableItems == null)
            {
                return false;
            }

            if (parent.FlyoutIsExpaned)
            {
                foreach (RibbonItem expandedItem in parent.ExpandableItems)
                {
                    IFlowRibbonExpandedCommandItem expandedCommandItem = expandedItem as IFlowRibbonExpandedCommandItem;
                    if (expandedCommandItem != null && item.Equals(expandedCommandItem.ExpandedItem))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (RibbonItem expandableItem in parent.ExpandableItems)
                {
                    if(expandableItem != null && item.Equals(expandableItem))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts visible items ahead of the first panel break, counting each visible member of a
        /// row panel separately and skipping top-level row breaks and separators. It stops as soon
        /// as the count passes one. Example: an invisible top-level button followed by a row panel
        /// with two visible buttons gives 2, so the result is true.
        /// </summary>
        public bool HasMoreThenOneVisibleItemsInMain()
        {
            int count = 0;
            foreach (RibbonItem tempItem in this.OriginalItems)
            {
                if (tempItem is RibbonPanelBreak)
                {
                    break;
                }
                if (tempItem is RibbonRowBreak || tempItem is RibbonSeparator)
                {
                    continue;
                }
                else if (tempItem is RibbonRowPanel)
                {
                    RibbonRowPanel rowPanel = tempItem as RibbonRowPanel;
                    if(rowPanel != null)
                    {
                        foreach (RibbonItem rowItem in rowPanel.Items)
                        {
                            if (rowItem.IsVisible && ++count > 1)
                            {
                                // This break leaves only the row loop; the count test below then
                                // ends the outer loop.
                                break;
                            }
                        }
                    }
                }
                else if (tempItem.IsVisible)
                {
                    ++count;
                }
                if (count > 1)
                {
                    break;
                }
            }

            return count > 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live collection, not a copy, so a caller's changes are seen by IsItemMoved
        /// and MoveItemBack.
        /// </summary>
        public Collection<FlowRibbonPlaceHolder> MovedCommands
        {
            get
            {
                return mPlaceHolders;
            }
        }

        /// <summary>
        /// Also the live collection; entries are added by CacheResizedButton.
        /// </summary>
        public Collection<FlowRibbonPlaceHolder> ResizedButtons
        {
            get
            {
                return mResizePlaceHolders;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Appends a break only when none exists, so this method never adds a second break to the
        /// flow list.
        /// </summary>
        public void AddSlideout()
        {
            foreach (RibbonItem item in this.OriginalItems)
            {
                if (item is RibbonPanelBreak)
                {
                    return;
                }
            }
            this.mOriginalItems.Add(new RibbonPanelBreak());
        }

        public void InsertBeforeSlideout(RibbonItem item)
        {
            // The index counts the items ahead of the first break. For example, [A, B, Break, C]
            // gives 2, so the new item goes between B and Break.
            int index = 0;
            foreach (RibbonItem tempItem in this.OriginalItems)
            {
                if (tempItem is RibbonPanelBreak)
                    break;
                ++index;
            }

            // Insert the item in front of break, or end of flow if there is no break
            this.mOriginalItems.Insert(index, item);
        }

        /// <summary>
        /// Compares the hosted item's Id with ==, which is ordinal and case-sensitive, unlike
        /// RemoveItem, which ignores case.
        /// </summary>
        public bool IsItemMoved(String itemId)
        {
            bool bMoved = false;
            foreach (FlowRibbonPlaceHolder placeHolder in MovedCommands)
            {
                if (placeHolder != null && placeHolder.ActualFlowItem != null && placeHolder.ActualFlowItem.HostedRibbonItem != null)
                {
                    if (placeHolder.ActualFlowItem.HostedRibbonItem.Id == itemId)
                    {
                        bMoved = true;
                        break;
                    }
                }
            }

            return bMoved;
        }

        /// <summary>
        /// The same lookup as IsItemMoved, run over ResizedButtons.
        /// </summary>
        public bool IsItemResized(String itemId)
        {
            bool bResized = false;
            foreach (FlowRibbonPlaceHolder placeHolder in ResizedButtons)
            {
                if (placeHolder != null && placeHolder.ActualFlowItem != null && placeHolder.ActualFlowItem.HostedRibbonItem != null)
                {
                    if (placeHolder.ActualFlowItem.HostedRibbonItem.Id == itemId)
                    {
                        bResized = true;
                        break;
                    }
                }
            }

            return bResized;
        }

        private bool IsSeparator(RibbonItem item)
        {
            return (item is RibbonSeparator || item is RibbonPanelBreak || item is RibbonRowBreak);
        }

        public bool HasSlideout()
        {
            foreach (RibbonItem item in this.OriginalItems)
            {
                if (item is RibbonPanelBreak)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for anything that is not an IFlowRibbonItem. This makes the move methods hand such
        /// items to MoveItemBack, where they fail.
        /// </summary>
        private bool IsMovedHere(RibbonItem item)
        {
            IFlowRibbonItem imItem = item as IFlowRibbonItem;

            return imItem == null || imItem.FlowItem.IsMovedHere;
        }

        /// <summary>
        /// Undoes an earlier move. The item sitting here is removed and its placeholder writes its
        /// properties. The object hosted by the placeholder's FlowItem is then found and replaced
        /// by the item, putting it back in the placeholder's slot. On success the placeholder is
        /// dropped from MovedCommands and the item's link to it is cleared.
        /// </summary>
        private bool MoveItemBack(RibbonItem item)
        {
            IFlowRibbonItem imItem = item as IFlowRibbonItem;
            if (imItem == null || !imItem.FlowItem.IsMovedHere || imItem.FlowItem.PlaceHolder == null)
            {
                return false;
            }
            RibbonItem ribbonItem = imItem.FlowItem.PlaceHolder.FlowItem.HostedRibbonItem;
            if (ribbonItem == null)
            {
                return false;
            }

            // Removal is by Id and happens before the replace, so the item does not appear twice
            // in the flow list once ReplaceItem inserts it.
            RemoveItem(item);
            imItem.FlowItem.PlaceHolder.WriteProperties();

            if (ReplaceItem(ribbonItem, item))
            {
                mPlaceHolders.Remove(imItem.FlowItem.PlaceHolder);
                imItem.FlowItem.PlaceHolder = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the first item whose Id matches, ignoring case under the current culture. It
        /// searches top-level items, members of top-level row panels and items of top-level
        /// RibbonListButtons. A row panel left empty is removed too, and if the removal leaves a
        /// RibbonPanelBreak as the last flow item, that break is removed so no empty slideout
        /// remains. Example: removing B from [A, Break, B] leaves index 2 equal to the new count of
        /// 2 with a break at index 1, giving [A].
        /// </summary>
        public bool RemoveItem(String id)
        {
            bool bRemoved = false;
            int index = -1;
            bool bRowPanelEmpty = false;
            foreach (RibbonItem tempItem in this.OriginalItems)
            {
                ++index;
                if (String.Equals(tempItem.Id, id, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The loop is left right after RemoveAt, so the modified collection is never
                    // enumerated further.
                    this.mOriginalItems.RemoveAt(index);
                    bRemoved = true;
                    break;
                }
                if (tempItem is RibbonRowPanel)
                {
                    int index2 = -1;
                    RibbonRowPanel rowPanel = tempItem as RibbonRowPanel;
                    if (rowPanel != null)
                    {
                        foreach (RibbonItem rowItem in rowPanel.Items)
                        {
                            ++index2;
                            if (String.Equals(rowItem.Id, id, StringComparison.CurrentCultureIgnoreCase))
                            {
                                rowPanel.Items.RemoveAt(index2);
                                // Recorded here and acted on after the loop, using index, which
                                // still points at this row panel.
                                bRowPanelEmpty = rowPanel.Items.Count <= 0;
                                bRemoved = true;
                                break;
                            }
                        }
                    }
                }
                else if (tempItem is RibbonListButton)
                {
                    RibbonListButton listButton = (RibbonListButton)tempItem;
                    foreach (RibbonItem listItem in listButton.Items)
                    {
                        if (String.Equals(listItem.Id, id, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // As above, the loop breaks immediately after the list is modified.
                            listButton.Items.Remove(listItem);
                            bRemoved = true;
                            break;
                        }
                    }
                }
                if (bRemoved)
                {
                    break;
                }
            }

            if (bRowPanelEmpty)
            {
                this.mOriginalItems.RemoveAt(index);
            }

            // When nothing matched, index ends at Count - 1, so this test fails and a trailing
            // break stays.
            if (index == this.mOriginalItems.Count && index > 0 && this.mOriginalItems[index - 1] is RibbonPanelBreak)
            {
                this.mOriginalItems.RemoveAt(index- 1);
            }
            return bRemoved;
        }

        public bool RemoveItem(RibbonItem item)
        {
            return RemoveItem(item.Id);
        }

        /// <summary>
        /// Swaps original for target in place, at the top level or one row panel deep, comparing
        /// with Equals. Inserting first and then removing index + 1 keeps the position. Returns
        /// false if original is not found.
        /// </summary>
        private bool ReplaceItem(RibbonItem original, RibbonItem target)
        {
            bool bFound = false;
            int index = -1;
            foreach (RibbonItem tempItem in this.OriginalItems)
            {
                ++index;
                if (tempItem.Equals(original))
                {
                    this.mOriginalItems.Insert(index, target);
                    this.mOriginalItems.RemoveAt(index + 1);
                    bFound = true;
                    break;
                }
                if (tempItem is RibbonRowPanel)
                {
                    RibbonRowPanel rowPanel = tempItem as RibbonRowPanel;
                    if (rowPanel != null)
                    {
                        int index2 = -1;
                        foreach (RibbonItem rowItem in rowPanel.Items)
                        {
                            ++index2;
                            if (rowItem.Equals(original))
                            {
                                rowPanel.Items.Insert(index2, target);
                                rowPanel.Items.RemoveAt(index2 + 1);
                                bFound = true;
                                break;
                            }
                        }
                    }
                }
                if (bFound)
                {
                    break;
                }
            }
            return bFound;
        }

        private FlowRibbonPlaceHolder CreateRibbonItemPlaceHoder(RibbonItem item)
        {
            // Returns null for items that do not implement IFlowRibbonItem, and the move methods
            // treat that as failure.
            FlowRibbonPlaceHolder placeHolder = null;
            IFlowRibbonItem imItem = item as IFlowRibbonItem;
            if (imItem != null)
            {
                placeHolder = new FlowRibbonPlaceHolder(imItem.FlowItem);
            }
            return placeHolder;
        }

        private FlowRibbonResizePlaceHolder CreateRibbonItemResizePlaceHolder(RibbonItem item, String sResizedSize)
        {
            // Same as above, but builds a resize placeholder carrying the given setting value.
            FlowRibbonResizePlaceHolder placeHolder = null;
            IFlowRibbonItem imItem = item as IFlowRibbonItem;
            if (imItem != null)
            {
                placeHolder = new FlowRibbonResizePlaceHolder(imItem.FlowItem, sResizedSize);
            }
            return placeHolder;
        }
        private void ToSlideoutCustomize(RibbonItem item)
        {
            // Forces standard size and horizontal orientation. For a FlowRibbonSplitButton whose
            // flyout is expanded, each non-null child also gets standard size and horizontal
            // orientation, since Reflow builds the displayed buttons from those children.
            item.Size = RibbonItemSize.Standard;
            RibbonButton button = item as RibbonButton;
            if (button != null)
            {
                button.Orientation = Orientation.Horizontal;
            }
            FlowRibbonSplitButton split = item as FlowRibbonSplitButton;
            if (split != null && split.FlyoutIsExpaned)
            {
                foreach (RibbonItem expandedItem in split.ExpandableItems)
                {
                    if (expandedItem != null)
                    {
                        expandedItem.Size = item.Size;
                        RibbonButton expandedButton = expandedItem as RibbonButton;
                        if (expandedButton != null)
                        {
                            expandedButton.Orientation = expandedItem.Size == RibbonItemSize.Standard ? Orientation.Horizontal : Orientation.Vertical;
                        }
                    }
                }
            }
        }

        private void FromSlideoutCustomize(RibbonItem item)
        {
        }

        #endregion

        #region Statics

        // Static Data Members
        public static bool m_bDPrint = false;
        public static int m_MinNarrowWidth = 45;
        /// <summary>
        /// Backing field for FillColumn. It is static, so the setting applies to every panel
        /// source.
        /// </summary>
        private static bool m_bFillColumn = true;

        /// <summary>
        /// Shared spacer that ReflowNormal uses to fill an empty row of a compressed group when
        /// FillColumn is on. The static constructor sizes it to a standard row (16 by 22).
        /// </summary>
        private static RibbonSeparator m_SmallPlaceHolderItem = null;
        /// <summary>
        /// Shared spacer that ReflowLarge uses for empty rows, sized 32 by 38. Each spacer is a
        /// single instance reused in every row panel, and IsFlowPlaceHolder recognizes them by
        /// reference.
        /// </summary>
        private static RibbonSeparator m_LargePlaceHolderItem = null;

        // Static Constructor
        static FlowRibbonPanelSource()
        {
            // Built once per type; the spacer style gives empty space instead of a drawn line.
            m_SmallPlaceHolderItem = new RibbonSeparator();
            m_SmallPlaceHolderItem.SeparatorStyle = RibbonSeparatorStyle.Spacer;
            m_SmallPlaceHolderItem.Height = 22;
            m_SmallPlaceHolderItem.Width = 16;

            m_LargePlaceHolderItem = new RibbonSeparator();
            m_LargePlaceHolderItem.SeparatorStyle = RibbonSeparatorStyle.Spacer;
            m_LargePlaceHolderItem.Height = 38;
            m_LargePlaceHolderItem.Width = 32;
        }

        #endregion

        #region Fields

        // Private Fields
        RibbonItemCollection mOriginalItems;

        /// <summary>
        /// Move placeholders, added by MoveToSlideout and MoveFromSlidout. MoveItemBack removes
        /// them one at a time and ClearItems removes them all.
        /// </summary>
        Collection<FlowRibbonPlaceHolder> mPlaceHolders = new Collection<FlowRibbonPlaceHolder>();
        /// <summary>
        /// Resize placeholders; CacheResizedButton replaces an entry for an Id it already holds
        /// instead of adding another.
        /// </summary>
        Collection<FlowRibbonPlaceHolder> mResizePlaceHolders = new Collection<FlowRibbonPlaceHolder>();

        /// <summary>
        /// Starts true, is set again on every top-level change to the flow list, and is cleared
        /// when Reflow finishes.
        /// </summary>
        bool m_bNeedsReflow = true;

        #endregion

        #region Constructors

        public FlowRibbonPanelSource()
        {
            mOriginalItems = new RibbonItemCollection();
            // The handler watches only the top-level collection, so edits inside a row panel or
            // fold panel do not set NeedsReflow on their own.
            mOriginalItems.CollectionChanged += new NotifyCollectionChangedEventHandler(OriginalItemsChangedEvent);
        }

        #endregion

        #region Public

        /// <summary>
        /// Public so callers can also force or clear the flag; Reflow itself never reads it.
        /// </summary>
        public bool NeedsReflow
        {
            get
            {
                return this.m_bNeedsReflow;
            }
            set
            {
                this.m_bNeedsReflow = value;
            }
        }

        public RibbonItemEnumerator GetFlowItemEnumerator()
        {
            // Enumerates the flow list, not the displayed items.
            return new RibbonItemEnumerator(this.OriginalItems);
        }

        public static RibbonItemCollection FlowItems(RibbonPanelSource source)
        {
            // Gives the flow list for a FlowRibbonPanelSource and the plain Items for any other
            // panel source, so callers can treat both alike.
            RibbonItemCollection items = null;
            FlowRibbonPanelSource fs = (source as FlowRibbonPanelSource);
            if (fs != null)
            {
                items = fs.OriginalItems;
            }
            else
            {
                items = source.Items;
            }
            return items;
        }

        public static RibbonItemEnumerator GetFlowItemEnumerator(RibbonPanelSource source)
        {
            return new RibbonItemEnumerator(FlowItems(source));
        }

        public RibbonItemCollection OriginalItems
        {
            get
            {
                return this.mOriginalItems;
            }
        }
        
		/// <summary>
		/// Rebuilds the displayed items from the flow list. GetReflowItems flattens and filters the
		/// list, and the ribbon appearance picks a grouping pass that edits rowItems in place.
		/// base.Items is replaced only when the result differs from what is shown, so an unchanged
		/// layout leaves the displayed collection untouched. NeedsReflow is cleared even when
		/// nothing was replaced.
		/// </summary>
		public void Reflow(bool bFlowVertical, bool bRemoveSeparators, bool bForceShowText, int flowRows, Typeface typeface, double fontSize, bool bUpdatingTheme = false)
        {
            RibbonItemCollection rowItems = new RibbonItemCollection();
            // Starts from the flow list with new-item creation off and no parent. bUpdatingTheme
            // is passed down so that expanded flyout parents are kept in the result.
            this.GetReflowItems(this.OriginalItems, false, bRemoveSeparators, bForceShowText, null, ref rowItems, bUpdatingTheme);

            switch (FlowRibbonControl.GetRibbonAppearance())
            {
                // Only reflow if the row needs to compressed into one, otherwise just use the items as is (they will scroll)
                case RibbonAppearance.Compact:
                    ReflowCompact(rowItems);
                    break;

                // Wide and Narrow provide more then one column
                case RibbonAppearance.Large:
                    // In Large appearance, vertical flow skips grouping and only sizes galleries,
                    // the same as Compact.
                    if (bFlowVertical)
                    {
                        ReflowCompact(rowItems);
                        break;
                    }
                    ReflowLarge(rowItems, flowRows, bFlowVertical);
                    break;

                // Only reflow if the row needs to compressed into one, otherwise just use the items as is (they will scroll)
                default:
                    ReflowNormal(rowItems, flowRows, typeface, fontSize, bFlowVertical);
                    break;
            }
            // The comparison treats any two separators or row breaks as equal and compares row
            // panels by content. Freshly built row panels holding the same items therefore do not
            // force a rebuild.
            if (!IsItemsCollectionEqual(base.Items, rowItems))
            {
                base.Items.Clear();
                foreach (RibbonItem item in rowItems)
                {
                    base.Items.Add(item);
                }
            }
            NeedsReflow = false;
        }

        public void AddItem(RibbonItem item)
        {
            // Goes through OriginalItems, so it sets NeedsReflow.
            OriginalItems.Add(item);
        }

        public void InsertItem(RibbonItem item, RibbonItem itemAfter, bool bAfter)
        {
            // The item goes before itemAfter, or after it when bAfter is true. If itemAfter is not
            // a top-level flow item, the item is appended instead.
            int index = OriginalItems.IndexOf(itemAfter);
            if (index < 0)
            {
                AddItem(item);
                return;
            }
            this.mOriginalItems.Insert(bAfter ? index + 1 : index, item);
        }
        
        public void ClearItems()
        {
            // Clears both item lists and both placeholder lists. Clearing the flow list raises
            // CollectionChanged, which sets NeedsReflow.
            if (this.mOriginalItems != null)
            {
                this.mOriginalItems.Clear();
            }
            base.Items.Clear();
            this.mPlaceHolders.Clear();
            this.mResizePlaceHolders.Clear();
        }

        public RibbonItem FindItemByCookie(String strCookie)
        {
            // Returns the first item from GetFlowItemEnumerator whose Cookie equals the string, or
            // null.
            RibbonItem temp = null;
            foreach (RibbonItem item in this.GetFlowItemEnumerator())
            {
                if (item.Cookie == strCookie)
                {
                    temp = item;
                    break;
                }
            }
            return temp;
        }

        #endregion

        #region Setup Commands

        public void SetupCommands(RibbonItemCollection sourceItems)
        {
            // Fills in missing images, text and tooltips from sourceItems, matched by Id, on both
            // the flow list and the displayed list. Only the top level of each list is visited.
            SetupCommands(this.OriginalItems, sourceItems);
            SetupCommands(this.Items, sourceItems);
        }

        private void SetupCommands(RibbonItemCollection targetItems, RibbonItemCollection sourceItems)
        {
            if (targetItems == null || sourceItems == null)
                return;

            foreach (RibbonItem targetItem in targetItems)
            { 
                // Items without an Id are skipped. An item is updated only when one of Image,
                // LargeImage or Text is missing, and then all three are overwritten from the
                // source.
                if(!String.IsNullOrEmpty(targetItem.Id))
                {
                    if (targetItem.Image == null || targetItem.LargeImage == null || String.IsNullOrEmpty(targetItem.Text))
                    {
                        RibbonItem sourceItem = FindItem(sourceItems, targetItem.Id);
                        if (sourceItem != null)
                        {
                            targetItem.Image = sourceItem.Image;
                            targetItem.LargeImage = sourceItem.LargeImage;
                            targetItem.Text = sourceItem.Text;
                            targetItem.IsToolTipEnabled = sourceItem.IsToolTipEnabled;
                            // A source tooltip wins; otherwise the text becomes the tooltip when
                            // the target has none. A non-string tooltip object counts as none
                            // here, since the as-cast yields null.
                            if (sourceItem.ToolTip != null)
                            {
                                targetItem.ToolTip = sourceItem.ToolTip;
                            }
                            else if (targetItem.ToolTip == null || string.IsNullOrEmpty(targetItem.ToolTip as string))
                            {
                                targetItem.ToolTip = targetItem.Text;
                            }
                        }
                    }                        
                }
            }
        }

        private static RibbonItem FindItem(RibbonItemCollection items, String id)
        {
            // Linear search for the first top-level item whose Id equals id (ordinal,
            // case-sensitive); returns null when there is none.
            foreach (RibbonItem item in items)
            {
                if (id.Equals(item.Id))
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region Event Handlers

        private void OriginalItemsChangedEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace, move or reset of top-level flow items marks the panel for
            // reflow.
            NeedsReflow = true;
        }

        #endregion

        #region Reflow

        private void ReflowNormal(RibbonItemCollection rowItems, int flowRows, Typeface typeface, double fontSize, bool bFlowVertical)
        {
            // Groups consecutive standard-height buttons and combos into a FlowRibbonRowPanel with
            // flowRows rows, putting each new item in the row with the smallest total width. A
            // group is closed and compressed when the rows are unequal and none is empty, unless
            // the next item would still fit in the shortest row without passing the longest. A
            // group also closes before a non-standard item, a fold panel, a separator, a panel
            // break, or the end of the list, and in horizontal flow before a button of a different
            // size. After the first panel break, slideout items are grouped in up to 20 rows
            // without filler spacers.
            int[] widthArray = new int[flowRows];
            bool[] emptyColumnArray = new bool[flowRows];
            RibbonItemCollection[] itemArray = new RibbonItemCollection[flowRows];
            int groupCount = 0;
            int firstItem = 0;
            // Copied from the static setting so that the slideout branch can turn it off for this
            // pass only.
            bool bFillColumn = FillColumn;

            for (int index = 0; index < rowItems.Count; index++)
            {
                RibbonItem item = rowItems[index];

                bool bCompress = true;
                if (item is RibbonButton || item is RibbonCombo)
                {
                    // Galleries are measured before IsStandardHeight is called, because measuring
                    // a gallery also sets its Width and DisplayMode, which IsStandardHeight reads.
                    int width = item is FlowRibbonGallery ? this.MeasureItemWidth(item, typeface, fontSize, bFlowVertical) : -1;
                    // The next visible item, or null at a separator, panel break or end of list; a
                    // null next item closes the group below.
                    RibbonItem nextItem = GetNextRibbonItem(rowItems, index);
                    int nextWidth = nextItem is FlowRibbonGallery ? this.MeasureItemWidth(nextItem, typeface, fontSize, bFlowVertical) : -1;

                    if (IsStandardHeight(item))
                    {
                        if (width == -1)
                            width = this.MeasureItemWidth(item, typeface, fontSize, bFlowVertical);

                        // The first item of a group goes into row 0, and the other rows are
                        // cleared and marked empty. Width-based compression is not considered for
                        // this item.
                        if (groupCount == 0)
                        {
                            firstItem = index;
                            bCompress = false;
                            for (int k = 1; k < flowRows; k++)
                            {
                                widthArray[k] = 0;
                                itemArray[k] = null;
                                emptyColumnArray[k] = true;
                            }
                            itemArray[0] = new RibbonItemCollection();
                            itemArray[0].Add(item);
                            emptyColumnArray[0] = false;
                            widthArray[0] = width;
                            groupCount = 1;
                        }
                        else
                        {
                            groupCount++;

                            // Ties go to the lowest row index, and an empty row has width 0, so
                            // empty rows fill top to bottom. Example with 3 rows: widths 50, 40
                            // and 30 fill rows 0, 1 and 2 in that order.
                            int shortRow = MinWidthRow(widthArray);

                            if (itemArray[shortRow] == null)
                            {
                                itemArray[shortRow] = new RibbonItemCollection();
                            }
                            itemArray[shortRow].Add(item);
                            widthArray[shortRow] += width;
                            emptyColumnArray[shortRow] = false;

                            // WidthsMatch ignores leading zero rows, so [0, 50, 50] counts as
                            // matching while [50, 0, 50] does not.
                            bool bWidthsMatch = WidthsMatch(widthArray);
                            bCompress = (!bWidthsMatch && !HasEmptyColumn(emptyColumnArray));

                            // Test to see if the "Add one more narrow item instead of the big column" actually works
                            if (bCompress && nextItem != null && nextItem.Size == RibbonItemSize.Standard)
                            {
                                // Max must come after we increment the item for Min. The would take big which defeats the purpose of this calculation.
                                int maxRow = MaxWidthRow(widthArray);
                                // With rows [50, 40, 30] and a next standard item 20 wide, the
                                // longest row (50) is at least 30 + 20. The group therefore stays
                                // open, and the next item goes to the row that had 30. With a next
                                // width of 60, the group is compressed now.
                                shortRow = MinWidthRow(widthArray);

                                if (nextWidth == -1)
                                {
                                    nextWidth = this.MeasureItemWidth(nextItem, typeface, fontSize, bFlowVertical);
                                }

                                if (widthArray[maxRow] >= (widthArray[shortRow] + nextWidth))
                                {
                                    bCompress = false;
                                }
                            }

                            // A completed set of equal-width columns marks every row empty again.
                            // The following items must then refill all rows before width-based
                            // compression can happen.
                            if (!bCompress && bWidthsMatch)
                            {
                                for (int k = 0; k < flowRows; k++)
                                {
                                    emptyColumnArray[k] = true;
                                }
                            }
                        }

                        // In horizontal flow, a button followed by a button of a different size
                        // closes the group.
                        if (!bCompress && !bFlowVertical && item is RibbonButton && nextItem is RibbonButton && item.Size != nextItem.Size)
                            bCompress = true;

                        if (!bCompress)
                        {
                            // A group never continues past the end of the list, a separator, a
                            // panel break, a non-standard item or a fold panel.
                            if (nextItem == null || !this.IsStandardHeight(nextItem) || nextItem is RibbonFoldPanel)
                            {
                                bCompress = true;
                            }
                        }

                        if (groupCount > 0 && bCompress)
                        {
                            // The group's items are taken as contiguous from firstItem.
                            // CompressItems removes them and inserts one row panel, filling rows
                            // that got no item with the spacer when FillColumn is on.
                            CompressItems(itemArray, firstItem, groupCount, ref rowItems, bFillColumn ? m_SmallPlaceHolderItem : null);
                            // Rewinds to the new row panel's slot so that the loop's increment
                            // resumes at the item after it. Example: with firstItem 4, groupCount
                            // 3 and index 6, index becomes 4, then 5.
                            index = index - groupCount + 1;
                            groupCount = 0;
                        }
                    }
                }
                else if (item is RibbonPanelBreak)
                {
                    // Past the break, in the slideout, groups can grow to 20 rows and empty rows
                    // get no spacer. The arrays are reallocated to the new size.
                    flowRows = 20;
                    bFillColumn = false;
                    widthArray = new int[flowRows];
                    itemArray = new RibbonItemCollection[flowRows];
                    emptyColumnArray = new bool[flowRows];
                }
            }            
        }

        private void ReflowLarge(RibbonItemCollection rowItems, int flowRows, bool bFlowVertical)
        {
            // Grouping pass for Large appearance. Unlike ReflowNormal, it groups every button and
            // combo regardless of height and resets all rows, including row 0, when a group
            // starts. It measures without a typeface, since text is never measured in Large
            // appearance (see MeasureItemWidth). It always compresses when the next item is null,
            // so every group ends up in a row panel.
            int[] widthArray = new int[flowRows];
            RibbonItemCollection[] itemArray = new RibbonItemCollection[flowRows];
            bool[] emptyColumnArray = new bool[flowRows];
            int groupCount = 0;
            int itemWidth = 0;
            int firstItem = 0;

            for (int index = 0; index < rowItems.Count; index++)
            {
                RibbonItem item = rowItems[index];
                if (item is RibbonButton || item is RibbonCombo)
                {
                    itemWidth = MeasureItemWidth(item, null, 0, bFlowVertical);
                    RibbonItem nextItem = GetNextRibbonItem(rowItems, index);
                    // A null next item measures as 0.
                    int nextWidth = MeasureItemWidth(nextItem, null, 0, bFlowVertical);

                    if (groupCount == 0)
                    {
                        firstItem = index;
                        for (int k = 0; k < flowRows; k++)
                        {
                            widthArray[k] = 0;
                            itemArray[k] = null;
                            emptyColumnArray[k] = true;
                        }
                    }

                    groupCount++;
                    int shortRow = MinWidthRow(widthArray);

                    if (itemArray[shortRow] == null)
                    {
                        itemArray[shortRow] = new RibbonItemCollection();
                    }
                    itemArray[shortRow].Add(item);
                    widthArray[shortRow] += itemWidth;
                    emptyColumnArray[shortRow] = false;

                    bool bWidthsMatch = WidthsMatch(widthArray);
                    bool bCompress = (!bWidthsMatch && !HasEmptyColumn(emptyColumnArray));

                    // The group stays open when the next item still fits into the shortest row
                    // without passing the longest. Unlike ReflowNormal, this applies to a next
                    // item of any size.
                    if (bCompress && nextItem != null)
                    {
                        int maxRow = MaxWidthRow(widthArray);
                        shortRow = MinWidthRow(widthArray);
                        if (widthArray[maxRow] >= widthArray[shortRow] + nextWidth)
                            bCompress = false;
                    }

                    // An item narrower than 70 followed by two items wider than 70 closes the
                    // group, so the narrow item is not stacked with the wide ones.
                    // GetNextRibbonItem from index + 1 gives the item after the next one.
                    if (!bCompress && itemWidth < 70 && nextWidth > 70 && MeasureItemWidth(GetNextRibbonItem(rowItems, index + 1), null, 0, bFlowVertical) > 70)
                        bCompress = true;

                    if (!bCompress && bWidthsMatch)
                    {
                        for (int k = 0; k < flowRows; k++)
                        {
                            emptyColumnArray[k] = true;
                        }
                    }

                    // Reflow only calls this pass with bFlowVertical false, so the large spacer
                    // fills empty rows.
                    if (bCompress || nextItem == null)
                    {
                        CompressItems(itemArray, firstItem, groupCount, ref rowItems, bFlowVertical ? null : m_LargePlaceHolderItem);
                        index = index - groupCount + 1;
                        groupCount = 0;
                        // Stops once the compressed group reached the end of the list.
                        if (nextItem == null && index + 1 >= rowItems.Count)
                            break;
                    }
                }
            }
        }

        private void ReflowCompact(RibbonItemCollection rowItems)
        {
            // Only sizes galleries; items are left ungrouped.
            for (int index = 0; index < rowItems.Count; index++)
            {
                RibbonItem item = rowItems[index];
                if (item is RibbonGallery)
                {
                    // We need to set the gallery width for "Small", "Compact", "Text Off", and also "Wide / Narrow" appearances
                    SetAndCalculateGalleryWidth((FlowRibbonGallery) item);
                }
            }
        }

        /// <summary>
        /// Override this function to set/modify item properties before we process it.
        /// This is called for every item for every reflow - one item can get called many times.
        /// </summary>
        protected virtual void RightBeforeReflow(RibbonItem item)
        {
        }

        private void GetReflowItems(RibbonItemCollection FlowItems, bool bCreateNewItems, bool bRemoveSeparators, bool bForceShowText, RibbonItem ParentItem, ref RibbonItemCollection ReflowItems, bool bUpdatingTheme = false)
        {
            // Recursively flattens a flow list into ReflowItems, dropping invisible items, move
            // placeholders and, when asked, separators. Expanded flyouts contribute their
            // children, and row panels contribute their members. Fold panels are unfolded or
            // rebuilt. Expanded command items that must be shown on their own are turned into
            // stand-alone buttons. Each level ends by tidying separators.
            foreach (RibbonItem item in FlowItems)
            {
                bool bMustCreateNewItem = bCreateNewItems;
                RibbonItem ribbonItem = item;

                // Called before the visibility test, so an override can change IsVisible for this
                // pass.
                RightBeforeReflow(item);

                if ((item.IsVisible))
                {
                    // Separators are dropped only when bRemoveSeparators is set, as it always is
                    // for flyout children.
                    if (!bRemoveSeparators || !(item is RibbonSeparator))
                    {
                        // Skip over the place holder, but don't delete the old item
                        // We want to match whatever the place holder is showing - either 
                        // Large or Standard
                        if (!(item is FlowRibbonPlaceHolder))
                        {
                            // An expandable parent either shows its children in place of itself
                            // or, when it can expand, may collapse to its single visible child.
                            if (item is IFlowRibbonExpandableParent)
                            {
                                if (((IFlowRibbonExpandableParent)item).FlyoutIsExpaned)
                                {
                                    // Children are flattened with new-item creation on, separators
                                    // removed, and this item as their parent. The parent itself is
                                    // added only while the theme is updating, and continue skips
                                    // the general add below.
                                    GetReflowItems(((IFlowRibbonExpandableParent)item).ExpandableItems, true, true, bForceShowText, item, ref ReflowItems, bUpdatingTheme);
                                    if (bUpdatingTheme == true)
                                    {
                                        ReflowItems.Add(ribbonItem);
                                    }
                                    continue;
                                }
                                else if (((IFlowRibbonExpandableParent)item).FlyoutCanExpand)
                                {
                                    int numVisible = 0;
                                    RibbonItem lastVisibleItem = null;
                                    foreach (RibbonItem expandedItem in ((IFlowRibbonExpandableParent)item).ExpandableItems)
                                    {
                                        RightBeforeReflow(expandedItem);
                                        // Clears links to stand-alone copies from an earlier
                                        // expanded pass, since the flyout is now collapsed.
                                        if (expandedItem is IFlowRibbonExpandedCommandItem)
                                        {
                                            ((IFlowRibbonExpandedCommandItem)expandedItem).ExpandedItem = null;
                                        }

                                        if (expandedItem.IsVisible)
                                        {
                                            ++numVisible;
                                            lastVisibleItem = expandedItem;
                                        }
                                    }
                                    // With exactly one visible child and AutoCollapseToButton set,
                                    // the split button is replaced by that child, which is then
                                    // turned into a stand-alone button below.
                                    if (numVisible == 1)
                                    {
                                        FlowRibbonSplitButton split = item as FlowRibbonSplitButton;
                                        if (split != null && split.AutoCollapseToButton)
                                        {
                                            ribbonItem = lastVisibleItem;
                                            bMustCreateNewItem = true;
                                        }
                                    }
                                }
                            }
                            // Process row panel
                            else if (item is FlowRibbonRowPanel)
                            {
                                FlowRibbonRowPanel rp = (FlowRibbonRowPanel)item;
                                // Members are flattened with new-item creation on and the panel
                                // itself is dropped, so the grouping pass rebuilds rows from
                                // scratch.
                                GetReflowItems(rp.Items, true, bRemoveSeparators, bForceShowText, ParentItem, ref ReflowItems, bUpdatingTheme);
                                continue; // No matter what the item had to be a new constructed item
                            }
                            // Process foldpanel
                            else if (item is RibbonFoldPanel)
                            {
                                RibbonRowPanel rowPanel = null;
                                // In Small, Compact and Large appearance, a fold panel's items are
                                // inlined into the flat list.
                                if ((FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Small) || 
									(FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Compact) ||
									(FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Large))
                                {
                                    rowPanel = (RibbonFoldPanel)item;
                                    GetReflowItems(rowPanel.Items, bCreateNewItems, bRemoveSeparators, bForceShowText, ParentItem, ref ReflowItems, bUpdatingTheme);
                                    continue;
                                }
                                else
                                {
                                    // Other appearances keep the fold panel. Its contents are
                                    // flattened into a separate list, and a new fold panel is
                                    // built only when that list differs from the original
                                    // contents, so an unchanged panel stays the same instance.
                                    RibbonItemCollection foldedItems = new RibbonItemCollection();
                                    RibbonFoldPanel fp = (RibbonFoldPanel)item;
                                    GetReflowItems(fp.Items, bCreateNewItems, bRemoveSeparators, bForceShowText, ParentItem, ref foldedItems, bUpdatingTheme);

                                    if (!IsItemsCollectionEqual(fp.Items, foldedItems))
                                    {
                                        fp = new RibbonFoldPanel();
                                        foreach (RibbonItem foldedItem in foldedItems)
                                        {
                                            fp.Items.Add(foldedItem);
                                        }
                                        ribbonItem = fp;
                                    }
                                }
                            }

                            // If we showed this guy expanded, but we are now showing collapsed, then use the expanded item
                            if (bMustCreateNewItem && ribbonItem is IFlowRibbonExpandedCommandItem)
                            {
                                IFlowRibbonExpandedCommandItem cCollapasbleItem = (IFlowRibbonExpandedCommandItem)ribbonItem;
                                // Copy over the command properties
                                RibbonButton newItem;
                                IFlowRibbonExpandedCommandItem imNewItem;
                                // Reuses the displayed button with the same Id when it is of the
                                // needed type. Successive reflows then keep the same instances, so
                                // IsItemsCollectionEqual can find the layout unchanged.
                                RibbonItem tempItem = FindItem(base.Items, ribbonItem.Id);
                                // Checkable commands become toggle buttons carrying the current
                                // checked state; all others become plain buttons.
                                if (ribbonItem is RibbonCommandItem && ((RibbonCommandItem)ribbonItem).IsCheckable)
                                {
                                    FlowRibbonToggleButton temp = tempItem as FlowRibbonToggleButton ?? new FlowRibbonToggleButton();
                                    temp.IsChecked = ((RibbonCommandItem)ribbonItem).IsChecked;
                                    imNewItem = temp;
                                    newItem = temp;
                                }
                                else
                                {
                                    FlowRibbonButton temp = tempItem as FlowRibbonButton ?? new FlowRibbonButton();
                                    imNewItem = temp;
                                    newItem = temp;
                                }

                                // Links the source command to the button that represents it.
                                // IsItemInExpandableParent compares against this link while the
                                // flyout is expanded.
                                cCollapasbleItem.ExpandedItem = newItem;
                                newItem.Id = ribbonItem.Id;
                                newItem.Image = ribbonItem.Image;
                                newItem.LargeImage = ribbonItem.LargeImage;
                                newItem.IsVisible = ribbonItem.IsVisible;
                                newItem.IsEnabled = ribbonItem.IsEnabled;
                                newItem.Text = ribbonItem.Text;
                                newItem.ShowImage = ribbonItem.ShowImage;
                                newItem.ToolTip = ribbonItem.ToolTip;
                                newItem.Size = ribbonItem.Size;
                                newItem.ShowText = ribbonItem.ShowText; 
                                newItem.Highlight = ribbonItem.Highlight;
                                // The behavior of the expanded/collapased items is to always have them have their size match the current button state (flyout when we do that for the current item set, maybe) 
                                newItem.Orientation = (newItem.Size == RibbonItemSize.Standard ? Orientation.Horizontal : Orientation.Vertical);

                                // ParentItem is the expandable parent when called from its flyout,
                                // or whatever parent was passed down otherwise. IsExpandedItem is
                                // true only when the item was reached through a flyout or a row
                                // panel.
                                imNewItem.ParentItem = ParentItem;
                                imNewItem.IsExpandedItem = bCreateNewItems;

                                // Should NOT be vertical unless we are full canned size=large item, not when we are folded
                                if (imNewItem.IsExpandedItem && newItem.Size == RibbonItemSize.Large && !newItem.ShowText)
                                {
                                    newItem.ShowText = true;
                                }
                                // On the top-level auto-collapse path, the new button takes its
                                // text visibility, size and orientation from the split button it
                                // replaces, not from the child. bForceShowText forces the text on.
                                if (!bCreateNewItems)
                                {
                                    newItem.ShowText = (item.ShowText || bForceShowText);
                                    // Set text on the new item based upon the old item, not the original settings
                                    newItem.Size = item.Size;
                                    newItem.LargeImage = ribbonItem.LargeImage;
                                    if (item is RibbonButton)
                                    {
                                        newItem.Orientation = ((RibbonButton)item).Orientation;
                                    }
                                }
                                ribbonItem = newItem;
                            }
                            // This is the original item, a rebuilt fold panel, or a stand-alone
                            // button.
                            ReflowItems.Add(ribbonItem);
                        }
                    }
                }
            }
            // If we have items that can separate themselves, we may have
            // a separator next to another separator
            RemoveConsecutiveSeparators(ref ReflowItems);
        } // GetReflowItems

        private void RemoveConsecutiveSeparators(ref RibbonItemCollection ReflowItems)
        {
            // Tidies a flat list in place. It removes trailing separators and breaks, collapses
            // each run of adjacent separators to one, and removes a separator at the very start.
            // Example: [A, Sep, Sep, B, Sep] becomes [A, Sep, B].
            int LastItemIndex = ReflowItems.Count - 1;
            bool bLastItem = false;
            RibbonSeparator lastSeparator = null;

            // Remove any separators that appear on the end of the item collection
            while (LastItemIndex >= 0 && (ReflowItems[LastItemIndex] is RibbonPanelBreak || ReflowItems[LastItemIndex] is RibbonSeparator))
            {
                ReflowItems.RemoveAt(LastItemIndex);
                LastItemIndex--;
            }

            // Remove any separators that appear directly after one another
            while (LastItemIndex >= 0)
            {
                // Scans backwards. Every removal hits either the current position or an item
                // already passed at a higher index, so the decreasing index stays valid.
                RibbonItem testItem = ReflowItems[LastItemIndex];
                if (testItem is RibbonPanelBreak)
                {
                    // A break directly followed by a separator drops that separator; the break
                    // itself is kept.
                    if (bLastItem)
                    {
                        ReflowItems.Remove(lastSeparator);
                    }
                    bLastItem = true;
                    lastSeparator = null;
                }
                else if (testItem is RibbonSeparator)
                {
                    RibbonSeparator second = testItem as RibbonSeparator;
                    if (bLastItem)
                    {
                        // Remove the second separator, unless this one is a panel separator
                        if (second.SeparatorStyle == RibbonSeparatorStyle.Line && lastSeparator != null)
                        {
                            // When the earlier separator is a line, it is kept and the later one
                            // removed; otherwise the earlier one, at the current index, is
                            // removed.
                            ReflowItems.Remove(lastSeparator);
                            lastSeparator = second;
                        }
                        else
                        {
                            ReflowItems.RemoveAt(LastItemIndex);
                        }
                    }
                    else
                    {
                        bLastItem = true;
                        lastSeparator = second;
                    }
                }
                else
                {
                    bLastItem = false;
                    lastSeparator = null;
                }
                --LastItemIndex;
            }

            // Remove any separators that appear at the beginning of the item collection (only 1 separator is needed)
            if (lastSeparator != null)
            {
                // lastSeparator is still set only when the first item is a separator, so that
                // leading separator is dropped.
                ReflowItems.RemoveAt(0);
            }
        }

        private bool IsItemsCollectionEqual(RibbonItemCollection firstItems, RibbonItemCollection secondItems)
        {
            // Compares two item lists position by position, and the counts must be equal. Any two
            // separators match, any two row breaks match, and row panels match when their items
            // match recursively. Every other pair must be the same instance.
            if (firstItems.Count != secondItems.Count)
                return false;

            int nCount = firstItems.Count;
            for (int i = 0; i < nCount; i++)
            {
                RibbonItem firstItem = firstItems[i];
                RibbonItem secondItem = secondItems[i];

                if (!(firstItem is RibbonSeparator) || !(secondItem is RibbonSeparator))
                {
                    if (!(firstItem is RibbonRowBreak) || !(secondItem is RibbonRowBreak))
                    {
                        if (firstItem is RibbonRowPanel && secondItem is RibbonRowPanel)
                        {
                            RibbonRowPanel firstRowPanel = firstItem as RibbonRowPanel;
                            RibbonRowPanel secondRowPanel = secondItem as RibbonRowPanel;
                            if (!IsItemsCollectionEqual(firstRowPanel.Items, secondRowPanel.Items))
                                return false;
                        }
                        else
                        {
                            if (!ReferenceEquals(firstItem, secondItem))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        private RibbonItem GetNextRibbonItem(RibbonItemCollection rowItems, int index)
        {
            // Returns the next visible item after index, or null when a panel break, a visible
            // separator or the end of the list comes first. Invisible items are skipped.
            while (++index < rowItems.Count)
            {
                RibbonItem item = rowItems[index];
                if (item is RibbonPanelBreak)
                {
                    return null; // Panel Break
                }
                if (item.IsVisible)
                {
                    if (item is RibbonSeparator)
                    {
                        return null;
                    }
                    return item;
                }
            }
            return null; // No more items
        }

        // A row is short if its dimension is less then or equal to the minimum dimension
        private int MinWidthRow(int[] widthArray)
        {
            // Ties go to the lowest index, and an all-equal array returns row 0.
            int shortRow = 0;
            int minDimension = widthArray[0];
            int index = 0;
            foreach (int width in widthArray)
            {
                if (width < minDimension)
                {
                    minDimension = width;
                    shortRow = index;
                }
                ++index;
            }
            return shortRow;
        }

        // A row is long if its dimension is greater then or equal to the maximum dimension
        private int MaxWidthRow(int[] widthArray)
        {
            // Starts from 0, so an all-zero array returns row 0; ties also go to the lowest index.
            int tallRow = 0;
            int maxDimension = 0;
            int index = 0;
            foreach (int width in widthArray)
            {
                if (width > maxDimension)
                {
                    maxDimension = width;
                    tallRow = index;
                }
                ++index;
            }
            return tallRow;
        }

        private int FindMaxWidth(int[] widthArray)
        {
            int maxDimension = 0;
            foreach (int width in widthArray)
            {
                if (width > maxDimension)
                {
                    maxDimension = width;
                }
            }
            return maxDimension;
        }

        private bool WidthsMatch(int[] widthArray)
        {
            // Zero widths before the first non-zero width are ignored, and an all-zero array
            // counts as matching.
            int matchingDimension = 0;
            foreach (int width in widthArray)
            {
                if (matchingDimension == 0)
                {
                    matchingDimension = width; // First is assumed to match
                }
                else if (width != matchingDimension)
                {
                    return false;
                }
            }
            return true;
        }

        private bool HasEmptyColumn(bool[] emptyColumnArray)
        {
            // True when any row is still marked empty.
            foreach (bool bEmpty in emptyColumnArray)
            {
                if (bEmpty)
                    return true;
            }
            return false;
        }

        // We should have the RibbonPanel between Standard and Narrow, and a Custom width for determining between Wide and Narrow
        private int MeasureItemWidth(RibbonItem item, Typeface typeface, double fontSize, bool bFlowVertical)
        {
            // Estimates an item's width in pixels for the grouping passes; null and invisible
            // items count as 0. Combos use FlowWidth, then Width, then 200, and galleries use
            // their flow width, with the gallery resized as a side effect. Other items combine an
            // image size, a text width and a size-dependent offset, with Compact and TextOff
            // measured as standard and Large as large. Example: a horizontal standard button that
            // is not a list button, with 40-pixel text, gives 8 + 40 + 9 + 16 = 73.
            if (item == null || !item.IsVisible)
                return 0;

            if (item is FlowRibbonCombo)
            {
                FlowRibbonCombo combo = (FlowRibbonCombo)item;
                if (combo.FlowWidth >= 0)
                    return combo.FlowWidth;
                else if (combo.Width >= 0)
                    return (int)combo.Width;
                else
                    return 200;
            }

            if (item is FlowRibbonGallery)
            {
                return SetAndCalculateGalleryWidth((FlowRibbonGallery) item);
            }

            int width = 0;

            RibbonItemSize itemsize = item.Size;

            switch (FlowRibbonControl.GetRibbonAppearance())
            {
                case RibbonAppearance.Compact:
                case RibbonAppearance.TextOff:
                    itemsize = RibbonItemSize.Standard;
                    break;
                case RibbonAppearance.Large:
                    itemsize = RibbonItemSize.Large;
                    break;
            }

            bool bNarrowSize = (itemsize == RibbonItemSize.Standard);
            int imageSize = bNarrowSize ? 8 : 14;
            int textOffset = itemsize == RibbonItemSize.Standard ? 16 : 32;
            int TextWidth = 0;
            bool bVisibleText = false;
            if (FlowRibbonControl.CurrentRibbon() != null)
            {
                // Text is measured only when the ribbon shows item text, the item shows its text,
                // and the appearance is not Large. With no current ribbon, text is never measured.
                bVisibleText = (FlowRibbonControl.CurrentRibbon().IsItemTextVisible && item.ShowText && !(FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Large));
            }

            RibbonListButton listButton = item as RibbonListButton;
            if (bVisibleText)
            {
                String text = item.Text;
                // A synchronized list button at standard size can show any of its items' text, so
                // the text with the most characters is measured instead of the button's own.
                if (bNarrowSize && listButton != null && listButton.IsSynchronizedWithCurrentItem)
                {
                    // Measure the longest text among the list items
                    int longest = 0;
                    foreach (RibbonItem temp in listButton.Items)
                    {
                        if (temp.Text != null && temp.Text.Length > longest)
                        {
                            longest = temp.Text.Length;
                            text = temp.Text;
                        }
                    }
                }

                if (text != null)
                {
                    // Fixed at 1.0 rather than taken from the display.
                    double pixelsPerDip = 1.0;
                    FormattedText formattedText = new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        fontSize,
                        Brushes.Black,
                        pixelsPerDip);

                    TextWidth = (int) formattedText.Width;
                }
            }

            // Items that are neither list buttons nor buttons are measured as vertical.
            bool bVertical = true;
            // List buttons add a 9-pixel margin: to the total in horizontal flow, or to the text
            // width in vertical flow when a standard-size button shows text.
            if (listButton != null)
            {
                // Assume that items in a row list are small images and 
                // always stacked horizontally
                if (!bFlowVertical)
                {
                    width += 9;
                }
                else if (bNarrowSize && bVisibleText)
                {
                    TextWidth += 9;
                }
                bVertical = listButton.Orientation == Orientation.Vertical;
            }
            else if (item is RibbonButton)
            {
                RibbonButton button = (RibbonButton)item;
                bVertical = button.Orientation == Orientation.Vertical;
            }

            if (bVertical)
            {
                // A vertical layout stacks image over text, so the wider of text and offset
                // decides. Example: a large button with 30-pixel text gives max(30, 32) = 32.
                width += Math.Max(TextWidth, textOffset);
            }
            else if (TextWidth > 0)
            {
                width += imageSize + TextWidth + 9 + textOffset; // 9px margin
            }
            else
            {
                width += imageSize + textOffset;
            }

            // Debug trace, enabled through the static m_bDPrint flag.
            if (m_bDPrint)
            {
                String message = "     MeasureItemWidth=" + width.ToString();
                if (item.Text != null)
                    message += ", " + item.Text;
                Trace.WriteLine(message);
            }

            return width;
        }

        private int SetAndCalculateGalleryWidth(FlowRibbonGallery gallery)
        {
            // Window display mode, with FlowWindowWidth as the width, is used only in Small and
            // TextOff appearance when that width is set. Otherwise the gallery stays in column
            // mode, using FlowWidth when positive or 200. Width and DisplayMode are written only
            // when they change.
            GalleryDisplayMode mode = GalleryDisplayMode.Column;
            int width = 200;
            if (gallery.FlowWindowWidth > 0 && (FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Small || FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.TextOff))
            {
                mode = GalleryDisplayMode.Window;
                width = gallery.FlowWindowWidth;
            }
            else if (gallery.FlowWidth > 0)
            {
                width = gallery.FlowWidth;
            }

            if (gallery.Width != width)
            {
                gallery.Width = width;
            }

            if (gallery.DisplayMode != mode)
            {
                gallery.DisplayMode = mode;
            }

            return width;
        }

        private bool IsStandardHeight(RibbonItem item)
        {
            // A gallery with a window width counts as standard height only in Small and Compact
            // appearance; other galleries count only in column mode. Other items are standard when
            // the ribbon's item size or their own size is Standard, and always when there is no
            // current ribbon.
            bool bStandardHeight = true;
            if (item is RibbonGallery)
            {
                FlowRibbonGallery gallery = item as FlowRibbonGallery;
                if(gallery != null && gallery.FlowWindowWidth > 0)
                    bStandardHeight = (FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Small || FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Compact);
                else
                    bStandardHeight = gallery.DisplayMode == GalleryDisplayMode.Column;
            }
            else if (FlowRibbonControl.CurrentRibbon() != null)
            {
                bStandardHeight = FlowRibbonControl.CurrentRibbon().ItemSize == RibbonItemSize.Standard || item.Size == RibbonItemSize.Standard;
            }
            return bStandardHeight;
        }
        #endregion

        #region Collapse Items

        private void CompressItems(RibbonItemCollection[] itemArray, int firstItem, int numItems, ref RibbonItemCollection PanelItems, RibbonSeparator placeHolderItem)
        {
            // Removes numItems items starting at firstItem and inserts one FlowRibbonRowPanel in
            // their place, holding the rows in order separated by row breaks. Rows that got no
            // item receive the shared spacer when one is given; otherwise they are left out.
            // Example: rows [A] and [B, C] plus an empty third row, with a spacer, give A, break,
            // B, C, break, spacer.
            if (m_bDPrint)
            {
                Trace.WriteLine("      CompressItems:  firstItem=" + firstItem.ToString() + ", numItems=" + numItems.ToString());
            }

            while ((numItems--) > 0)
            {
                PanelItems.RemoveAt(firstItem);
            }
            FlowRibbonRowPanel rowPanel = new FlowRibbonRowPanel();
            bool bRowAdded = false;
            foreach (RibbonItemCollection sourceRow in itemArray)
            {
                if (sourceRow == null && placeHolderItem != null)
                {
                    if (bRowAdded)
                    {
                        rowPanel.Items.Add(new RibbonRowBreak());
                    }
                    rowPanel.Items.Add(placeHolderItem);
                    bRowAdded = true;
                }
                else if (sourceRow != null)
                {
                    if (bRowAdded)
                    {
                        rowPanel.Items.Add(new RibbonRowBreak());
                    }
                    foreach (RibbonItem item in sourceRow)
                    {
                        rowPanel.Items.Add(item);
                    }
                    bRowAdded = true;
                }
            }
            PanelItems.Insert(firstItem, rowPanel);
        }

        /// <summary>
        /// Static, so it affects ReflowNormal for every panel source; each pass reads it once at
        /// the start.
        /// </summary>
        public static bool FillColumn
        {
            get
            {
                return m_bFillColumn;
            }
            set
            {
                m_bFillColumn = value;
            }
        }

        #endregion

        public static bool IsFlowPlaceHolder(RibbonItem item)
        {
            // Reference comparison with the two shared spacers, so only those exact instances
            // count.
            return item == m_SmallPlaceHolderItem || item == m_LargePlaceHolderItem;
        }
    } 

    #endregion
}
