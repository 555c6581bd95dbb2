/*
 * Tests how a FlowRibbonSplitButton flows in its panel. Clicking the context menu's Expand Group
 * and Collapse Group items swaps the split for its items and back. A split with a single visible
 * item flows as that item's button unless AutoCollapseToButton is turned off. Host.Flow reads the
 * reflowed panel, including items nested in row panels.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class GroupTests
    {
        [Fact]
        public void GroupMenuItemsExpandASplitButtonIntoThePanelAndCollapseItAgain()
        {
            Sta.Run(() =>
            {
                var split = Host.Split("split", Host.Button("x"), Host.Button("y"));
                var host = new Host(split);
                ContextMenu menu = host.RightClick(split);

                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Collapse Group").Visibility);
                // Expanding replaces the split in the flow with one FlowRibbonButton for each of
                // its items, each marked IsExpandedItem and pointing back to the split.
                Host.Click(Host.Find(menu, "Expand Group"));

                Assert.True(split.FlyoutIsExpaned);
                Assert.DoesNotContain(split, host.Flow());
                FlowRibbonButton[] expanded = host.Flow().OfType<FlowRibbonButton>().ToArray();
                Assert.Equal(new[] { "x", "y" }, expanded.Select(item => item.Id));
                Assert.All(expanded, item => Assert.True(item.IsExpandedItem && item.ParentItem == split));
                // The flowed x is not the object held in split.Items, so the expanded buttons are
                // other objects with the same Ids.
                Assert.DoesNotContain(expanded[0], split.Items);

                menu = host.RightClick(expanded[0]);
                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Expand Group").Visibility);
                // For an expanded item, moving applies to the whole group, so the single-item Move
                // to Slideout is hidden.
                Assert.Equal(Visibility.Visible, Host.Find(menu, "Move Group to Slideout").Visibility);
                Assert.Equal(Visibility.Collapsed, Host.Find(menu, "Move to Slideout").Visibility);
                Host.Click(Host.Find(menu, "Collapse Group"));

                Assert.False(split.FlyoutIsExpaned);
                Assert.Contains(split, host.Flow());
                Assert.DoesNotContain(expanded[0], host.Flow());
            });
        }

        [Fact]
        public void SplitButtonWithOneVisibleItemFlowsAsThatItemsButton()
        {
            Sta.Run(() =>
            {
                var x = Host.Button("x");
                // y is hidden, so x is the only visible item.
                var split = Host.Split("split", x, new FlowRibbonButton { Id = "y", IsVisible = false });
                split.Size = RibbonItemSize.Large;
                var host = new Host(split);

                var shown = Assert.IsType<FlowRibbonButton>(Assert.Single(host.Source.Items));
                Assert.Equal("x", shown.Id);
                // The shown button takes the split's Large size and is the object that
                // x.ExpandedItem points to.
                Assert.Equal(RibbonItemSize.Large, shown.Size);
                Assert.Same(shown, x.ExpandedItem);

                split.AutoCollapseToButton = false;
                // The split's flag is read again only when the panel is reflowed; afterwards the
                // split itself is the single flowed item.
                host.Ribbon.ReflowPanel(host.Panel);
                Assert.Same(split, Assert.Single(host.Source.Items));
            });
        }
    }
}
