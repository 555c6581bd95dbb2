// Stand-in for the host's ribbon framework (AdWindows): not the host's code, only what FlowRibbon calls.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Autodesk.Windows
{
    /// <summary>
    /// The items and title that a panel shows. </summary>
    public class RibbonPanelSource
    {
        public string Title { get; set; }

        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }

        public string SourceId { get; set; }

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// The ribbon whose tab holds the panel. </summary>
        public RibbonControl RibbonControl => Tab?.Ribbon;

        internal RibbonTab Tab { get; set; }
    }

    public class RibbonTab
    {
        public RibbonTab()
        {
            Panels.CollectionChanged += OnPanelsChanged;
        }

        public string Title { get; set; }

        public string Name { get; set; }

        public bool IsVisible { get; set; } = true;

        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();

        internal RibbonControl Ribbon { get; set; }

        private void OnPanelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (RibbonPanel panel in e.NewItems)
                {
                    panel.Tab = this;
                }
            }
        }
    }
}
