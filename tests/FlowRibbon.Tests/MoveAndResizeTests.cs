/*
 * Checks how a flow ribbon panel source moves items between its main panel and its slideout, and
 * how it resizes buttons. Each move and resize is driven both by direct calls (MoveCommand,
 * MoveFromSlidout, ResizeCommand) and by the right-click context menu. Each test builds a Host
 * from buttons, with a RibbonPanelBreak separating main-panel items from slideout items. It then
 * inspects OriginalItems, the layout as given, or Items, the reflowed layout. A move leaves a
 * hidden FlowRibbonPlaceHolder at the old slot so that a second move brings the item back, and a
 * resize is recorded as a FlowRibbonResizePlaceHolder in ResizedButtons.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class MoveAndResizeTests
    {
        [Fact]
        public void MoveCommandMovesToTheSlideoutAndBackWithItsSizeRestored()
        {
            Sta.Run(() =>
            {
                // Neither button is followed by a panel break, so moving one of them has to create
                // the slideout first.
                var large = Host.Button("large", RibbonItemSize.Large);
                var a = Host.Button("a", RibbonItemSize.Large);
                var host = new Host(large, a);

                // After the move OriginalItems reads [placeholder, a, break, large]. The hidden
                // placeholder keeps large's old slot and points at its FlowItem, and large is
                // shrunk to Standard inside the slideout.
                Assert.True(host.Source.MoveCommand("large"));
                var placeHolder = Assert.IsType<FlowRibbonPlaceHolder>(host.Source.OriginalItems[0]);
                Assert.False(placeHolder.IsVisible);
                Assert.Same(large.FlowItem, placeHolder.ActualFlowItem);
                Assert.IsType<RibbonPanelBreak>(host.Source.OriginalItems[2]);
                Assert.Same(large, host.Source.OriginalItems[3]);
                Assert.Equal(RibbonItemSize.Standard, large.Size);
                Assert.True(host.Source.IsItemMoved("large"));

                // Moving the same id again works as a toggle: the placeholder and the added break
                // disappear, leaving exactly [large, a], and large gets back its Large size and
                // vertical orientation.
                Assert.True(host.Source.MoveCommand("large"));
                Assert.Equal(new RibbonItem[] { large, a }, host.Source.OriginalItems);
                Assert.Equal(RibbonItemSize.Large, large.Size);
                Assert.Equal(Orientation.Vertical, large.Orientation);
                Assert.False(host.Source.IsItemMoved("large"));
                // An id that matches nothing makes MoveCommand return false.
                Assert.False(host.Source.MoveCommand("missing"));
            });
        }

        [Fact]
        public void MoveFromSlidoutPutsTheItemBeforeTheSlideout()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var s = Host.Button("s");
                // Here the slideout already exists, so moving s out of it puts s just before the
                // existing break and leaves its placeholder after the break: [a, s, break,
                // placeholder].
                var host = new Host(a, new RibbonPanelBreak(), s);

                Assert.True(host.Source.MoveFromSlidout(s));
                Assert.Same(s, host.Source.OriginalItems[1]);
                Assert.IsType<RibbonPanelBreak>(host.Source.OriginalItems[2]);
                Assert.IsType<FlowRibbonPlaceHolder>(host.Source.OriginalItems[3]);
                Assert.True(host.Source.IsItemMoved("s"));
                // MoveToSlideout returns false for a button the host was not built with.
                Assert.False(host.Source.MoveToSlideout(new RibbonButton { Id = "plain" }));
            });
        }

        [Fact]
        public void MoveMenuItemMovesTheClickedItemAndReflowsItsPanel()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a", RibbonItemSize.Large);
                var b = Host.Button("b", RibbonItemSize.Large);
                var host = new Host(a, b);
                // The menu offers either Move to Slideout or Move to Panel, depending on where the
                // clicked item currently sits, and collapses the other entry.
                ContextMenu menu = host.RightClick(a);

                Assert.Equal(Visibility.Visible, Host.Find(menu, "Move to Slideout").Visibility);
                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Move to Panel").Visibility);
                Host.Click(Host.Find(menu, "Move to Slideout"));
                // The click also reflows the panel, so Items already shows a break at index 1, and
                // a no longer counts as a main-panel item.
                Assert.IsType<RibbonPanelBreak>(host.Source.Items[1]);
                Assert.False(host.Source.IsItemInMainPanel(a));

                menu = host.RightClick(a);
                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Move to Slideout").Visibility);
                Host.Click(Host.Find(menu, "Move to Panel"));
                // Moving back leaves the reflowed Items as [a, b], with no placeholder or break.
                Assert.Equal(new RibbonItem[] { a, b }, host.Source.Items);
            });
        }

        [Fact]
        public void ResizeCommandResizesMainPanelButtonsAndRecordsThem()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var s = Host.Button("s");
                // s sits after the break, in the slideout, which matters for the resize of s
                // further down.
                var host = new Host(a, new RibbonPanelBreak(), s);

                // Sizes are passed by name. Resizing to Large also turns the button vertical and
                // adds one record to ResizedButtons.
                Assert.True(host.Source.ResizeCommand("a", "Large"));
                Assert.Equal(RibbonItemSize.Large, a.Size);
                Assert.Equal(Orientation.Vertical, a.Orientation);
                Assert.True(host.Source.IsItemResized("a"));
                var record = Assert.IsType<FlowRibbonResizePlaceHolder>(Assert.Single(host.Source.ResizedButtons));
                Assert.Equal("Large", record.ResizedSize);

                // A second resize of the same button updates its single record instead of adding
                // another.
                Assert.True(host.Source.ResizeCommand("a", "Standard"));
                Assert.Equal(RibbonItemSize.Standard, a.Size);
                record = Assert.IsType<FlowRibbonResizePlaceHolder>(Assert.Single(host.Source.ResizedButtons));
                Assert.Equal("Standard", record.ResizedSize);

                // Resized to the size it has: the record keeps that size
                Assert.True(host.Source.ResizeCommand("a", "Standard"));
                record = Assert.IsType<FlowRibbonResizePlaceHolder>(Assert.Single(host.Source.ResizedButtons));
                Assert.Equal("Standard", record.ResizedSize);

                // For the slideout button the call still returns true, yet its size stays Standard
                // and it is not recorded as resized.
                Assert.True(host.Source.ResizeCommand("s", "Large"));
                Assert.Equal(RibbonItemSize.Standard, s.Size);
                Assert.False(host.Source.IsItemResized("s"));
                // An id that matches nothing makes ResizeCommand return false.
                Assert.False(host.Source.ResizeCommand("missing", "Large"));
            });
        }

        [Fact]
        public void ResizeMenuItemChecksTheCurrentSizeAndResizesTheClickedButton()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var host = new Host(a, Host.Button("b"));
                // The Button Size submenu of the clicked button puts a check against its current
                // size.
                MenuItem sizes = Host.Find(host.RightClick(a), "Button Size");

                Assert.Equal(Visibility.Visible, sizes.Visibility);
                Assert.True(Host.Find(sizes, "Standard").IsChecked);
                Assert.False(Host.Find(sizes, "Large").IsChecked);
                // Clicking a size entry resizes that button. a, now Large, stays first in the
                // reflowed Items and is not put inside a row panel.
                Host.Click(Host.Find(sizes, "Large"));

                Assert.Equal(RibbonItemSize.Large, a.Size);
                Assert.True(host.Source.IsItemResized("a"));
                Assert.Same(a, host.Source.Items[0]);
            });
        }
    }
}
