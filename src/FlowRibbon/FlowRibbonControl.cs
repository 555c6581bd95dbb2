/*
 * Hosts a flow ribbon that re-lays out its panels when the ribbon appearance or dock side changes,
 * plus helpers for editing context menus and tracing ribbon contents. Every FlowRibbonControl
 * registers itself in a static list. Appearance settings are held in static fields that all
 * ribbons share: SetFlowParameters writes them, UpdateOverrideProperties copies them onto each
 * control, and ReflowPanel passes them to each FlowRibbonPanelSource. The current ribbon is
 * reflowed at once, while the others are only flagged through NeedsReflow and reflow later.
 * Context menu open and close are paired so that a panel the user showed or hid from the menu can
 * be found and toggled.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;

using Autodesk.Windows;
using Autodesk.Internal;
using Autodesk.Internal.Windows;

namespace Autodesk.Ribbon.FlowRibbon
{
    /// <summary>
    /// Acts as its own host window, so the base control gets size and move notifications from this
    /// instance's HostSizeChanged and Moved events.
    /// </summary>
    public class FlowRibbonControl : Autodesk.Windows.RibbonControl, IRibbonControlHostWindow
	{
		#region Ribbon Host Interface
		public event EventHandler<RibbonHostWindowSizeEventArgs> HostSizeChanged;
		public event EventHandler Moved;

		/// <summary>
		/// Raises HostSizeChanged only when there is at least one subscriber; otherwise the call
		/// does nothing.
		/// </summary>
		private void _HostWindowResized(Size newSize)
		{
			if (HostSizeChanged != null)
			{
				HostSizeChanged(this, new RibbonHostWindowSizeEventArgs(newSize));
			}
		}

		private void _HostWindowMoved()
		{
			if (Moved != null)
			{
				Moved(this, new EventArgs());
			}
		}

		/// <summary>
		/// Fans one host-window resize out to every registered ribbon, and each ribbon raises its
		/// own HostSizeChanged with the same size.
		/// </summary>
		public static void HostWindowResized(Size newSize)
		{
			foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
			{
				flowRibbonCtrl._HostWindowResized(newSize);
			}
		}

		public static void HostWindowMoved()
		{
			foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
			{
				flowRibbonCtrl._HostWindowMoved();
			}
		}
		#endregion
		
		/// <summary>
		/// Set on context-menu open. When true, the close handler skips its handlers and panel
		/// tracking, so a menu shown by a subclass is not treated as a panel toggle.
		/// </summary>
		private bool m_bContextMenuHosted;

		/// <summary>
		/// Re-registers three base properties for this type with layout-affecting, inheriting
		/// metadata and callbacks that copy each new value to every other registered ribbon.
		/// </summary>
		static FlowRibbonControl()
		{
			FrameworkPropertyMetadataOptions options =
				FrameworkPropertyMetadataOptions.AffectsMeasure |
				FrameworkPropertyMetadataOptions.AffectsArrange |
				FrameworkPropertyMetadataOptions.AffectsParentMeasure |
				FrameworkPropertyMetadataOptions.AffectsParentArrange |
				FrameworkPropertyMetadataOptions.Inherits;

			RibbonControl.AutoHideModeProperty.AddOwner(typeof(FlowRibbonControl),
				new FrameworkPropertyMetadata(default(RibbonAutoHideMode), options, new PropertyChangedCallback(OnAutoHideModePropertyChanged)));
			RibbonControl.ShowPanelTitleInHorizontalRibbonProperty.AddOwner(typeof(FlowRibbonControl),
				new FrameworkPropertyMetadata(true, options, new PropertyChangedCallback(OnShowPanelTitleInHorizontalRibbonPropertyChanged)));
			RibbonControl.ShowPanelTitleInVerticalRibbonProperty.AddOwner(typeof(FlowRibbonControl),
				new FrameworkPropertyMetadata(true, options, new PropertyChangedCallback(OnShowPanelTitleInVerticalRibbonPropertyChanged)));

			// Process-wide setting applied once, when this type is first initialized.
			ComponentManager.AreItemsTopJustifiedInVerticalRibbon = true;
		}

		public FlowRibbonControl()
			:
			base()
		{
			// Registers the instance as its own host window before adding it to the shared static
			// list used by every static fan-out method.
			this.HostWindow = this;
			mRibbons.Add(this);

			this.ContextMenuOpened += new EventHandler<RibbonContextMenuEventArgs>(_RibbonControl_ContextMenuOpened);
			this.ContextMenuClosed += new EventHandler<RibbonContextMenuEventArgs>(_RibbonControl_ContextMenuClosed);
		}

		public override string ToString()
		{
			return this.Id;
		}

		/// <summary>
		/// Virtual entry point for subclasses. The base version only applies the shared item-size
		/// and text overrides and fills in tab names.
		/// </summary>
		public virtual void InitFlow()
		{
			InitLocalData();
		}

		/// <summary>
		/// Applies two of the three shared overrides. Item orientation is set only by
		/// UpdateOverrideProperties and SetItemOrientation.
		/// </summary>
		private void InitLocalData()
		{
			// Set custom item size
			this.ItemSize = m_ItemSize;

			// Set custom show text setting
			this.NullableIsItemTextVisible = m_bShowText;

			foreach (RibbonTab tab in Tabs)
			{
				if (m_bDPrint)
					Trace.WriteLine("========> Tab: " + tab.Title);

				// Some tabs aren't assigned a name - this is used for tracking/telemetry so assign the ribbon's name if this is the case
				if (String.IsNullOrEmpty(tab.Name))
				{
					// Tabs with a null or empty Name take the ribbon's own Name, so every tab ends
					// up with some non-empty name when the ribbon has one.
					tab.Name = this.Name;
				}
			}
		}

		/// <summary>
		/// The inequality test stops endless recursion: setting the property on another ribbon
		/// fires this callback again, but by then the ribbons that were already updated are equal
		/// and are skipped.
		/// </summary>
		private static void OnAutoHideModePropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
		{
			FlowRibbonControl owner = obj as FlowRibbonControl;
			if (owner != null)
			{
				RibbonAutoHideMode newAutoHideVal = owner.AutoHideMode;

				foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
				{
					if (newAutoHideVal != flowRibbonCtrl.AutoHideMode)
					{
						flowRibbonCtrl.AutoHideMode = newAutoHideVal;
					}
				}
			}
		}

		private static void OnShowPanelTitleInHorizontalRibbonPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
		{
			FlowRibbonControl owner = obj as FlowRibbonControl;
			if (owner != null)
			{
				Boolean newBoolVal = owner.ShowPanelTitleInHorizontalRibbon;

				foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
				{
					if (newBoolVal != flowRibbonCtrl.ShowPanelTitleInHorizontalRibbon)
					{
						flowRibbonCtrl.ShowPanelTitleInHorizontalRibbon = newBoolVal;
					}
				}
			}
		}

		private static void OnShowPanelTitleInVerticalRibbonPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
		{
			FlowRibbonControl owner = obj as FlowRibbonControl;
			if (owner != null)
			{
				Boolean newBoolVal = owner.ShowPanelTitleInVerticalRibbon;

				foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
				{
					if (newBoolVal != flowRibbonCtrl.ShowPanelTitleInVerticalRibbon)
					{
						flowRibbonCtrl.ShowPanelTitleInVerticalRibbon = newBoolVal;
					}
				}
			}
		}

		/// <summary>
		/// Item orientation follows the shared appearance. Large uses the ribbon's own orientation,
		/// Small on a vertical ribbon forces Horizontal, and every other case gives null. For
		/// example, Small on a horizontal ribbon stays null.
		/// </summary>
		public void SetItemOrientation()
		{
			Orientation? newOrientation = new Orientation?();
			if (FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Large)
			{
				newOrientation = new Orientation?(this.RibbonOrientation);
			}
			else
			{
				if (FlowRibbonControl.GetRibbonAppearance() == RibbonAppearance.Small)
				{
					if (this.RibbonOrientation == Orientation.Vertical)
					{
						newOrientation = new Orientation?(Orientation.Horizontal);
					}
				}
			}

			// Sets the property and forces a layout pass only when the computed value differs, so
			// repeated calls with no change cost nothing.
			if (newOrientation != this.ItemOrientation)
			{
				this.ItemOrientation = newOrientation;
				this.UpdateLayout();
			}
		}

		public void ReflowTabs()
		{
			ReflowTabs(true);
		}

        /// <summary>
        /// Reflows only visible tabs. Panels on hidden tabs keep their NeedsReflow flag until a
        /// later call reaches them. With force false, only panels already flagged are reflowed.
        /// </summary>
        public void ReflowTabs(bool force, bool bUpdatingTheme = false)
        {
			SetItemOrientation();

			// For each visible tab
			foreach (RibbonTab tab in Tabs)
			{
				if (tab.IsVisible)
				{
					if (m_bDPrint)
					{
						Trace.WriteLine("========> Reflow Tab: " + tab.Title);
					}

					foreach (RibbonPanel panel in tab.Panels)
					{
						if (panel.Source is FlowRibbonPanelSource)
						{
							FlowRibbonPanelSource panelSource = (FlowRibbonPanelSource)panel.Source;

							if (force || panelSource.NeedsReflow)
							{
								this.ReflowPanel(panel, bUpdatingTheme);
							}
						}
					}
				}
			}

            // Runs after all panels are reflowed, so the height is recomputed from the new layout.
            ResetHeight();
        }

        public void ReflowPanel(RibbonPanel panel, bool bUpdatingTheme = false)
        {
            // A hidden panel is not measured now. It is flagged so that a later ReflowTabs(false)
            // picks it up once it is visible.
            if (!panel.IsVisible)
            {
                if (panel.Source is FlowRibbonPanelSource)
                {
                    ((FlowRibbonPanelSource)panel.Source).NeedsReflow = true;
                }

                return;
            }

            // Record the default style and font so the string can be measured against it
            System.Windows.Media.Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            double emSize = FontSize;

            // The typeface is built fresh from the current font properties, unlike the cached
            // Typeface property, so font changes since the last call are reflected in the text
            // measurement.
            RibbonPanelSource panelSource = panel.Source;

			if (FlowRibbonControl.m_bDPrint)
			{
				Trace.WriteLine("=====>" +
					panelSource.Title + ", " +
					FlowRibbonControl.GetRibbonAppearance().ToString() +
					", Vert=" + m_bFlowVertical.ToString() +
					", O=" + this.RibbonOrientation.ToString() +
					", ItemO=" + this.ItemOrientation.ToString() +
					", Text=" + FlowRibbonControl.m_bShowText.ToString() +
					", R=" + FlowRibbonControl.m_RibbonRows.ToString() +
					", RemoveSep=" + FlowRibbonControl.m_bRemoveSeparators.ToString() +
					", ForceText=" + FlowRibbonControl.m_bForceShowText.ToString());
			}

            // Flow the ribbon items
            if (panelSource is FlowRibbonPanelSource)
            {
				// Reflow based on current flow standard
                FlowRibbonPanelSource frps = (FlowRibbonPanelSource)panelSource;

				// All layout inputs here are the shared static values last written by
				// SetFlowParameters, so every ribbon flows its panels the same way.
				frps.Reflow(m_bFlowVertical, m_bRemoveSeparators, m_bForceShowText, m_RibbonRows, typeface, emSize, bUpdatingTheme);
            }
        }

		/// <summary>
		/// Returns the first MenuItem whose Header equals the given object, skipping entries that
		/// are not MenuItems. Returns null when there is no match.
		/// </summary>
		protected MenuItem FindMenuItemUsingHeader(ItemCollection itemCollection, Object item)
		{
			foreach ( Object obj in itemCollection)
			{
				MenuItem itemMenu = obj as MenuItem;
				if (itemMenu != null)
				{
					if (itemMenu.HasHeader && itemMenu.Header.Equals(item))
					{
						return itemMenu;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Debug-only dump to the trace output. Separators print as a dashed line, and MenuItems
		/// print their header and command parameter when present.
		/// </summary>
		public static void PrintItemCollection(ItemCollection itemCollection, string title)
		{
			Trace.WriteLine ("PrintItemCollection: " + title + ", " + itemCollection.Count.ToString ());
			foreach ( Object obj in itemCollection)
			{
				if ( obj is Separator )
				{
					Trace.WriteLine ("  ------- Separator  ----------");
				}
				else
				{
					MenuItem menuItem = obj as MenuItem;
					// Non-MenuItem entries, or MenuItems without a header, print as an empty name.
					Object item = ((menuItem != null) && menuItem.HasHeader) ? menuItem.Header : "";
					Object cmdParam = ((menuItem != null) && (menuItem.CommandParameter != null)) ? ", cmdParam=" + menuItem.CommandParameter.ToString () : "";
					Trace.WriteLine ("  " + item + cmdParam);
				}
			}

			Trace.WriteLine ("");
		}

		/// <summary>
		/// The returned index counts every entry, separators included, so it can be used directly
		/// with Insert and RemoveAt on the same collection. The parameter is matched by its
		/// ToString text, and the method returns -1 when nothing matches.
		/// </summary>
		public static int FindMenuItemUsingCommandParameter(ItemCollection itemCollection, string commandParameter)
		{
			int index = 0;

			foreach ( Object obj in itemCollection)
			{
				MenuItem menuItem = obj as MenuItem;

				if ( (menuItem != null) && (menuItem.CommandParameter != null) && (commandParameter == menuItem.CommandParameter.ToString ()) )
				{
					return index;
				}

				index +=1;
			}

			return -1;
		}

		public static void AddItemBelowCommand( ItemCollection itemCollection, string commandParameter, Object newItem)
		{
			int index = FindMenuItemUsingCommandParameter(itemCollection, commandParameter);

			if ( index >= 0 )
			{
				// Inserts directly after the matched entry. If no entry matches, the new item is
				// appended at the end instead.
				index+=1;
				itemCollection.Insert(index, newItem);
			}
			else
			{
				itemCollection.Add( newItem );
			}
		}

		//Remove duplicate separators, separators at the beginning and separators at the end
		public static void RemoveDupSeparators( ItemCollection itemCollection)
		{
			// Walks backward so that removals never shift entries not yet visited, and the Count
			// test sees the current, already-shrunk size. Example: [Sep, A, Sep, Sep, B, Sep]
			// loses the last Sep, then one of the middle pair, then the first Sep, giving [A, Sep,
			// B].
			for (int i = itemCollection.Count-1; i >= 0; --i)
			{
				if (itemCollection[i] as Separator != null)
				{
					bool bPossibleDup = ((i > 0) && ((itemCollection[i-1] as Separator) != null));

					bool bRemove = (i==0) || (i== (itemCollection.Count-1)) || ((itemCollection.Count>2) & bPossibleDup);

					if (bRemove)
        			{
                   		itemCollection.RemoveAt( i );
					}
				}
			}
		}

		// Only add a separator if one doesn't already exist
		public static int AddSeparator( ItemCollection itemCollection, int index, bool forceAfter, string tag)
		{
			// Never adds a leading separator. An index of zero or less is returned unchanged.
			if (index <= 0)
				return index;

			// At or past the end, a separator is appended only when forceAfter is set and the last
			// entry is not already a separator. The new Count is returned in either case.
			if (index >= itemCollection.Count)
			{
				if (forceAfter && ((itemCollection.Count == 0) || (itemCollection[itemCollection.Count-1] as Separator == null)))
					itemCollection.Add(new Separator() { Tag = tag });
				return itemCollection.Count;
			}

			// next item is a separator, don't double
			if (itemCollection[index] as Separator != null)
			{
				// When a separator already sits at the index, nothing is inserted and the same
				// index is returned, not index plus one.
				return index;
			}

			Separator s = new Separator();
			s.Tag = tag;
			itemCollection.Insert(index, s);

			// Returns the position just after the new separator, where the caller's next item
			// belongs. Example: [A, B] with index 1 becomes [A, Sep, B] and returns 2.
			return ++index;
		}

		// Remove all separators with the specified tag
		public static void RemoveSeparators( ItemCollection itemCollection, string tag)
		{
			// Backward walk, as in RemoveDupSeparators. A separator matches when its Tag's
			// ToString text equals the tag, and separators with a null Tag are kept.
			for (int i = itemCollection.Count-1; i >= 0; --i)
			{
				Separator s = itemCollection[i] as Separator;
				if ((s != null) && (s.Tag != null)  && (s.Tag.ToString() == tag) )
				{
					itemCollection.RemoveAt( i );
				}
			}
		}

        /// <summary>
        /// Base version reads nothing and returns false. Subclasses override it to restore
        /// settings.
        /// </summary>
        public virtual Boolean LoadRibbonSettings(XmlReader reader)
        {
            return false;
        }

        /// <summary>
        /// Base version writes nothing. Subclasses override it to persist settings for the given
        /// ribbon id.
        /// </summary>
        public virtual void SaveRibbonSettings(XmlWriter filename, string ribbonId)
        {
        }

        /// <summary>
        /// Handlers are called in the order they were added, on both menu open and close, unless a
        /// subclass hosts the menu.
        /// </summary>
        public void AddContextMenuHandler(IContextMenuHandler handler)
        {
            mContextMenuHandlers.Add(handler);
        }

		/// <summary>
		/// Records the titles of the panels visible on the current ribbon's active tab, so the
		/// close handler can tell which panel the menu showed or hid.
		/// </summary>
		private void _RibbonControl_ContextMenuOpened(object sender, RibbonContextMenuEventArgs e)
		{
			// Sanity check that the current app actually has a context menu to open
			if (e.ContextMenu == null)
			{
				return;
			}

			// A true result from a subclass override takes over the menu entirely: registered
			// handlers and panel tracking are skipped for both open and close.
			m_bContextMenuHosted = HostContextMenu(e);

			if (m_bContextMenuHosted)
				return;

			foreach (IContextMenuHandler handler in mContextMenuHandlers)
			{
				handler.RibbonControl_ContextMenuOpened(sender, e);
			}

			// The list is cleared on every open before it is refilled, so names left over from an
			// earlier close do not carry into this one.
			mVisiblePanelNames.Clear();
			FlowRibbonControl ribbon = FlowRibbonControl.CurrentRibbon();
			if (ribbon == null)
			{
				return;
			}

			Autodesk.Windows.RibbonTab activeTab = ribbon.ActiveTab;
			if (activeTab == null)
			{
				return;
			}

			foreach (RibbonPanel panel in activeTab.Panels)
			{
				if (panel.IsVisible)
				{
					mVisiblePanelNames.Add(panel.Source.Title);
				}
			}

		}

		/// <summary>
		/// Compares the panels visible now with those recorded at open. The first visible panel not
		/// recorded is treated as newly shown. If there is none and exactly one recorded name is
		/// left, that panel was hidden.
		/// </summary>
		private void _RibbonControl_ContextMenuClosed(object sender, RibbonContextMenuEventArgs e)
		{
			if (m_bContextMenuHosted)
				return;

			foreach (IContextMenuHandler handler in mContextMenuHandlers)
			{
				handler.RibbonControl_ContextMenuClosed(sender, e);
			}

			string determinedPanelName = "";
			bool hidePanel = false;
			FlowRibbonControl ribbon = FlowRibbonControl.CurrentRibbon();
			if ( ribbon == null)
			{
				return;
			}

			Autodesk.Windows.RibbonTab activeTab = ribbon.ActiveTab;
			if (activeTab == null)
			{
				return;
			}
         
			// Example: open with A, B and C visible, and the user hides B. Here A and C are
			// matched and removed, leaving [B], so B is toggled with hidePanel true.
			foreach (Autodesk.Windows.RibbonPanel panel in activeTab.Panels)
			{
				if (panel.IsVisible)
				{
					if (mVisiblePanelNames.Contains(panel.Source.Title))
					{
						mVisiblePanelNames.Remove(panel.Source.Title);
					}
					else
					{
						determinedPanelName = panel.Source.Title;
						break;
					}
				}
			}
			// When two or more recorded names are left unmatched, the change is ambiguous and no
			// panel is toggled.
			if (determinedPanelName == string.Empty && mVisiblePanelNames.Count == 1)
			{
				hidePanel = true;
				determinedPanelName = mVisiblePanelNames[0];
			}
			if (determinedPanelName != string.Empty)
			{
				ribbon.TogglePanelVisibility(determinedPanelName, hidePanel);
			}
		}

		// Virtual function for hosting callbacks
		protected virtual Boolean HostContextMenu(RibbonContextMenuEventArgs e)
		{
			// Base version never hosts the menu, so the default handler and panel tracking always
			// run.
			return false;
		}

        /// <summary>
        /// Returns the shared static appearance. It starts as Normal and is changed only through
        /// SetFlowParameters.
        /// </summary>
        public static RibbonAppearance GetRibbonAppearance()
        {
            return m_sRibbonAppearance;
        }

        public static void SetRibbonAppearance(RibbonAppearance appearance)
        {
			// Skips work only when the appearance is unchanged and a current ribbon exists. With
			// no current ribbon, the value is still stored, so SetCurrentRibbon can apply it
			// later.
			if ( (m_sRibbonAppearance == appearance) && FlowRibbonControl.CurrentRibbon() != null)
            {
                return;
            }

            SetFlowParameters( appearance, false );
        }

        /// <summary>
        /// Stores the appearance first, then returns early if there is no current ribbon. The flow
        /// settings are derived from the current ribbon's orientation and then applied to every
        /// registered ribbon.
        /// </summary>
        public static void SetFlowParameters(RibbonAppearance appearance, bool bUpdatingTheme = false)
        {
			m_sRibbonAppearance = appearance;

			FlowRibbonControl ctrl = FlowRibbonControl.CurrentRibbon();

			if ( ctrl == null )
			{
				return;
			}

			// Decides whether panel sources fill a column before starting the next one. Most
			// appearances set it to the opposite of vertical flow, and Compact and Large force it
			// off.
			Boolean bVerticalFillColumn = true;

			// Vertical flow is taken from the current ribbon only, and every other ribbon shares
			// the result.
			m_bFlowVertical = (ctrl.RibbonOrientation == Orientation.Vertical) ? true : false;
			switch( m_sRibbonAppearance )
			{
				// Reset to product default values 
				case RibbonAppearance.Normal:
					FlowRibbonControl.m_bShowText = null;	// null to reset to default, true/false to override to custom settings on current ribbon
					FlowRibbonControl.m_ItemSize = null;	// null to reset to default, RibbonItemSize.Large/Standard
					FlowRibbonControl.m_RibbonRows = 3;		// default will fit
					FlowRibbonControl.m_bRemoveSeparators = false;
					FlowRibbonControl.m_bForceShowText = false;
					FlowRibbonControl.m_itemOrientation = null;
					bVerticalFillColumn = !m_bFlowVertical;
					break;
				case RibbonAppearance.TextOff:
					FlowRibbonControl.m_bShowText = false;	// null to reset to default, true/false to override to custom settings on current ribbon
					FlowRibbonControl.m_ItemSize = null;	// null to reset to default, RibbonItemSize.Large/Standard
					FlowRibbonControl.m_RibbonRows = 3;		// default will fit
					FlowRibbonControl.m_bRemoveSeparators = false;
					FlowRibbonControl.m_bForceShowText = false;
					FlowRibbonControl.m_itemOrientation = null;
					bVerticalFillColumn = !m_bFlowVertical;
					break;
				// Small depends on orientation. A vertical ribbon gets 50 rows with forced text
				// and horizontal items, while a horizontal ribbon gets 2 rows without text. Both
				// use standard item size.
				case RibbonAppearance.Small:
					if (m_bFlowVertical)
					{
						FlowRibbonControl.m_bShowText = true;
						FlowRibbonControl.m_bRemoveSeparators = true;		// true = Only show separators that have the tag Legacy in the tag (kludge to workaround RibbonFlowStandard)
						FlowRibbonControl.m_RibbonRows = 50;		// multiple flowing together
						FlowRibbonControl.m_bForceShowText = true;
						FlowRibbonControl.m_itemOrientation = Orientation.Horizontal;
					}
					else
					{
						FlowRibbonControl.m_bShowText = false;
						FlowRibbonControl.m_bRemoveSeparators = false;
						FlowRibbonControl.m_RibbonRows = 2;
						FlowRibbonControl.m_bForceShowText = false;
						FlowRibbonControl.m_itemOrientation = null;
					}
					FlowRibbonControl.m_ItemSize = RibbonItemSize.Standard;
					bVerticalFillColumn = !m_bFlowVertical;
					break;
				case RibbonAppearance.Compact:
					FlowRibbonControl.m_bShowText = false;	// false = override bLastRowText
					FlowRibbonControl.m_ItemSize =  RibbonItemSize.Standard;	// standard = override sizes to standard (small)
					FlowRibbonControl.m_RibbonRows = 1;
					bVerticalFillColumn = false;
					FlowRibbonControl.m_bRemoveSeparators = true;		// true = Only show separators that have the tag Legacy in the tag (kludge to workaround RibbonFlowStandard)
					FlowRibbonControl.m_bForceShowText = false;
					FlowRibbonControl.m_itemOrientation = null;
					break;
				case RibbonAppearance.Large:
					FlowRibbonControl.m_bShowText = false;
					FlowRibbonControl.m_ItemSize = Autodesk.Windows.RibbonItemSize.Large;
					// Example: a vertical ribbon in Large gets 1 row, and a horizontal one gets 2.
					FlowRibbonControl.m_RibbonRows = m_bFlowVertical ? 1 : 2;
					bVerticalFillColumn = false;
					FlowRibbonControl.m_bRemoveSeparators = true;
					FlowRibbonControl.m_bForceShowText = false;
					FlowRibbonControl.m_itemOrientation = ctrl.RibbonOrientation;
					break;
			}

			// A static setting on the panel source type, so it affects every panel source and not
			// just the current ribbon's.
			FlowRibbonPanelSource.FillColumn = bVerticalFillColumn;

			// Update override properties
			foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
			{
				// Runs before any reflow, so each ribbon's item size, text and orientation
				// overrides already match the new appearance when its panels are measured.
				flowRibbonCtrl.UpdateOverrideProperties();
			}

			// Set a flag for flow info has changed (e.g. size, orienation, break points, etc.)
			FlowRibbonControl.SetNeedToReflowAllRibbons();

			// Reflow the current ribbon first since it's visible
			ctrl.ReflowTabs ( true, bUpdatingTheme );
			// Of all ribbons, only the current one is reflowed here. The others keep their
			// NeedsReflow flags until they are reflowed themselves.
			ctrl.UpdateLayout ();

			//Record CIP_RibbonAppearance Change
			ctrl.RecordCIP_RibbonAppearance((int) m_sRibbonAppearance);
			
			//Send Event for Ribbon Appearance Changed.
			ctrl.AppearanceChanged((int) m_sRibbonAppearance);
			// Subclass hooks run first, then the process-wide event fires with the appearance as
			// an int.
			FlowRibbonEvents.Instance.Fire_RibbonAppearanceChanged((int)m_sRibbonAppearance);
        }

		// assigns override properties which take precedence over panel sources
		public void UpdateOverrideProperties()
		{
			// Copies the three shared overrides onto this control. A null value clears that
			// override so the default is used.
			this.NullableIsItemTextVisible = FlowRibbonControl.m_bShowText;
			this.ItemSize = FlowRibbonControl.m_ItemSize;
			this.ItemOrientation = FlowRibbonControl.m_itemOrientation;
		}

		/// <summary>
		/// When the current ribbon moves between the top and a side, all ribbons are flagged for
		/// reflow. Only RibbonDock.Top counts as horizontal.
		/// </summary>
		public static void DockRibbon( RibbonDock dock, Boolean bECO84_UpdateAppearance)
		{
			FlowRibbonControl ctrl = FlowRibbonControl.CurrentRibbon();

			bool bUpdateNeeded = false;

			// With no current ribbon, the dock is still set on every ribbon, but no reflow or
			// appearance update follows.
			if ( ctrl!=null && ctrl.Dock != dock )
			{
				bool bCurrentOrientHorz = ctrl.RibbonOrientation == Orientation.Horizontal;
				bool bDockHorz = dock == RibbonDock.Top;

				if (bCurrentOrientHorz != bDockHorz)
				{
					SetNeedToReflowAllRibbons();
					bUpdateNeeded = true;
				}
			}

			Orientation prevOrientation = Orientation.Horizontal;
			if ( ctrl!=null )
				prevOrientation = ctrl.RibbonOrientation;

			// Set the dock property for each ribbon control
			foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
			{
				flowRibbonCtrl.Dock = dock;
			}

			// The orientation is compared before and after setting Dock, because setting Dock is
			// what changes RibbonOrientation.
			if ( ctrl != null && ctrl.RibbonOrientation != prevOrientation)
			{
				RibbonAppearance newAppearance = FlowRibbonControl.GetRibbonAppearance ();

				// When the flag is set, Small and Normal are swapped to suit the new orientation.
				// A ribbon that becomes horizontal in Small goes to Normal, one that becomes
				// vertical in Normal goes to Small, and other appearances are kept.
				if ( bECO84_UpdateAppearance )
				{
					if (ctrl.RibbonOrientation == Orientation.Horizontal)
					{
						if (FlowRibbonControl.GetRibbonAppearance () == RibbonAppearance.Small)
							newAppearance = RibbonAppearance.Normal;
					}
					else
					{
						if (FlowRibbonControl.GetRibbonAppearance () == RibbonAppearance.Normal)
							newAppearance = RibbonAppearance.Small;
					}
				}

				// Reapplies the flow settings even when the appearance is unchanged, because the
				// row and fill rules depend on orientation.
				FlowRibbonControl.SetFlowParameters (newAppearance);
			}

			// Reflow the current ribbon first since it's visible
			if (ctrl != null & bUpdateNeeded)
				ctrl.ReflowTabs ();
		}

		/// <summary>
		/// Base hook for subclasses. It is called after each reflow for a new appearance and
		/// returns false.
		/// </summary>
		public virtual bool AppearanceChanged( int appearance)
		{
			return false;
		}

        /// <summary>
        /// Base hook for subclasses. It is called with the appearance as an int, does nothing and
        /// returns false.
        /// </summary>
        public virtual bool RecordCIP_RibbonAppearance( int ribbonAppearance )
        {
            return false;
        }

		/// <summary>
		/// Called from the context-menu close handler. The base version does nothing, so a subclass
		/// must override it for panels to actually toggle.
		/// </summary>
		public virtual void TogglePanelVisibility( string panelName, Boolean hidePanel )
		{
		}

        /// <summary>
        /// Measures the text in the cached Typeface at the control's font size, using this
        /// control's DPI scale. Null or empty text returns 0 without measuring.
        /// </summary>
        public double MeasureTextWidth(String text)
        {
            if (String.IsNullOrEmpty(text))
                return 0;

            DpiScale dpiInfo = VisualTreeHelper.GetDpi(this);
            Double dpi = dpiInfo.PixelsPerDip;

            FormattedText fmtText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface,
                this.FontSize,
                Brushes.Black, dpi);
            
            return fmtText.Width;
        }

        public double CalculateMaxAvailableWidthForPanel(Double dFullWidth, FlowRibbonPanelSource panelSource)
        {
            // Only vertical ribbons are narrowed. A horizontal ribbon, or a null panel source,
            // gets the full width back unchanged.
            if (this.RibbonOrientation != Orientation.Vertical || panelSource == null)
                return dFullWidth;

            // This value is calculated directly instead of using ActualWidth because:
            //  A) It's possible the native window width exceeds Int32.MaxValue and causes an overflow exception
            //  B) The panel views requesting a max column width are loaded independent of the underlying window, so they aren't factoring in the true panel width
            double panelPadding = 42; // This is effectively the hardcoded padding between the ribbon tab scroller edge and the panel content, due to 5px panel margin + 12px panel shadow (5+12=17 + 17(right scroller) + 8(left scroller, only for Vertical) = 42)
            // Example: full width 300 on a vertical ribbon docked right, with a slideout, gives
            // 300 - 42 - 8 - 18 = 232.
            double dWidthAvailable = dFullWidth - panelPadding;

            // Account for scroller arrow including margin
            if (this.Dock == Autodesk.Internal.Windows.RibbonDock.Right)
            {
                dWidthAvailable -= 8; // Additional 8px of padding to account for the panel scroller when the ribbon is expanded vertically and docked right
            }

			// if there is a row of slideout arrows or we're showing the panel titles show the legacy width
			if (panelSource.HasSlideout() || this.ShowPanelTitleInVerticalRibbon)
            {
				dWidthAvailable -= 18; // Additional 18px of padding to account for the arrow on the side and the border of the slideout thumbnail
            }
            // No lower bound is applied, so a full width under the total padding returns a
            // negative value.
            return dWidthAvailable;
        }

		/// <summary>
		/// Debug trace of every tab, panel and item, written through PrintTab.
		/// </summary>
		public virtual void PrintRibbon()
		{
			foreach (RibbonTab tab in Tabs)
			{
				PrintTab(tab);
			}
		}

		public virtual void PrintActiveTab()
		{
			PrintTab(ActiveTab);
		}

		/// <summary>
		/// Prints each panel's items starting at an indent of 6 spaces.
		/// </summary>
		public virtual void PrintTab( RibbonTab tab)
		{
			Trace.WriteLine("========> Tab: " + tab.Title);

			foreach (RibbonPanel panel in tab.Panels)
			{
				RibbonPanelSource panelSource = panel.Source;

				RibbonItemCollection items = panelSource.Items;
				Trace.WriteLine("   --->Panel: " + panelSource.Title);
				PrintRibbonItems(items, 6, true);
			}
		}

		/// <summary>
		/// Recurses into row panels with 6 more spaces of indent. For example, items inside a row
		/// panel at indent 6 print at indent 12.
		/// </summary>
		public static void PrintRibbonItems( RibbonItemCollection items, int indent, bool mainRow)
		{
			String indentS = "";
			for (int i = 0; i < indent; ++i)
				indentS += " ";
			
			Trace.WriteLine(indentS + "RibbonItemCollection: Count=" + items.Count.ToString());

			foreach(RibbonItem item in items)
			{
				if (item is RibbonRowPanel)
				{
					PrintRibbonItems(((RibbonRowPanel)item).Items, indent+6, false);
				}
				else
				{
					String s = indentS + "      ->";

					if (item.IsVisible == false)
						s = s + "     NotVisible ";

					if (item is RibbonRowBreak)
						s = s + "     Row Break";

					if (item is RibbonPanelBreak)
						s = s + "     Panel Break";
					else if (item is RibbonSeparator)
					{
						s = s + ",   RibbonSeparator";
					}
					if (!(item is RibbonPanelBreak)  && !(item is RibbonSeparator))
					{
						if (item.Id != null)
							s = s + ",  Id=" + item.Id;

						if (item is RibbonButton)
						{
							RibbonButton button = (RibbonButton)item;
							s = s + "  Size=" + button.Size.ToString() + "  ";
							if (button.ShowText == true)
								s = s + ", ShowText";
						}
					}

					// Carriage returns in the text become spaces, so a multi-line label stays on
					// one trace line.
					if (item.Text != null)
						s = s + ",  Text=" + item.Text.Replace('\r', ' ');

					Trace.WriteLine(s);
				}
			}
		}

		/// <summary>
		/// Flags every tab and flow panel source on every registered ribbon and resets each
		/// ribbon's height. No reflow happens here; ReflowTabs does that later.
		/// </summary>
		public static void SetNeedToReflowAllRibbons()
		{
			foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
			{
				flowRibbonCtrl.ResetHeight();
				foreach (RibbonTab tab in flowRibbonCtrl.Tabs)
				{
					FlowRibbonTab flowTab = tab as FlowRibbonTab;
					if (flowTab != null)
					{
						flowTab.NeedsUpdateAndReflow = true;
					}

					foreach (RibbonPanel panel in tab.Panels)
					{
						FlowRibbonPanelSource panelSource = panel.Source as FlowRibbonPanelSource;
						if (panelSource != null)
						{
							panelSource.NeedsReflow = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the first assignment applies the stored appearance through SetFlowParameters. Later
		/// assignments switch ribbons without reapplying the flow settings.
		/// </summary>
		public static void SetCurrentRibbon(FlowRibbonControl ribbon)
		{
			if (m_currentRibbon == null)
			{
				m_currentRibbon = ribbon;
                SetFlowParameters(GetRibbonAppearance(), false);
			}
			else
			{
				m_currentRibbon = ribbon;
			}

			// Marks the new ribbon as the main one. A ribbon that was current before is not
			// unmarked here.
			m_currentRibbon.IsMainRibbon = true;
		}

		/// <summary>
		/// Lazily picks the first visible registered ribbon. If none is visible, it returns null
		/// and tries again on the next call.
		/// </summary>
		public static FlowRibbonControl CurrentRibbon()
		{
			if (m_currentRibbon == null)
			{
				foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.Ribbons())
				{
					if (flowRibbonCtrl.IsVisible == true)
					{
						m_currentRibbon = flowRibbonCtrl;
						break;
					}
				}
			}

			return m_currentRibbon;
		}

		/// <summary>
		/// Linear search of the registered ribbons using ordinal string equality. The first ribbon
		/// with a matching Id is returned, or null if none matches.
		/// </summary>
		public static FlowRibbonControl GetRibbonById(string ribbonName)
		{
			foreach (FlowRibbonControl flowRibbonCtrl in FlowRibbonControl.mRibbons)
			{
				if (flowRibbonCtrl.Id == ribbonName)
				{
					return flowRibbonCtrl;
				}
			}
			return null;
		}

        /// <summary>
        /// Returns the live shared list, not a copy, so a caller that changes it changes the set of
        /// ribbons every fan-out method visits.
        /// </summary>
        public static Collection<FlowRibbonControl> Ribbons()
        {
            return mRibbons;
        }

		#region Properties

		public string Id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}
		public string VisibleName
		{
			get
			{
				return m_strVisibleName;
			}
			set
			{
				m_strVisibleName = value;
			}
		}

		/// <summary>
		/// Built once, from the font properties at the time of the first read, and reused
		/// afterward.
		/// </summary>
		public System.Windows.Media.Typeface Typeface
		{
			get
			{
				if (mTypeface == null)
				{
					mTypeface = new System.Windows.Media.Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
				}
				return mTypeface;
			}
		}

		#endregion

		private string m_id = string.Empty;
		private string m_strVisibleName = string.Empty;
        private Typeface mTypeface;
        /// <summary>
        /// Shared across all instances. It is set by SetCurrentRibbon or lazily by CurrentRibbon.
        /// </summary>
        private static FlowRibbonControl m_currentRibbon;
        /// <summary>
        /// Every constructed ribbon is added here. The static fan-out methods and the
        /// property-change callbacks iterate this list.
        /// </summary>
        private static readonly Collection<FlowRibbonControl> mRibbons = new Collection<FlowRibbonControl>();

		private readonly Collection<IContextMenuHandler> mContextMenuHandlers = new Collection<IContextMenuHandler>();
		/// <summary>
		/// Filled when a context menu opens and consumed when it closes, to find which panel
		/// changed.
		/// </summary>
		private readonly Collection<string> mVisiblePanelNames = new Collection<string>();

		private static bool? m_bShowText;  // ambient override

		/// <summary>
		/// Public switch for the trace output in InitLocalData, ReflowTabs and ReflowPanel.
		/// </summary>
		public static bool m_bDPrint = false;

		private static RibbonItemSize? m_ItemSize;  // ambient override
		private static Orientation? m_itemOrientation;// ambient override

		/// <summary>
		/// Number of rows passed to each panel reflow. It starts at 3, the same as Normal.
		/// </summary>
		private static int m_RibbonRows = 3;

        /// <summary>
        /// Derived from the current ribbon's orientation inside SetFlowParameters, and read when
        /// panels are reflowed.
        /// </summary>
        private static bool m_bFlowVertical;

		/// <summary>
		/// Passed to each panel reflow. The Small (vertical), Compact and Large appearances set it
		/// to true.
		/// </summary>
		private static bool m_bRemoveSeparators;
		private static bool m_bForceShowText;

		private static RibbonAppearance m_sRibbonAppearance = RibbonAppearance.Normal;
	}

    /// <summary>
    /// A gallery that carries two flow width settings and its own FlowRibbonItem, created in the
    /// constructor through FlowRibbonItem.Create.
    /// </summary>
    public class FlowRibbonGallery : RibbonGallery, IFlowRibbonItem
    {
        public FlowRibbonGallery()
            : base()
        {
            mFlowItem = FlowRibbonItem.Create(this);
        }

        /// <summary>
        /// The flow widths are copied only when the source is also a FlowRibbonGallery. For any
        /// other source, only the base copy runs.
        /// </summary>
        public override void CopyFrom(RibbonItem source)
        {
            base.CopyFrom(source);

	        FlowRibbonGallery flowItem = source as FlowRibbonGallery;
            if (flowItem == null)
                return;

            FlowWidth = flowItem.FlowWidth;
            FlowWindowWidth = flowItem.FlowWindowWidth;
        }

        public int FlowWidth
        {
            get { return m_FlowWidth; }
            set
            {
                // A change notification is raised only when the value really changes, so setting
                // the same width again is silent.
                if (m_FlowWidth == value)
                    return;

                m_FlowWidth = value;
                NotifyPropertyChanged("FlowWidth");
            }
        }

        public int FlowWindowWidth
        {
            get { return m_FlowWindowWidth; }
            set
            {
                if (m_FlowWindowWidth == value)
                    return;

                m_FlowWindowWidth = value;
                NotifyPropertyChanged("FlowWindowWidth");
            }
        }

        public FlowRibbonItem FlowItem
        {
            get { return mFlowItem; }
        }

        private FlowRibbonItem mFlowItem;
		/// <summary>
		/// Both widths start at -1 until they are set or copied from another gallery.
		/// </summary>
		private int m_FlowWidth = -1;
        private int m_FlowWindowWidth = -1;
    }

    #region FlowRibbonEvents

    /// <summary>
    /// Carries the appearance as an int, matching the cast used when the event is fired.
    /// </summary>
    public class RibbonAppearanceChangedEventArgs : EventArgs
    {
        public RibbonAppearanceChangedEventArgs(int appearance)
        {
            Appearance = appearance;
        }

        public int Appearance
        {
            get;
            set;
        }

    }
    /// <summary>
    /// Process-wide holder for the ribbon appearance event, fired from SetFlowParameters after
    /// every appearance update.
    /// </summary>
    public sealed class FlowRibbonEvents
    {
        /// <summary>
        /// Created on the first access and returned on every later access.
        /// </summary>
        public static FlowRibbonEvents Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new FlowRibbonEvents();
                return mInstance;
            }
        }

        public event delegate_RibbonAppearanceChanged RibbonAppearanceChanged;
        /// <summary>
        /// Raises the event only when there is at least one subscriber, passing a new args object
        /// that holds the appearance value.
        /// </summary>
        internal void Fire_RibbonAppearanceChanged(int appearance)
        {
            if (RibbonAppearanceChanged != null)
            {
                RibbonAppearanceChanged(new RibbonAppearanceChangedEventArgs(appearance));
            }
        }

        static FlowRibbonEvents mInstance;
    }

    #endregion

}
