/*
 * Builds a one-tab, one-panel ribbon from a FlowRibbon panel source, registers it as the current
 * ribbon, flows it and prints the result. It then raises a context-menu opening, moves a command
 * and switches the ribbon appearance, printing after each change. A nested handler bound to the
 * first button and the panel fills the opened context menu with FlowRibbon's items.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Internal.Windows;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;

namespace FlowRibbonExample
{
    /// <summary>
    /// Does the host's part: builds a ribbon, lets FlowRibbon flow it and prints the flow. </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Sends Trace output to the console, so messages traced during the run appear
            // alongside the printed ribbon.
            Trace.Listeners.Add(new ConsoleTraceListener());

            var source = new FlowRibbonPanelSource { Title = "Commands" };
            var newButton = new FlowRibbonButton { Id = "New", Text = "New", Size = RibbonItemSize.Large, Orientation = Orientation.Vertical };
            source.AddItem(newButton);
            source.AddItem(new FlowRibbonButton { Id = "Open", Text = "Open" });
            source.AddItem(new FlowRibbonButton { Id = "Save", Text = "Save" });
            source.AddItem(new FlowRibbonButton { Id = "Close", Text = "Close" });
            var export = new FlowRibbonSplitButton { Id = "Export", Text = "Export" };
            export.Items.Add(new FlowRibbonButton { Id = "ExportPdf", Text = "PDF" });
            export.Items.Add(new FlowRibbonButton { Id = "ExportImage", Text = "Image" });
            source.AddItem(export);
            // Settings is the only item added after this break.
            source.AddItem(new RibbonPanelBreak());
            source.AddItem(new FlowRibbonButton { Id = "Settings", Text = "Settings" });

            var panel = new FlowRibbonPanel { Source = source };
            var tab = new FlowRibbonTab { Title = "Home" };
            tab.Panels.Add(panel);
            var ribbon = new FlowRibbonControl { Id = "Example" };
            ribbon.Tabs.Add(tab);

            FlowRibbonControl.SetCurrentRibbon(ribbon);
            ribbon.InitFlow();
            // The handler is built with the New button and the panel, so the menu it fills is for
            // that button whichever item is right-clicked.
            ribbon.AddContextMenuHandler(new ContextMenuHandler(newButton, panel));

            Console.WriteLine("--- First reflow");
            ribbon.PrintRibbon();

            // The host raises this when the user right-clicks the ribbon's first button.
            ribbon.ContextMenu = new ContextMenu();
            // The menu is created empty just before Opened is raised, so any items printed next
            // come from handling that event.
            ribbon.ContextMenu.RaiseEvent(new RoutedEventArgs(ContextMenu.OpenedEvent, ribbon.ContextMenu));
            FlowRibbonControl.PrintItemCollection(ribbon.ContextMenu.Items, "Context menu for New");

            Console.WriteLine("--- Open moved to the slideout");
            source.MoveCommand("Open");
            // After the source changes, the panel is reflowed explicitly before printing.
            ribbon.ReflowPanel(panel);
            ribbon.PrintRibbon();

            Console.WriteLine("--- Large appearance");
            // Set through a static member rather than on this ribbon, and printed with no explicit
            // reflow call.
            FlowRibbonControl.SetRibbonAppearance(RibbonAppearance.Large);
            ribbon.PrintRibbon();
        }

        /// <summary>
        /// Installs FlowRibbon's items into the context menu that opens, for the item and panel clicked. </summary>
        private sealed class ContextMenuHandler : IContextMenuHandler
        {
            /// <summary>
            /// Fixed at construction, so every menu opening installs items for this same item and
            /// panel pair.
            /// </summary>
            private readonly RibbonItem mItem;
            private readonly RibbonPanel mPanel;

            public ContextMenuHandler(RibbonItem item, RibbonPanel panel)
            {
                mItem = item;
                mPanel = panel;
            }

            public void RibbonControl_ContextMenuOpened(object sender, RibbonContextMenuEventArgs e)
            {
                FlowRibbonContextMenuItem.Install(e.ContextMenu, mItem, mPanel);
            }

            /// <summary>
            /// Does nothing when the menu closes.
            /// </summary>
            public void RibbonControl_ContextMenuClosed(object sender, RibbonContextMenuEventArgs e)
            {
            }
        }
    }
}
