/*
 * Adds two plain flags to a ribbon tab, both starting true, and names the tab by its Title.
 */
using Autodesk.Windows;

namespace Autodesk.Ribbon.FlowRibbon;

public class FlowRibbonTab : RibbonTab
{
	/// <summary>
	/// Setting either flag only stores the value; nothing here reacts to it.
	/// </summary>
	private bool m_bNeedsUpdateAndReflow = true;
  private bool m_bHasAvailablePanels = true;

	public override string ToString()
    {
        return Title;
    }

    public bool HasAvailablePanels {
		get { return m_bHasAvailablePanels; }
		set { m_bHasAvailablePanels = value;  }
	}

	public bool NeedsUpdateAndReflow {
		get { return m_bNeedsUpdateAndReflow; }
		set { m_bNeedsUpdateAndReflow = value; }
	}
};
