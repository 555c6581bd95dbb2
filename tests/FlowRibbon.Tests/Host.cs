using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Ribbon.FlowRibbon;
using Autodesk.Windows;
using Xunit;

// The library keeps its ribbons, appearance and menu items in static fields: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlowRibbon.Tests
{
    /// <summary>
    /// Runs the tests' WPF work on one STA thread shared by the whole run. </summary>
    internal static class Sta
    {
        /// <summary>
        /// Work queued here runs in order on the one thread below.
        /// </summary>
        private static readonly BlockingCollection<Action> mWork = new BlockingCollection<Action>();

        /// <summary>
        /// WPF objects belong to the thread that made them and the library keeps ribbons in static
        /// fields, so every test must run on this same thread.
        /// </summary>
        static Sta()
        {
            var thread = new Thread(() =>
            {
                foreach (Action work in mWork.GetConsumingEnumerable())
                {
                    work();
                }
            });
            // The loop never ends, so the thread must not keep the test process alive.
            thread.IsBackground = true;
            // WPF controls need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                mWork.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // Kept to rethrow on the test's thread with the original stack trace.
                        failure = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        // In finally so the caller is released even when the test fails.
                        done.Set();
                    }
                });
                // Blocks until the action is done; calling Run from inside an action would wait
                // forever, as the one STA thread is busy.
                done.Wait();
            }
            failure?.Throw();
        }
    }

    /// <summary>
    /// A ribbon joined as a host joins it: ribbon, tab, panel and FlowRibbonPanelSource, made the current
    /// ribbon and flowed with the Normal appearance. </summary>
    internal sealed class Host
    {
        public Host(params RibbonItem[] items) : this(new FlowRibbonControl(), items)
        {
        }

        public Host(FlowRibbonControl ribbon, params RibbonItem[] items)
        {
            Ribbon = ribbon;
            Source = new FlowRibbonPanelSource { Title = "Panel" };
            foreach (RibbonItem item in items)
            {
                Source.AddItem(item);
            }
            Panel = new FlowRibbonPanel { Source = Source };
            Tab = new FlowRibbonTab { Title = "Tab" };
            Tab.Panels.Add(Panel);
            Ribbon.Tabs.Add(Tab);
            FlowRibbonControl.SetCurrentRibbon(Ribbon);
            FlowRibbonControl.SetFlowParameters(RibbonAppearance.Normal);
        }

        public FlowRibbonControl Ribbon { get; }

        public FlowRibbonTab Tab { get; }

        public FlowRibbonPanel Panel { get; }

        public FlowRibbonPanelSource Source { get; }

        public static FlowRibbonButton Button(string id, RibbonItemSize size = RibbonItemSize.Standard)
        {
            return new FlowRibbonButton
            {
                Id = id,
                Size = size,
                Orientation = size == RibbonItemSize.Large ? Orientation.Vertical : Orientation.Horizontal
            };
        }

        public static FlowRibbonSplitButton Split(string id, params RibbonItem[] items)
        {
            var split = new FlowRibbonSplitButton { Id = id };
            foreach (RibbonItem item in items)
            {
                split.Items.Add(item);
            }
            return split;
        }

        /// <summary>
        /// Installs the library's context menu into a new menu, as the host does for a right click on item. </summary>
        public ContextMenu RightClick(RibbonItem item)
        {
            var menu = new ContextMenu();
            FlowRibbonContextMenuItem.Install(menu, item, Panel);
            return menu;
        }

        public static MenuItem Find(ItemsControl menu, string header)
        {
            // Single fails the test when no item, or more than one, has the header.
            return menu.Items.OfType<MenuItem>().Single(item => (string)item.Header == header);
        }

        public static void Click(MenuItem item)
        {
            // Raises Click without the menu being shown.
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent, item));
        }

        /// <summary>
        /// The reflowed items and, after each row panel, the items in it. </summary>
        public RibbonItem[] Flow()
        {
            return new RibbonItemEnumerator(Source.Items).ToArray();
        }
    }

    /// <summary>
    /// Collects what is written to Trace while it lives. </summary>
    internal sealed class TraceCapture : TraceListener
    {
        private readonly StringBuilder mText = new StringBuilder();

        /// <summary>
        /// Stays in the global Trace listeners until disposed, collecting for every later test.
        /// </summary>
        public TraceCapture()
        {
            Trace.Listeners.Add(this);
        }

        public string Text => mText.ToString();

        public override void Write(string message)
        {
            mText.Append(message);
        }

        public override void WriteLine(string message)
        {
            mText.AppendLine(message);
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
