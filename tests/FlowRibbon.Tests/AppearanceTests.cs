/*
 * Tests the library's static appearance and docking calls on ribbons built by Host, each on the
 * shared STA thread. Host's constructor resets the appearance to Normal, so each test starts from
 * Normal. The docking test docks back at the top in a finally block so that later tests start from
 * a top dock. The event test removes its handler the same way.
 */
using System.Linq;
using System.Windows.Controls;
using Autodesk.Internal.Windows;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

namespace FlowRibbon.Tests
{
    public class AppearanceTests
    {
        [Fact]
        public void SetRibbonAppearanceSetsEveryRibbonsOverridesAndFiresTheEvent()
        {
            Sta.Run(() =>
            {
                // Made before the Host, so it is not the current ribbon; its overrides show that
                // SetRibbonAppearance reaches ribbons other than the current one.
                var other = new FlowRibbonControl();
                var host = new Host(Host.Button("a"));
                // The handler stores the event's appearance as an int, so the assertion below
                // compares it with the cast enum value.
                int fired = -1;
                delegate_RibbonAppearanceChanged handler = e => fired = e.Appearance;
                FlowRibbonEvents.Instance.RibbonAppearanceChanged += handler;
                try
                {
                    FlowRibbonControl.SetRibbonAppearance(RibbonAppearance.TextOff);
                    Assert.Equal((int)RibbonAppearance.TextOff, fired);
                    // TextOff turns item text off but leaves the item size override at null on the
                    // current ribbon.
                    Assert.False(other.NullableIsItemTextVisible);
                    Assert.Null(host.Ribbon.ItemSize);

                    // After a second call, GetRibbonAppearance returns the latest appearance, and
                    // Large sets both the size and the horizontal item orientation.
                    FlowRibbonControl.SetRibbonAppearance(RibbonAppearance.Large);
                    Assert.Equal(RibbonAppearance.Large, FlowRibbonControl.GetRibbonAppearance());
                    Assert.Equal(RibbonItemSize.Large, other.ItemSize);
                    Assert.Equal(Orientation.Horizontal, host.Ribbon.ItemOrientation);
                }
                finally
                {
                    // The event source is reached through a static Instance and is shared by every
                    // test, so the handler must not outlive this one.
                    FlowRibbonEvents.Instance.RibbonAppearanceChanged -= handler;
                }
            });
        }

        [Fact]
        public void AppearanceMenuItemChecksTheCurrentAppearanceAndSetsItsOwn()
        {
            Sta.Run(() =>
            {
                var a = Host.Button("a");
                var host = new Host(a);
                // The appearance item is reached through a static getter, so installing the menu
                // must put that same object into this menu.
                ContextMenu menu = host.RightClick(a);
                MenuItem appearances = FlowRibbonContextMenuItem.GetRibbonAppearanceMenuItem();

                Assert.Contains(appearances, menu.Items.OfType<MenuItem>());
                // Host flowed with Normal, so exactly one submenu item, Normal, is checked.
                Assert.Equal(new[] { "Normal" }, appearances.Items.OfType<MenuItem>().Where(item => item.IsChecked).Select(item => (string)item.Header));

                Host.Click(Host.Find(appearances, "Small"));
                Assert.Equal(RibbonAppearance.Small, FlowRibbonControl.GetRibbonAppearance());
                // Clicking Small both records the appearance and sets every item to Standard size.
                Assert.Equal(RibbonItemSize.Standard, host.Ribbon.ItemSize);
            });
        }

        [Fact]
        public void DockingToASideMakesTheRibbonVerticalAndTurnsNormalIntoSmallWhenAsked()
        {
            Sta.Run(() =>
            {
                var host = new Host(Host.Button("a"));
                try
                {
                    // With the flag false, docking at a side only turns the ribbon vertical; the
                    // appearance stays Normal.
                    FlowRibbonControl.DockRibbon(RibbonDock.Right, false);
                    Assert.Equal(Orientation.Vertical, host.Ribbon.RibbonOrientation);
                    Assert.Equal(RibbonAppearance.Normal, FlowRibbonControl.GetRibbonAppearance());

                    FlowRibbonControl.DockRibbon(RibbonDock.Top, false);
                    // The ribbon is first docked at the top again, so this call is again a move to
                    // a side, now with the flag set: Normal becomes Small, with horizontal items
                    // and visible text.
                    FlowRibbonControl.DockRibbon(RibbonDock.Right, true);
                    Assert.Equal(RibbonAppearance.Small, FlowRibbonControl.GetRibbonAppearance());
                    Assert.Equal(Orientation.Horizontal, host.Ribbon.ItemOrientation);
                    Assert.True(host.Ribbon.NullableIsItemTextVisible);

                    // Docking back at the top with the flag set turns Small back into Normal.
                    FlowRibbonControl.DockRibbon(RibbonDock.Top, true);
                    Assert.Equal(Orientation.Horizontal, host.Ribbon.RibbonOrientation);
                    Assert.Equal(RibbonAppearance.Normal, FlowRibbonControl.GetRibbonAppearance());
                }
                finally
                {
                    FlowRibbonControl.DockRibbon(RibbonDock.Top, false);
                }
            });
        }
    }
}
