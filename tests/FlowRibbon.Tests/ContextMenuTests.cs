/*
 * Tests how the library's context menu items are put into a menu, which of them show for the
 * clicked item, and how the ribbon's menu events reach handlers and panel toggles. It also tests
 * the static helpers that edit a menu's item list. RecordingRibbon and Handler record calls as
 * strings so that their order can be compared. ToggleWhileOpen raises the Opened and Closed routed
 * events directly instead of opening a menu on screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Internal.Windows;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class ContextMenuTests
    {
        /// <summary>
        /// A host's ribbon: it records the panels handed to TogglePanelVisibility. </summary>
        private sealed class RecordingRibbon : FlowRibbonControl
        {
            public List<string> Toggled { get; } = new List<string>();

            /// <summary>
            /// Base is not called, so no panel is moved; the recorded text reads like "Other
            /// hidden", built from the panel's source title.
            /// </summary>
            public override void TogglePanelVisibility(string panelName, bool hidePanel)
            {
                Toggled.Add(panelName + (hidePanel ? " hidden" : " shown"));
            }
        }

        /// <summary>
        /// A host's handler: it records the calls. </summary>
        private sealed class Handler : IContextMenuHandler
        {
            public List<string> Calls { get; } = new List<string>();

            public void RibbonControl_ContextMenuOpened(object sender, RibbonContextMenuEventArgs e)
            {
                Calls.Add("opened");
            }

            public void RibbonControl_ContextMenuClosed(object sender, RibbonContextMenuEventArgs e)
            {
                Calls.Add("closed");
            }
        }

        [Fact]
        public void InstallPutsTheMenuItemsIntoOneContextMenuAtATime()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var host = new Host(a);
                var first = new ContextMenu();
                first.Items.Add(new MenuItem { Header = "Host item" });
                FlowRibbonContextMenuItem.Install(first, a, host.Panel);

                // The host's item is followed by the library's eight items: nine in all, with the
                // appearance item first and the host's item last.
                Assert.Equal(9, first.Items.Count);
                Assert.Same(FlowRibbonContextMenuItem.GetRibbonAppearanceMenuItem(), first.Items[0]);
                Assert.Equal("Host item", ((MenuItem)first.Items[8]).Header);

                // The library reuses its menu item objects, so installing them into a second menu
                // takes all eight out of the first, which keeps only the host's item.
                ContextMenu second = host.RightClick(a);
                Assert.Equal(8, second.Items.Count);
                Assert.Equal("Host item", ((MenuItem)Assert.Single(first.Items)).Header);
            });
        }

        [Fact]
        public void MenuItemsShowForWhereTheClickedItemIs()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var s = Host.Button("s");
                // s comes after the panel break, so it is in the slideout: only moving it back to
                // the panel is offered, and button size is hidden.
                var host = new Host(a, new RibbonPanelBreak(), s);

                ContextMenu menu = host.RightClick(s);
                Assert.Equal(Visibility.Visible, Host.Find(menu, "Move to Panel").Visibility);
                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Move to Slideout").Visibility);
                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Button Size").Visibility);

                menu = host.RightClick(new RibbonSeparator());
                // Skip(1) passes over the appearance item, which comes first; every other library
                // item is hidden for a separator.
                Assert.All(menu.Items.OfType<MenuItem>().Skip(1), item => Assert.Equal(Visibility.Collapsed, item.Visibility));
            });
        }

        [Fact]
        public void OpeningAndClosingTheMenuCallsTheHandlersAndTogglesTheChangedPanel()
        {
            Sta.Run(() =>
            {
                var ribbon = new RecordingRibbon();
                var host = new Host(ribbon, Host.Button("a"));
                var other = new FlowRibbonPanel { Source = new FlowRibbonPanelSource { Title = "Other" } };
                host.Tab.Panels.Add(other);
                var handler = new Handler();
                ribbon.AddContextMenuHandler(handler);
                // Setting ContextMenu makes RibbonControl subscribe to the menu's Opened and
                // Closed events and raise its own ContextMenuOpened and ContextMenuClosed events,
                // which reach the handler.
                ribbon.ContextMenu = new ContextMenu();

                ToggleWhileOpen(ribbon.ContextMenu, other);
                ToggleWhileOpen(ribbon.ContextMenu, other);

                Assert.Equal(new[] { "opened", "closed", "opened", "closed" }, handler.Calls);
                // Each open and close pair records one toggle for the panel whose visibility
                // changed in between: first hidden, then shown.
                Assert.Equal(new[] { "Other hidden", "Other shown" }, ribbon.Toggled);

                // The panel shown again stands before the one other visible panel
                ToggleWhileOpen(ribbon.ContextMenu, host.Panel);
                ToggleWhileOpen(ribbon.ContextMenu, host.Panel);
                Assert.Equal(new[] { "Other hidden", "Other shown", "Panel hidden", "Panel shown" }, ribbon.Toggled);
            });
        }

        [Fact]
        public void HostHelpersAddAndRemoveMenuItemsAndSeparators()
        {
            Sta.Run(() =>
            {
                ItemCollection items = new ContextMenu().Items;
                var first = new MenuItem { CommandParameter = "first" };
                var last = new MenuItem { CommandParameter = "last" };
                items.Add(first);
                items.Add(last);

                var below = new MenuItem();
                // Trace: [first, last] becomes [first, below, last].
                FlowRibbonControl.AddItemBelowCommand(items, "first", below);
                Assert.Same(below, items[1]);
                var added = new MenuItem();
                // No item has that command parameter, so the new item is appended: [first, below,
                // last, added].
                FlowRibbonControl.AddItemBelowCommand(items, "missing", added);
                Assert.Same(added, items[3]);

                // A separator goes in at index 1 and the index after it, 2, is returned: [first,
                // S, below, last, added].
                Assert.Equal(2, FlowRibbonControl.AddSeparator(items, 1, false, "mine"));
                // The item at index 1 is already a separator, so nothing is added and 1 comes
                // back.
                Assert.Equal(1, FlowRibbonControl.AddSeparator(items, 1, false, "mine"));
                // At index 0 no separator is added and 0 comes back; the count shows only one
                // separator was added so far.
                Assert.Equal(0, FlowRibbonControl.AddSeparator(items, 0, false, "mine"));
                Assert.Equal(5, items.Count);
                // At the end: a tagged separator, and none after the last separator
                Assert.Equal(6, FlowRibbonControl.AddSeparator(items, 5, true, "mine"));
                Assert.Equal(6, FlowRibbonControl.AddSeparator(items, 6, true, "mine"));
                // The last item is a separator already
                Assert.Equal(5, FlowRibbonControl.AddSeparator(items, 5, false, "mine"));
                Assert.Equal(6, items.Count);
                // Untagged separators are added at both ends and as an adjacent pair at index 4,
                // giving [X, first, S, below, X, X, last, added, S, X].
                items.Add(new Separator());
                items.Insert(0, new Separator());
                items.Insert(4, new Separator());
                items.Insert(4, new Separator());

                // Only the two separators tagged "mine" go; the four untagged ones stay where they
                // are.
                FlowRibbonControl.RemoveSeparators(items, "mine");
                Assert.Equal(new object[] { null, first, below, null, null, last, added, null }, items.Cast<object>().Select(item => item is Separator ? null : item));
                // Leading and trailing separators are dropped and the adjacent pair becomes one,
                // leaving [first, below, X, last, added].
                FlowRibbonControl.RemoveDupSeparators(items);
                Assert.Equal(new object[] { first, below, null, last, added }, items.Cast<object>().Select(item => item is Separator ? null : item));
            });
        }

        /// <summary>
        /// The user opens the menu, shows or hides a panel from it, and closes it. </summary>
        private static void ToggleWhileOpen(ContextMenu menu, RibbonPanel panel)
        {
            menu.RaiseEvent(new RoutedEventArgs(ContextMenu.OpenedEvent, menu));
            panel.IsVisible = !panel.IsVisible;
            menu.RaiseEvent(new RoutedEventArgs(ContextMenu.ClosedEvent, menu));
        }
    }
}
