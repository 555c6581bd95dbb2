using Autodesk.Windows;

namespace Autodesk.Ribbon.FlowRibbon
{
    /// <summary>
    /// Wraps a RibbonItem so that it can be combined with FlowRibbon. </summary>
    public class FlowRibbonItem
    {
        /// <summary>
        /// Method implementing the creation of the base FlowRibbonItem object </summary>
        static Delegate_CreateFlowRibbonItem mFlowRibbonItemCreator;

        /// <summary>
        /// Register the item creator for ribbon items.
        /// Once the item is registered, all new ribbon items will be created with the object provided. </summary>
        public static void SetFlowRibbonItemCreator(Delegate_CreateFlowRibbonItem creator)
        {
            mFlowRibbonItemCreator = creator;
        }

        /// <summary>
        /// Factory method to create a FlowRibbonItem for a RibbonItem
        /// through the registered creator. </summary>
        public static FlowRibbonItem Create(RibbonItem item)
        {
            // A null creator registered through SetFlowRibbonItemCreator makes this call throw
            // NullReferenceException.
            return mFlowRibbonItemCreator(item);
        }

        static FlowRibbonItem DefaultFlowRibbonItemCreator(RibbonItem item)
        {
            return new FlowRibbonItem(item);
        }

        // Static initialization of the CreateFlowRibbonItem delegate
        static FlowRibbonItem()
        {
            // The static constructor runs before Create or SetFlowRibbonItemCreator is first used,
            // so a default creator is always in place until one is registered.
            mFlowRibbonItemCreator = new
                        Delegate_CreateFlowRibbonItem(DefaultFlowRibbonItemCreator);
        }

        /// <summary>
        /// Protected, so subclasses can be built by a registered creator while other callers go
        /// through Create.
        /// </summary>
        protected FlowRibbonItem(RibbonItem item)
        {
            mItem = item;
        }

        /// <summary>
        /// Base item used for creation </summary>
        public RibbonItem HostedRibbonItem { get { return mItem; } }

        /// <summary>
        /// Check if the item is moved here </summary>
        public bool IsMovedHere { get { return mIsMovedHere; } }

        /// <summary>
        /// Place holder the item is moved to </summary>
        public FlowRibbonPlaceHolder PlaceHolder
        {
            get { return mPlaceHolder; }
            set
            {
                if (mPlaceHolder != value)
                {
                    mPlaceHolder = value;
                    // Keeps IsMovedHere true exactly while a placeholder is set, so assigning null
                    // marks the item as no longer moved.
                    mIsMovedHere = (mPlaceHolder != null);
                }
            }
        }
        /// <summary>
        /// True when the item is moved to a placeholder </summary>
        bool mIsMovedHere = false;

        /// <summary>
        /// Place holder the item is moved to </summary>
        FlowRibbonPlaceHolder mPlaceHolder;

        /// <summary>
        /// Raw item before conversion </summary>
        RibbonItem mItem;
    }
}
