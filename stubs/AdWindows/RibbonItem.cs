// Stand-in for the host's ribbon framework (AdWindows): not the host's code, only what FlowRibbon calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Autodesk.Windows
{
    /// <summary>
    /// Size of a ribbon item. </summary>
    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    /// <summary>
    /// Base of every item that a ribbon panel shows. </summary>
    public class RibbonItem : INotifyPropertyChanged
    {
        #region Fields

        private string mId;
        private string mUID;
        private string mCookie;
        private string mText;
        private ImageSource mImage;
        private ImageSource mLargeImage;
        private object mToolTip;
        private bool mIsToolTipEnabled = true;
        private RibbonItemSize mSize;
        private bool mShowText = true;
        private bool mShowImage = true;
        private bool mIsVisible = true;
        private bool mIsEnabled = true;
        private bool mHighlight;
        private double mWidth = double.NaN;
        private double mHeight = double.NaN;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        public string Id { get { return mId; } set { Set(ref mId, value); } }

        public string UID { get { return mUID; } set { Set(ref mUID, value); } }

        public string Cookie { get { return mCookie; } set { Set(ref mCookie, value); } }

        public string Text { get { return mText; } set { Set(ref mText, value); } }

        public ImageSource Image { get { return mImage; } set { Set(ref mImage, value); } }

        public ImageSource LargeImage { get { return mLargeImage; } set { Set(ref mLargeImage, value); } }

        public object ToolTip { get { return mToolTip; } set { Set(ref mToolTip, value); } }

        public bool IsToolTipEnabled { get { return mIsToolTipEnabled; } set { Set(ref mIsToolTipEnabled, value); } }

        public RibbonItemSize Size { get { return mSize; } set { Set(ref mSize, value); } }

        public bool ShowText { get { return mShowText; } set { Set(ref mShowText, value); } }

        public bool ShowImage { get { return mShowImage; } set { Set(ref mShowImage, value); } }

        public bool IsVisible { get { return mIsVisible; } set { Set(ref mIsVisible, value); } }

        public bool IsEnabled { get { return mIsEnabled; } set { Set(ref mIsEnabled, value); } }

        public bool Highlight { get { return mHighlight; } set { Set(ref mHighlight, value); } }

        public double Width { get { return mWidth; } set { Set(ref mWidth, value); } }

        public double Height { get { return mHeight; } set { Set(ref mHeight, value); } }

        #endregion

        /// <summary>
        /// Copies the item's properties from another item. </summary>
        public virtual void CopyFrom(RibbonItem source)
        {
            Id = source.Id;
            UID = source.UID;
            Cookie = source.Cookie;
            Text = source.Text;
            Image = source.Image;
            LargeImage = source.LargeImage;
            ToolTip = source.ToolTip;
            IsToolTipEnabled = source.IsToolTipEnabled;
            Size = source.Size;
            ShowText = source.ShowText;
            ShowImage = source.ShowImage;
            IsVisible = source.IsVisible;
            IsEnabled = source.IsEnabled;
            Highlight = source.Highlight;
            Width = source.Width;
            Height = source.Height;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores a property's value and notifies when it changes. </summary>
        private protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            NotifyPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// An observable collection of ribbon items. </summary>
    public class RibbonItemCollection : ObservableCollection<RibbonItem>
    {
    }

    /// <summary>
    /// Enumerates a collection's items and, after each row panel, the items nested in it. </summary>
    public class RibbonItemEnumerator : IEnumerable<RibbonItem>
    {
        private readonly RibbonItemCollection mItems;

        public RibbonItemEnumerator(RibbonItemCollection items)
        {
            mItems = items;
        }

        public IEnumerator<RibbonItem> GetEnumerator()
        {
            return Enumerate(mItems).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static IEnumerable<RibbonItem> Enumerate(RibbonItemCollection items)
        {
            foreach (RibbonItem item in items)
            {
                yield return item;
                if (item is RibbonRowPanel rowPanel)
                {
                    foreach (RibbonItem nested in Enumerate(rowPanel.Items))
                    {
                        yield return nested;
                    }
                }
            }
        }
    }
}
