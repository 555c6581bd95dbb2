/*
 * Adds no members; it only gives row panels their own type.
 */
using Autodesk.Windows;



namespace Autodesk.Ribbon.FlowRibbon;

public class FlowRibbonRowPanel : RibbonRowPanel
{
};
