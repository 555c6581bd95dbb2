using Autodesk.Windows;


namespace Autodesk.Ribbon.FlowRibbon
{
  /// <summary>
  /// Represents the method that creates a <see cref="FlowRibbonItem"/> for a <see cref="RibbonItem"/>.
  /// </summary>
  public delegate FlowRibbonItem Delegate_CreateFlowRibbonItem(RibbonItem item);

  /// <summary>
  /// Indicates whether a ribbon could not size its items into its current width.
  /// </summary>
  public enum FlowFailureType
    {
        /// <summary>
        /// Not all items could fit into the available space. Minimum sizes will be used and overflow will occur to the right.
        /// </summary>
        Warning,
        /// <summary>
        /// No overflow. Sizes collapsed to minimum. Overflow could not fit.
        /// </summary>
        Error,
        /// <summary>
        /// A critical failure.
        /// </summary>
        Critical
    }

  /// <summary>
  /// Interface for Ribbon element that can hold and activate a context menu
  /// </summary>
  public interface IContextMenuHandler
  {
    /// <summary>
    /// Both handlers take the RibbonContextMenuEventArgs type from Autodesk.Internal.Windows, so
    /// implementers depend on that namespace.
    /// </summary>
    void RibbonControl_ContextMenuOpened(object sender, Autodesk.Internal.Windows.RibbonContextMenuEventArgs e);
    void RibbonControl_ContextMenuClosed(object sender, Autodesk.Internal.Windows.RibbonContextMenuEventArgs e);
  }

  /// <summary>
  /// Defines the interface for items that can show or hide child ribbon items via an in-place flyout
  /// </summary>
  /// <remarks>
  /// This interface is used by the <see cref="FlowRibbonItem"/> to further manage FlyoutItems.
  /// </remarks>
  public interface IFlowRibbonExpandableParent
  {
    bool FlyoutIsExpaned { get; set; }

    bool FlyoutCanExpand { get; set; }

    RibbonItemCollection ExpandableItems { get; }

    FlowRibbonItem FlowItem { get; }
  }

  public interface IFlowRibbonExpandedCommandItem
  {
    bool IsExpandedItem { get; set; }

    RibbonItem ExpandedItem { get; set; }

    bool FlyoutItem { get; set; }

    RibbonItem ParentItem { get; set; }
  }

  public interface IFlowRibbonItem
  {
      /// <summary>
      /// Lets flow processing reach the FlowRibbonItem wrapper from the ribbon item itself;
      /// FlowRibbonPlaceHolder returns the one it creates for itself.
      /// </summary>
      FlowRibbonItem FlowItem { get; }
  }

  public enum RibbonAppearance
  {
      Normal,
      TextOff,
      Small,
      Compact,
      Large,
      Standard
  }

  /// <summary>
  /// Callback for appearance changes; it receives only the event arguments, with no sender.
  /// </summary>
  public delegate void delegate_RibbonAppearanceChanged(RibbonAppearanceChangedEventArgs e);
}
