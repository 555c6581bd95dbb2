// Stand-in for the host's ribbon framework (AdWindows): not the host's code, only what FlowRibbon calls.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.Internal.Windows
{
    /// <summary>
    /// Where a ribbon is docked. </summary>
    public enum RibbonDock
    {
        Top,
        Right
    }

    public class RibbonContextMenuEventArgs : EventArgs
    {
        public RibbonContextMenuEventArgs(ContextMenu contextMenu)
        {
            ContextMenu = contextMenu;
        }

        public ContextMenu ContextMenu { get; }
    }

    public class RibbonHostWindowSizeEventArgs : EventArgs
    {
        public RibbonHostWindowSizeEventArgs(Size size)
        {
            Size = size;
        }

        public Size Size { get; }
    }

    /// <summary>
    /// The window that hosts a ribbon and tells it when it is resized or moved. </summary>
    public interface IRibbonControlHostWindow
    {
        event EventHandler<RibbonHostWindowSizeEventArgs> HostSizeChanged;

        event EventHandler Moved;
    }
}
