/*
 * Ribbon control subclasses that each pair the library control with a FlowRibbonItem companion.
 * The companion is created in the constructor from the control itself and exposed through FlowItem
 * for IFlowRibbonItem. The button, toggle button, command item and menu item also track a parent,
 * an expanded counterpart and flyout flags for IFlowRibbonExpandedCommandItem. The split and
 * checklist buttons expose their Items as expandable children and keep a flyout-expanded flag that
 * raises change notification. The combo adds label and width settings that notify only on real
 * changes and are carried over by CopyFrom.
 */
using System.Windows;
using Autodesk.Windows;

namespace Autodesk.Ribbon.FlowRibbon
{
	public class FlowRibbonApplicationMenuItem : ApplicationMenuItem, IFlowRibbonItem
	{
		FlowRibbonItem mFlowItem;

		public FlowRibbonApplicationMenuItem()
		{
			this.mFlowItem = FlowRibbonItem.Create(this);
		}

		public FlowRibbonItem FlowItem
		{
			get { return mFlowItem; }
		}
	}

	public class FlowRibbonButton : RibbonButton, IFlowRibbonItem, IFlowRibbonExpandedCommandItem
	{
		readonly FlowRibbonItem mFlowItem;

		public FlowRibbonButton()
		{
			// The button starts as a top-level item: it has no parent, is not in a flyout, is not
			// an expanded copy and has no expanded counterpart.
			this.ParentItem = null;
            this.FlyoutItem = false;
            this.ExpandedItem = null;
            this.IsExpandedItem = false;
            this.mFlowItem = FlowRibbonItem.Create(this);
		}

        /// <summary>
        /// Lists and debug views show the item's Id rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return this.Id;
        }

		public FlowRibbonItem FlowItem
		{
			get { return this.mFlowItem; }
		}

        public bool IsExpandedItem { get; set; }

        public RibbonItem ExpandedItem { get; set; }

        public bool FlyoutItem { get; set; }

