using Autodesk.Windows;

using System.Windows.Controls;

namespace Autodesk.Ribbon.FlowRibbon;


/// <summary>
/// A <see cref="RibbonButton"/> placeholder for other <see cref="RibbonItem"/> types.
/// </summary>
/// <remarks>
/// <para>This is provided to support reflow processing, allowing designers to indicate optional ribbon item locations.  Otherwise it is not visible
/// and has no special functionality; consequently this is not a requirement whre applications need to support reflow.</para>
/// <para>Note that when an item is replaced, the <see cref="ActualRibbonItemOrientation"/> and <see cref="ActualRibbonItemSize"/> values should be saved, from the
/// replacee item, using <see cref="ReadProperties"/>.  When the item is restored, <see cref="WriteProperties"/> should be called to restore these values.</para>
/// </remarks>
public class FlowRibbonPlaceHolder : RibbonButton, IFlowRibbonItem
{
	/// <summary>
	/// Each placeholder creates its own wrapper in its constructor, so FlowItem is never null after
	/// construction.
	/// </summary>
	protected FlowRibbonItem mFlowItem;
	protected FlowRibbonItem? mActualFlowItem;
  private RibbonItemSize mOriginalSize;
	private Orientation mButtonOriginalOrientation;

  /// <summary>
  /// Hidden and tied to no item; the saved size and orientation stay at their defaults until
  /// ReadProperties runs against an ActualFlowItem.
  /// </summary>
  public FlowRibbonPlaceHolder()
  {
		mFlowItem = FlowRibbonItem.Create(this);
		IsVisible = false;		
  }

  /// <summary>
  /// Links both ways, so item.PlaceHolder points back here. A null item is accepted and leaves
  /// nothing captured.
  /// </summary>
  public FlowRibbonPlaceHolder(FlowRibbonItem item)
  {
		mFlowItem = FlowRibbonItem.Create(this);
    IsVisible = false;
    mActualFlowItem = item;
		if (item is not null)
		{
			item.PlaceHolder = this;
			ReadProperties();
		}
	}

	/// <summary>
	/// Read the parameters of the current FlowRibbonItem.
	/// </summary>
	/// <remarks>This must be called to capture the Size and Orientation of FlowItem if you do not expect these to remain consistant whever FlowItem is switched in/out.  Otherwise 
	/// it is assumed that the values are static and do not need monitoring.</remarks>
	public void ReadProperties()
	{
		// Size is captured from any hosted item, orientation only from a RibbonButton; for other
		// items the previously held orientation is kept.
		if (mActualFlowItem is not null)
		{
			var item = mActualFlowItem.HostedRibbonItem;
			if (item is not null)
			{
				mOriginalSize = item.Size;
				if (item is RibbonButton)
				{
					var button = item as RibbonButton;
					if (button is not null)
						mButtonOriginalOrientation = button.Orientation;
				}
			}
		}
	}

	/// <summary>
	/// Write the a RibbonItem's Size/Orientation parameters from the preset values.
	/// </summary>
	/// <remarks>
	/// This may be required after replacement is completed and you need to restore the item to its original state, or as close as possible.
	/// </remarks>
	public void WriteProperties()
	{
		// Writes back whatever was last captured, so without an earlier ReadProperties the default
		// size and orientation are applied.
		if (mActualFlowItem is not null)
		{
			var item = mActualFlowItem.HostedRibbonItem;
			if (item is not null)
			{
				item.Size = mOriginalSize;
				if (item is RibbonButton)
				{
					var button = item as RibbonButton;
					if (button is not null)
						button.Orientation = mButtonOriginalOrientation;
				}
			}
		}
	}

	#region Properties...

  public FlowRibbonItem FlowItem => mFlowItem;

  public FlowRibbonItem? ActualFlowItem {
		get { return mActualFlowItem; }
		set { mActualFlowItem = value; }
	}

	public RibbonItemSize ActualRibbonItemSize => mOriginalSize;

	public Orientation ActualRibbonItemOrientation => mButtonOriginalOrientation;

	#endregion
}


/// <summary>
/// A <see cref="FlowRibbonPlaceHolder"/> with a preset ResizeTo element for when it is replaced.
/// </summary>
public class FlowRibbonResizePlaceHolder : FlowRibbonPlaceHolder
{
	private string mResizedSize;

	public FlowRibbonResizePlaceHolder() : base()
	{
		mFlowItem = FlowRibbonItem.Create(this);
    IsVisible = false;
  }

	/// <summary>
	/// ResizedSize is stored as given, null included; a null item skips capturing size and
	/// orientation.
	/// </summary>
	public FlowRibbonResizePlaceHolder(FlowRibbonItem item, string sResizedSize) : base()
	{
		mFlowItem = FlowRibbonItem.Create(this);
    IsVisible = false;
    mActualFlowItem = item;
		mResizedSize = sResizedSize;
		if (item is not null)
		{
			ReadProperties();
		}
	}

	public string ResizedSize {
		get { return mResizedSize; }
		set { mResizedSize = value; }
	}
}
