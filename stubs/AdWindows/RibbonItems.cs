// Stand-in for the host's ribbon framework (AdWindows): not the host's code, only what FlowRibbon calls.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Autodesk.Windows
{
    public enum RibbonSeparatorStyle
    {
        Line,
        Spacer
    }

    public enum GalleryDisplayMode
    {
        Column,
        Window
    }

    /// <summary>
    /// An item that runs a command and can be checked. </summary>
    public class RibbonCommandItem : RibbonItem
    {
        private bool mIsCheckable;
        private bool mIsChecked;

        public bool IsCheckable { get { return mIsCheckable; } set { Set(ref mIsCheckable, value); } }

        public bool IsChecked { get { return mIsChecked; } set { Set(ref mIsChecked, value); } }
    }

    public class RibbonButton : RibbonCommandItem
    {
        private Orientation mOrientation;

        /// <summary>
        /// Vertical puts the text under the image, Horizontal beside it. </summary>
        public Orientation Orientation { get { return mOrientation; } set { Set(ref mOrientation, value); } }
    }

    public class RibbonToggleButton : RibbonButton
    {
        public RibbonToggleButton()
        {
            IsCheckable = true;
        }
    }

    /// <summary>
    /// A button that holds a list of items. </summary>
    public class RibbonListButton : RibbonButton
    {
        private bool mIsSynchronizedWithCurrentItem;

        public RibbonItemCollection Items { get; } = new RibbonItemCollection();

        public bool IsSynchronizedWithCurrentItem { get { return mIsSynchronizedWithCurrentItem; } set { Set(ref mIsSynchronizedWithCurrentItem, value); } }
    }

    public class RibbonSplitButton : RibbonListButton
    {
    }

    public class RibbonMenuButton : RibbonListButton
    {
    }

    public class RibbonChecklistButton : RibbonListButton
    {
    }

    public class RibbonMenuItem : RibbonCommandItem
    {
    }

    public class ApplicationMenuItem : RibbonMenuItem
    {
    }

    /// <summary>
    /// An item that shows a list of objects. </summary>
    public class RibbonList : RibbonItem
    {
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }

    public class RibbonCombo : RibbonList
    {
        private string mTextPath;
        private bool mDisableEscapeTextSearch;

        public string TextPath { get { return mTextPath; } set { Set(ref mTextPath, value); } }

        public bool DisableEscapeTextSearch { get { return mDisableEscapeTextSearch; } set { Set(ref mDisableEscapeTextSearch, value); } }
    }

    public class RibbonGallery : RibbonCombo
    {
        private GalleryDisplayMode mDisplayMode;

        public GalleryDisplayMode DisplayMode { get { return mDisplayMode; } set { Set(ref mDisplayMode, value); } }
    }

    public class RibbonSeparator : RibbonItem
    {
        private RibbonSeparatorStyle mSeparatorStyle;

        public RibbonSeparatorStyle SeparatorStyle { get { return mSeparatorStyle; } set { Set(ref mSeparatorStyle, value); } }
    }

    /// <summary>
    /// Starts a new row inside a row panel. </summary>
    public class RibbonRowBreak : RibbonItem
    {
    }

    /// <summary>
    /// Items after it go into the panel's slideout. </summary>
    public class RibbonPanelBreak : RibbonItem
    {
    }

    /// <summary>
    /// Lays its items out in rows split by RibbonRowBreaks. </summary>
    public class RibbonRowPanel : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonFoldPanel : RibbonRowPanel
    {
    }
}
