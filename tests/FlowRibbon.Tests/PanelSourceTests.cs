/*
 * Covers the lookup and editing helpers of the panel source. These remove items by id, find an
 * item by cookie, fill texts from a command collection, tell main-panel, slideout and nested items
 * apart, and count visible main items. Each test builds a Host from buttons, row panels,
 * separators and a RibbonPanelBreak, where items after the break form the slideout, and then calls
 * the helper on host.Source.
 */
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class PanelSourceTests
    {
        [Fact]
        public void RemoveItemRemovesByIdAndDropsWhatIsLeftEmpty()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var row = new FlowRibbonRowPanel();
                row.Items.Add(Host.Button("row"));
                var host = new Host(a, row, new RibbonPanelBreak(), Host.Button("s"));

                // The id match ignores case: "ROW" finds the button inside the row panel, and
                // removing that button also drops the row panel it leaves empty.
                Assert.True(host.Source.RemoveItem("ROW"));
                Assert.DoesNotContain(row, host.Source.OriginalItems);
                // Removing the only slideout button also drops the break that has nothing left
                // after it, leaving just [a].
                Assert.True(host.Source.RemoveItem("s"));
                Assert.Equal(new RibbonItem[] { a }, host.Source.OriginalItems);
                // An id that matches nothing makes RemoveItem return false.
                Assert.False(host.Source.RemoveItem("missing"));
            });
        }

        [Fact]
        public void FindItemByCookieLooksInsideRowPanels()
        {
            Sta.Run(() =>
            {
                var inRow = new FlowRibbonButton { Id = "inRow", Cookie = "cookie" };
                var row = new FlowRibbonRowPanel();
                row.Items.Add(inRow);
                var host = new Host(Host.Button("a"), row);

                // The search reaches into row panels, and a cookie that matches nothing gives
                // null.
                Assert.Same(inRow, host.Source.FindItemByCookie("cookie"));
                Assert.Null(host.Source.FindItemByCookie("missing"));
            });
        }

        [Fact]
        public void SetupCommandsFillsTextAndToolTipFromTheCommandWithTheSameId()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var b = Host.Button("b");
                var host = new Host(a, b);
                var commands = new RibbonItemCollection { new RibbonButton { Id = "a", Text = "Alpha" }, new RibbonButton { Id = "b", Text = "Beta", ToolTip = "Beta tip" } };

                // Each button takes its Text from the command with the same id. When that command
                // has no ToolTip, its text is used as the tooltip too, as a shows.
                host.Source.SetupCommands(commands);

                Assert.Equal("Alpha", a.Text);
                Assert.Equal("Alpha", a.ToolTip);
                Assert.Equal("Beta tip", b.ToolTip);
            });
        }

        [Fact]
        public void IsItemInMainPanelTellsMainSlideoutAndGroupItemsApart()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var x = Host.Button("x");
                var split = Host.Split("split", x);
                var s = Host.Button("s");
                var host = new Host(a, split, new RibbonPanelBreak(), s);

                Assert.True(host.Source.IsItemInMainPanel(a));
                // For an item inside a split button the call still returns true and reports the
                // split as the item's expandable parent.
                Assert.True(host.Source.IsItemInMainPanel(x, out IFlowRibbonExpandableParent parent, out bool inSlideout));
                Assert.Same(split, parent);
                // A slideout item returns false with inSlideout set, while an item that is in
                // neither part returns false with inSlideout cleared.
                Assert.False(host.Source.IsItemInMainPanel(s, out parent, out inSlideout));
                Assert.True(inSlideout);
                Assert.False(host.Source.IsItemInMainPanel(Host.Button("elsewhere"), out parent, out inSlideout));
                Assert.False(inSlideout);
            });
        }

        [Fact]
        public void HasMoreThenOneVisibleItemsInMainCountsOnlyVisibleMainItems()
        {
            Sta.Run(() =>
            {
                var b = Host.Button("b");
                var host = new Host(Host.Button("a"), new RibbonSeparator(), b, new RibbonPanelBreak(), Host.Button("s"));

                // Separators and slideout items are not counted: a and b make two visible main
                // items, and hiding b leaves only one.
                Assert.True(host.Source.HasMoreThenOneVisibleItemsInMain());
                b.IsVisible = false;
                Assert.False(host.Source.HasMoreThenOneVisibleItemsInMain());
            });
        }
    }
}