        public RibbonItem ParentItem { get; set; }
    }

	public class FlowRibbonToggleButton : RibbonToggleButton, IFlowRibbonItem, IFlowRibbonExpandedCommandItem
	{
		readonly FlowRibbonItem mFlowItem;

		public FlowRibbonToggleButton()
		{
			this.ParentItem = null;
            this.FlyoutItem = false;
            this.ExpandedItem = null;
            this.IsExpandedItem = false;
            mFlowItem = FlowRibbonItem.Create(this);
		}

        public override string ToString()
        {
            return this.Id;
        }

        public FlowRibbonItem FlowItem
		{
			get { return mFlowItem; }
		}

        public bool IsExpandedItem { get; set; }

        public RibbonItem ExpandedItem { get; set; }

        public bool FlyoutItem { get; set; }

        public RibbonItem ParentItem { get; set; }
	}

	public class FlowRibbonSplitButton : RibbonSplitButton, IFlowRibbonItem, IFlowRibbonExpandableParent
	{
		readonly FlowRibbonItem mFlowItem;
		/// <summary>
		/// Backing flag for FlyoutIsExpaned; the flyout starts collapsed and may expand unless
		/// FlyoutCanExpand is cleared.
		/// </summary>
		bool m_FlyoutIsExpaned = false;
		bool m_bFlyoutCanExpand = true;
		/// <summary>
		/// Only the split button carries this setting, and it starts enabled.
		/// </summary>
		bool m_bAutoCollapseToButton = true;

		public FlowRibbonSplitButton()
		{
			this.mFlowItem = FlowRibbonItem.Create(this);
		}

        public override string ToString()
        {
            return this.Id;
        }

        public bool FlyoutIsExpaned
		{
			get { return m_FlyoutIsExpaned; }
			set
			{
				// This guard makes NotifyPropertyChanged fire only on a real change. For example,
				// setting true twice in a row raises a single notification.
				if (m_FlyoutIsExpaned == value)
				{
					return;
				}
				m_FlyoutIsExpaned = value;
				NotifyPropertyChanged("FlyoutIsExpaned");
			}
		}

		public bool FlyoutCanExpand
		{
			get { return m_bFlyoutCanExpand; }
			set { m_bFlyoutCanExpand = value; }
		}

		public RibbonItemCollection ExpandableItems
		{
			// The property hands back whatever Items returns, so expandable children and the
			// button's own items are the same collection.
			get { return this.Items; }
		}

		public FlowRibbonItem FlowItem
		{
			get { return this.mFlowItem; }
		}

		public bool AutoCollapseToButton
		{
			get { return m_bAutoCollapseToButton; }
			set { m_bAutoCollapseToButton = value; }
		}
	}

	public class FlowRibbonChecklistButton : RibbonChecklistButton, IFlowRibbonItem, IFlowRibbonExpandableParent
	{
		readonly FlowRibbonItem mFlowItem;
		bool m_FlyoutIsExpaned = false;
		/// <summary>
		/// Unlike the split button, the checklist button has no AutoCollapseToButton; the other two
		/// flags start out the same.
		/// </summary>
		bool m_bFlyoutCanExpand = true;

		public FlowRibbonChecklistButton()
		{
			mFlowItem = FlowRibbonItem.Create(this);
		}

        public override string ToString()
        {
            return this.Id;
        }

        public FlowRibbonItem FlowItem
		{
			get { return mFlowItem; }
		}

		public bool FlyoutCanExpand
		{
			get { return m_bFlyoutCanExpand; }
			set { m_bFlyoutCanExpand = value; }
		}

		public bool FlyoutIsExpaned
		{
			get { return m_FlyoutIsExpaned; }
			set
			{
				if (m_FlyoutIsExpaned == value)
				{
					return;
				}
				m_FlyoutIsExpaned = value;
				NotifyPropertyChanged("FlyoutIsExpaned");
			}
		}

		public RibbonItemCollection ExpandableItems
		{
			get { return this.Items; }
		}
	}

	public class FlowRibbonMenuButton : RibbonMenuButton, IFlowRibbonItem
	{
		readonly FlowRibbonItem mFlowItem;

		public FlowRibbonMenuButton()
		{
			mFlowItem = FlowRibbonItem.Create(this);
		}

        public override string ToString()
        {
            return this.Id;
        }

        public FlowRibbonItem FlowItem
		{
			get { return mFlowItem; }
		}
	}

	public class FlowRibbonCombo : RibbonCombo, IFlowRibbonItem
	{
		string m_Label;
		FlowRibbonItem mFlowItem;
		bool m_bShowLabel = true;
		bool m_bShowLabelInList = true;
		/// <summary>
		/// FlowWidth starts at -1 and stays there until it is set or copied from another combo.
		/// </summary>
		int m_FlowWidth = -1;

		public FlowRibbonCombo()
		{
			mFlowItem = FlowRibbonItem.Create(this);
			// The text shown for each list entry comes from that entry's Name property.
			this.TextPath = "Name";
			this.DisableEscapeTextSearch = true;
		}

		/// <summary>
		/// The base copy always runs first. The flow settings are copied only when the source is
		/// also a FlowRibbonCombo. They go through the setters, so each value that differs raises
		/// its own notification.
		/// </summary>
		public override void CopyFrom(RibbonItem source)
		{
			base.CopyFrom(source);
			FlowRibbonCombo t = source as FlowRibbonCombo;
			if (t == null)
			{
				return;
			}

			this.FlowWidth = t.FlowWidth;
			this.Label = t.Label;
			this.ShowLabel = t.ShowLabel;
			this.ShowLabelInList = t.ShowLabelInList;
		}

		public int FlowWidth
		{
			get { return m_FlowWidth; }
			set
			{
				if (m_FlowWidth == value)
				{
					return;
				}
				m_FlowWidth = value;
				NotifyPropertyChanged("FlowWidth");
			}
		}

		public string Label
		{
			get { return m_Label; }
			set
			{
				// String == compares by value, so assigning an equal label, or null over null,
				// raises nothing.
				if (m_Label == value)
				{
					return;
				}
				m_Label = value;
				NotifyPropertyChanged("Label");
			}
		}

		public bool ShowLabel
		{
			get { return m_bShowLabel; }
			set
			{
				if (m_bShowLabel == value)
				{
					return;
				}
				m_bShowLabel = value;
				NotifyPropertyChanged("ShowLabel");
			}
		}

		public bool ShowLabelInList
		{
			get { return m_bShowLabelInList; }
			set
			{
				if (m_bShowLabelInList == value)
				{
					return;
				}
				m_bShowLabelInList = value;
				NotifyPropertyChanged("ShowLabelInList");
			}
		}

		public FlowRibbonItem FlowItem
		{
			get { return mFlowItem; }
		}
	}

	public class FlowRibbonCommandItem : RibbonCommandItem, IFlowRibbonExpandedCommandItem, IFlowRibbonItem
	{
		FlowRibbonItem mFlowItem;
		RibbonItem mExpandedItem;
		/// <summary>
		/// A command item starts as a flyout item, whereas buttons and menu items start with the
		/// flag false.
		/// </summary>
		bool mbFlyoutItem = true;

		public FlowRibbonCommandItem()
		{
			this.mFlowItem = FlowRibbonItem.Create(this);
		}

		public FlowRibbonItem FlowItem
		{
			get{return this.mFlowItem;}
		}

        /// <summary>
        /// Writes are accepted and dropped, so a command item always reports itself as not expanded
        /// and, below, as having no parent.
        /// </summary>
        public bool IsExpandedItem
        {
            get { return false; }
            set { }
        }

        public RibbonItem ExpandedItem
        {
            get { return this.mExpandedItem; }
            set { this.mExpandedItem = value; }
        }

        public bool FlyoutItem
        {
            get { return this.mbFlyoutItem; }
            set { this.mbFlyoutItem = value; }
        }

        public RibbonItem ParentItem
        {
            get { return null; }
            set { }
        }
    }

	public class FlowRibbonSeparator : RibbonSeparator, IFlowRibbonItem
	{
		FlowRibbonItem mFlowItem;

		public FlowRibbonSeparator()
		{
			mFlowItem = FlowRibbonItem.Create(this);
		}

		public FlowRibbonItem FlowItem
		{
			get{return this.mFlowItem;}
		}
	}

	public class FlowRibbonMenuItem : RibbonMenuItem, IFlowRibbonItem, IFlowRibbonExpandedCommandItem
	{
		/// <summary>
		/// All four expansion fields are plain backing stores with no notification and start as not
		/// expanded, not in a flyout and unlinked.
		/// </summary>
		bool mbExpandedItem = false;
		RibbonItem mExpandedItem = null;
		bool mbFlyoutItem = false;
		RibbonItem mParentItem = null;
		FlowRibbonItem mFlowItem;

		public FlowRibbonMenuItem()
		{
			this.mFlowItem = FlowRibbonItem.Create(this);
		}

		public FlowRibbonItem FlowItem
		{
			get { return this.mFlowItem; }
		}

		public bool IsExpandedItem
		{
			get { return this.mbExpandedItem; }
			set { this.mbExpandedItem = value; }
		}

		public RibbonItem ExpandedItem
		{
			get { return this.mExpandedItem; }
			set { this.mExpandedItem = value; }
		}

		public bool FlyoutItem
		{
			get { return this.mbFlyoutItem; }
			set { this.mbFlyoutItem = value; }
		}

		public RibbonItem ParentItem
		{
			get { return this.mParentItem; }
			set { this.mParentItem = value; }
		}
	}
}
