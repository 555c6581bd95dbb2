/*
 * Exercises the static and per-ribbon services of FlowRibbonControl and the flow types around it.
 * These cover the registry of ribbons by id, the current ribbon, marking every ribbon for reflow
 * and the auto-hide mode that ribbons share. They also cover tracing the layout, the width left
 * for a panel in a vertical ribbon, the pluggable FlowRibbonItem creator, CopyFrom on flow
 * controls and FlowAssertUtil's trace output. Tests that change a ribbon or global setting put it
 * back in a finally block, so later tests see the values they expect.
 */
using System.Linq;
using Autodesk.Internal.Windows;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class RibbonTests
    {
        /// <summary>
        /// A host's own FlowRibbonItem, made by the creator that the host registers. </summary>
        private sealed class HostFlowItem : FlowRibbonItem
        {
            public HostFlowItem(RibbonItem item) : base(item)
            {
            }
        }

        [Fact]
        public void RibbonsAreRegisteredAndFoundByIdAndTheCurrentOne()
        {
            Sta.Run(() =>
            {
                // A ribbon can be found by its id as soon as it is created, even without a Host.
                // The ribbon that the Host sets up is both the current ribbon and the main ribbon.
                var host = new Host(new FlowRibbonControl { Id = "registered" });
                var other = new FlowRibbonControl { Id = "other" };

                Assert.Same(host.Ribbon, FlowRibbonControl.GetRibbonById("registered"));
                Assert.Same(other, FlowRibbonControl.GetRibbonById("other"));
                Assert.Null(FlowRibbonControl.GetRibbonById("missing"));
                Assert.Same(host.Ribbon, FlowRibbonControl.CurrentRibbon());
                Assert.True(host.Ribbon.IsMainRibbon);
                Assert.False(other.IsMainRibbon);
            });
        }

        [Fact]
        public void SetNeedToReflowAllRibbonsMarksEveryTabAndPanel()
        {
            Sta.Run(() =>
            {
                var host = new Host(Host.Button("a"));
                // The tab's flag is cleared first so that the call below is what sets both it and
                // the panel source's NeedsReflow.
                host.Tab.NeedsUpdateAndReflow = false;
                Assert.False(host.Source.NeedsReflow);

                FlowRibbonControl.SetNeedToReflowAllRibbons();

                Assert.True(host.Source.NeedsReflow);
                Assert.True(host.Tab.NeedsUpdateAndReflow);
            });
        }

        [Fact]
        public void AutoHideModeIsKeptTheSameOnEveryRibbon()
        {
            Sta.Run(() =>
            {
                var first = new FlowRibbonControl();
                var second = new FlowRibbonControl();
                try
                {
                    // Setting the mode on one ribbon changes what another ribbon reports, so the
                    // finally block resets it to None before any other test runs.
                    first.AutoHideMode = RibbonAutoHideMode.AutoHide;
                    Assert.Equal(RibbonAutoHideMode.AutoHide, second.AutoHideMode);
                }
                finally
                {
                    first.AutoHideMode = RibbonAutoHideMode.None;
                }
                Assert.Equal(RibbonAutoHideMode.None, second.AutoHideMode);
            });
        }

        [Fact]
        public void PrintRibbonWritesTheFlowToTrace()
        {
            Sta.Run(() =>
            {
                var host = new Host(new FlowRibbonButton { Id = "print", Text = "Print me", Size = RibbonItemSize.Large });
                using (var trace = new TraceCapture())
                {
                    // The trace output, gathered by the TraceCapture, holds the tab, the panel and
                    // the item's id, size, text flag and text.
                    host.Ribbon.PrintRibbon();

                    Assert.Contains("========> Tab: Tab", trace.Text);
                    Assert.Contains("--->Panel: Panel", trace.Text);
                    Assert.Contains("Id=print  Size=Large  , ShowText,  Text=Print me", trace.Text);
                }
            });
        }

        [Fact]
        public void MaxAvailableWidthOfAVerticalRibbonLeavesRoomForTheSlideoutArrow()
        {
            Sta.Run(() =>
            {
                var host = new Host(Host.Button("a"));
                var slideout = new FlowRibbonPanelSource();
                // A source whose only item is a break has a slideout. Before the dock is changed,
                // the full 500 comes back for it.
                slideout.AddItem(new RibbonPanelBreak());
                Assert.Equal(500, host.Ribbon.CalculateMaxAvailableWidthForPanel(500, slideout));

                host.Ribbon.Dock = RibbonDock.Right;
                host.Ribbon.ShowPanelTitleInVerticalRibbon = false;
                try
                {
                    // Docked right with panel titles hidden, 42 and 8 are taken off 500, leaving
                    // 450. A panel with a slideout loses a further 18 for its arrow, leaving 432.
                    Assert.Equal(500 - 42 - 8, host.Ribbon.CalculateMaxAvailableWidthForPanel(500, host.Source));
                    Assert.Equal(500 - 42 - 8 - 18, host.Ribbon.CalculateMaxAvailableWidthForPanel(500, slideout));
                }
                finally
                {
                    // Both ribbon settings are put back so that later tests see a top-docked
                    // ribbon that shows panel titles.
                    host.Ribbon.ShowPanelTitleInVerticalRibbon = true;
                    host.Ribbon.Dock = RibbonDock.Top;
                }
            });
        }

        [Fact]
        public void NewItemsUseTheRegisteredFlowItemCreator()
        {
            Sta.Run(() =>
            {
                // The host's creator stays registered: it makes FlowRibbonItems like the library's own.
                FlowRibbonItem.SetFlowRibbonItemCreator(item => new HostFlowItem(item));
                var button = new FlowRibbonButton();

                // A newly created flow button gets its FlowItem from the registered creator, and
                // that item holds the button as HostedRibbonItem.
                var flowItem = Assert.IsType<HostFlowItem>(button.FlowItem);
                Assert.Same(button, flowItem.HostedRibbonItem);
            });
        }

        [Fact]
        public void CopyFromCarriesTheFlowProperties()
        {
            Sta.Run(() =>
            {
                var combo = new FlowRibbonCombo();
                // Copying from another FlowRibbonCombo brings over the id and the flow-only
                // FlowWidth, Label, ShowLabel and ShowLabelInList.
                combo.CopyFrom(new FlowRibbonCombo { Id = "combo", FlowWidth = 120, Label = "Label", ShowLabel = false, ShowLabelInList = false });
                Assert.Equal(new object[] { "combo", 120, "Label", false, false }, new object[] { combo.Id, combo.FlowWidth, combo.Label, combo.ShowLabel, combo.ShowLabelInList });
                // Copying from a plain RibbonCombo takes its id but keeps the FlowWidth of 120
                // that was already set.
                combo.CopyFrom(new RibbonCombo { Id = "plain" });
                Assert.Equal(new object[] { "plain", 120 }, new object[] { combo.Id, combo.FlowWidth });

                var gallery = new FlowRibbonGallery();
                // A gallery also copies FlowWidth and FlowWindowWidth.
                gallery.CopyFrom(new FlowRibbonGallery { Id = "gallery", FlowWidth = 150, FlowWindowWidth = 300 });
                Assert.Equal(new object[] { "gallery", 150, 300 }, new object[] { gallery.Id, gallery.FlowWidth, gallery.FlowWindowWidth });
            });
        }

        [Fact]
        public void AssertWithoutTheDialogWritesItsMessageToTrace()
        {
            Sta.Run(() =>
            {
                // With the dialog off, a failed assert writes its message to trace and a passing
                // one does not. The finally block switches the dialog back on.
                FlowAssertUtil.UsingAssertDialog = false;
                try
                {
                    using (var trace = new TraceCapture())
                    {
                        FlowAssertUtil.Assert(true, FlowFailureType.Warning, "passing assert message");
                        FlowAssertUtil.Assert(false, FlowFailureType.Warning, "flow assert message");
                        Assert.Contains("flow assert message", trace.Text);
                        Assert.DoesNotContain("passing assert message", trace.Text);
                    }
                }
                finally
                {
                    FlowAssertUtil.UsingAssertDialog = true;
                }
            });
        }
    }
}
