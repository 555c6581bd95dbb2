/*
 * Checks how the panel source reflows its OriginalItems into Items for the ribbon appearance in
 * use. Large buttons stay on their own. Standard buttons are gathered into a FlowRibbonRowPanel
 * whose rows are split by RibbonRowBreak items, and the tests map those breaks to null to compare
 * the row order. A hidden panel is left unreflowed and keeps NeedsReflow set until it is shown
 * again.
 */
using System.Linq;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class ReflowTests
    {
        [Fact]
        public void NormalGroupsStandardButtonsIntoRowPanelsOfUpToThreeRows()
        {
            Sta.Run(() =>
            {
                var large = Host.Button("large", RibbonItemSize.Large);
                var a = Host.Button("a");
                var b = Host.Button("b");
                var c = Host.Button("c");
                var d = Host.Button("d");
                // The four standard buttons after the large one fill a three-row panel column by
                // column, so the rows read [a, d], [b], [c].
                var host = new Host(large, a, b, c, d);

                Assert.Equal(2, host.Source.Items.Count);
                Assert.Same(large, host.Source.Items[0]);
                var rows = Assert.IsType<FlowRibbonRowPanel>(host.Source.Items[1]);
                Assert.Equal(new RibbonItem[] { a, d, null, b, null, c }, rows.Items.Select(item => item is RibbonRowBreak ? null : item));
                // The reflow seen above leaves no reflow pending.
                Assert.False(host.Source.NeedsReflow);
            });
        }

        [Fact]
        public void LargeLaysButtonsInTwoRowsAndCompactLeavesThemInOneRowWithoutSeparators()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var b = Host.Button("b");
                var c = Host.Button("c");
                var host = new Host(a, new RibbonSeparator(), b, c);

                // In Large appearance the separator is dropped, and the three buttons go into two
                // rows filled column by column: [a, c], [b].
                FlowRibbonControl.SetRibbonAppearance(RibbonAppearance.Large);
                var rows = Assert.IsType<FlowRibbonRowPanel>(Assert.Single(host.Source.Items));
                Assert.Equal(new RibbonItem[] { a, c, null, b }, rows.Items.Select(item => item is RibbonRowBreak ? null : item));

                // Compact appearance puts the buttons straight into Items, with no row panel and
                // no separator.
                FlowRibbonControl.SetRibbonAppearance(RibbonAppearance.Compact);
                Assert.Equal(new RibbonItem[] { a, b, c }, host.Source.Items);

                // The slideout's buttons, after the panel break, are laid in two rows too
                var d = Host.Button("d");
                var e = Host.Button("e");
                // The items added after the break form a slideout. In Large appearance the reflow
                // keeps the break and lays d and e in two rows of one button each.
                host.Source.AddItem(new RibbonPanelBreak());
                host.Source.AddItem(d);
                host.Source.AddItem(e);
                FlowRibbonControl.SetRibbonAppearance(RibbonAppearance.Large);
                Assert.Equal(3, host.Source.Items.Count);
                Assert.IsType<RibbonPanelBreak>(host.Source.Items[1]);
                rows = Assert.IsType<FlowRibbonRowPanel>(host.Source.Items[2]);
                Assert.Equal(new RibbonItem[] { d, null, e }, rows.Items.Select(item => item is RibbonRowBreak ? null : item));
            });
        }

        [Fact]
        public void HiddenPanelIsMarkedForReflowAndReflowedOnlyWhenItIsShown()
        {
            Sta.Run(() =>
            {
                var host = new Host(Host.Button("a", RibbonItemSize.Large));
                var added = Host.Button("added", RibbonItemSize.Large);
                // While the panel is hidden, ReflowTabs does not pick up the added item, and the
                // source is only marked NeedsReflow.
                host.Panel.IsVisible = false;
                host.Source.AddItem(added);

                host.Ribbon.ReflowTabs(false);
                Assert.DoesNotContain(added, host.Source.Items);
                Assert.True(host.Source.NeedsReflow);

                // Once the panel is shown, the next ReflowTabs brings the added item into Items.
                host.Panel.IsVisible = true;
                host.Ribbon.ReflowTabs(false);
                Assert.Contains(added, host.Source.Items);
            });
        }
    }
}
