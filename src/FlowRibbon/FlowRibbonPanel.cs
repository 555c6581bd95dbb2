/*
 * Adds flags for visible items, hiding and a collapse image to a ribbon panel. Static helpers read
 * a panel's flow items through its source, with no instance state involved.
 */
using Autodesk.Windows;



namespace Autodesk.Ribbon.FlowRibbon;

public class FlowRibbonPanel : RibbonPanel
{
  private bool m_bPanelAvailable = true;
  private string mCollapseImageFileName = "";

  public override string ToString() 
  {
    // Falls back to SourceId when no Source is attached.
    if (Source is not null)
      return Source.Title;
    else
      return SourceId;
  }
	
  /// <summary>
  /// Throws InvalidCastException when Source has another type; a null Source gives null.
  /// </summary>
  public FlowRibbonPanelSource FlowSource => (FlowRibbonPanelSource)Source;

  public bool PanelHasVisibleItems {
		get { return m_bPanelAvailable; }
		set { 
			m_bPanelAvailable = value;
			}
  }

  public bool HideIfLastVisible { get; set; }

  public string CollapseImageFileName {
		get { return mCollapseImageFileName; }
		set { mCollapseImageFileName = value; }
  }

	#region Static methods...

	public static RibbonItemCollection PanelItems(RibbonPanel panel) => FlowRibbonPanelSource.FlowItems(panel.Source);

	/// <summary>
	/// Enumerates the same collection that PanelItems returns for the panel.
	/// </summary>
	public static RibbonItemEnumerator GetFlowItemEnumerator(RibbonPanel panel) => new(PanelItems(panel));

	#endregion
};
