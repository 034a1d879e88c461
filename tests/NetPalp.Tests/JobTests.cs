/*
 * Drives MainPage through Session as a user would, with clicks, double clicks, drags and menu
 * choices, and checks both the page's symbols and dialogs and NetPalpServer's in-memory maps.
 * Replies from the server arrive asynchronously, so each test passes s.Pump a condition on the
 * state those replies change before checking results that depend on them. Most tests start with a
 * prepared map of the nodes web-1 and db-1, the bus bus-1 and link-1 joining web-1 to bus-1, which
 * the page receives through its load command.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Expression.Interactivity.Core;
using Xunit;

namespace NetPalp.Tests
{
    // One test a job, played as the user plays it, against the server stand-in.
    public class JobTests
    {
        [Fact]
        public void StartLoadsMapAndEvents()
        {
            using (Session s = new Session(withMap: true))
            {
                // The map comes in the reply to the load command sent by the MainPage constructor.
                // Links are applied last, so a link on the canvas means the whole map is there.
                s.Pump(() => s.page.canvasBottom.Children.OfType<Link>().Any());
                Node web = s.Node("web-1");
                Link link = s.Symbol<Link>("link-1");
                // The keys are in the order the nodes were added, which follows the order of the
                // addNode commands in the load reply.
                Assert.Equal(new[] { "web-1", "db-1" }, s.page.dicNameToNode.Keys);
                Assert.Same(web, link.symbolA);
                Assert.Same(s.Symbol<Bus>("bus-1"), link.symbolB);
                Assert.Equal("web-1", ((TextBlock)web.GetTemplateChild("txbName")).Text);
                // The only event so far is the one the server logs when it starts, sent in the
                // first page with the load reply.
                Assert.Equal("NetPalp server started", s.page.events.Single().description);
            }
        }

        [Fact]
        public void DiscoverAddsDevicesInRangesAndCloses()
        {
            using (Session s = new Session())
            {
                s.Click("btnMenu");
                s.Click("btnDiscover");
                DlgDiscover dlg = s.Window<DlgDiscover>();
                dlg.txbRange.Text = "192.0.2.1-192.0.2.15\n198.51.100.30";
                dlg.btnDiscover.UserClick();
                // The dialog is checked right after the click, before any reply, while discovery
                // is still running.
                Assert.Equal("Discovering", ExtendedVisualStateManager.GetElementState(dlg.LayoutRoot));
                // MainPage closes the dialog by setting DialogResult when discoverEnd arrives.
                s.Pump(() => s.Window<DlgDiscover>() == null);
                // The four devices found are added to the page in the order of the addNode
                // commands in the reply.
                Assert.Equal(new[] { "router-1", "web-1", "web-2", "backup-1" }, s.page.dicNameToNode.Keys);
                Assert.Equal(4, s.server.nodes.Count);
                Assert.Equal("Normal", ExtendedVisualStateManager.GetElementState(dlg.LayoutRoot));
            }
        }

        [Fact]
        public void NodePropertiesRenameAndSetCustomProperty()
        {
            using (Session s = new Session(withMap: true))
            {
                Node web = s.Node("web-1");
                // A ClickCount of 2 makes Symbol_MouseLeftButtonDown open DlgNodeProperty.
                web.UserMouse("MouseLeftButtonDown", new Point(50, 50), 2);
                DlgNodeProperty dlg = s.Window<DlgNodeProperty>();
                Assert.Equal(new[] { "Name", "IP 1", "HTTP(80)", "Custom Property 1", "Custom Property 2", "Custom Property 3" },
                    dlg.propsDisplay.Select(p => p.label));
                dlg.propsDisplay[0].value = "frontend";
                DisplayProp custom = dlg.propsDisplay[3];
                dlg.dtgProperty.SelectedItem = custom;
                custom.label = "Rack";
                custom.value = "A1";
                // The grid's edit must be committed, or the new label and value may not reach the
                // dialog's properties.
                dlg.dtgProperty.CommitEdit();
                dlg.chkbShowName.UserClick();
                dlg.OKButton.UserClick();
                // The server removes the old key and stores the node under its new name, so
                // waiting for frontend waits for the whole change.
                s.Pump(() => s.server.nodes.ContainsKey("frontend"));
                Assert.Equal(new[] { "frontend", "db-1" }, s.page.dicNameToNode.Keys);
                Assert.Equal("frontend", ((TextBlock)web.GetTemplateChild("txbName")).Text);
                Assert.Equal(Visibility.Collapsed, ((TextBlock)web.GetTemplateChild("txbName")).Visibility);
                Assert.Equal("Rack", web.GetLabelByName("custom0"));
                Assert.Equal("A1", (string)s.server.nodes["frontend"]["custom0"]);
                Assert.False((bool)s.server.nodes["frontend"]["showName"]);
                Assert.False(s.server.nodes.ContainsKey("web-1"));
                Assert.Null(s.Window<DlgNodeProperty>());
            }
        }

        [Fact]
        public void LinePropertiesOfBusAndLink()
        {
            using (Session s = new Session(withMap: true))
            {
                s.Pump(() => s.page.canvasBottom.Children.OfType<Link>().Any());
                Bus bus = s.Symbol<Bus>("bus-1");
                ((Line)bus.GetTemplateChild("line")).UserMouse("MouseLeftButtonDown", new Point(100, 200), 2);
                DlgLineProperty dlg = s.Window<DlgLineProperty>();
                dlg.rdbtnDash.UserClick();
                dlg.sliderWidth.Value = 4;
                // The colour is read from the swatch itself, so the test does not depend on which
                // colour btn40 holds.
                dlg.colorPicker.btn40.UserClick();
                Color picked = ((SolidColorBrush)dlg.colorPicker.btn40.Background).Color;
                Assert.Equal("4", dlg.txbWidth.Text);
                Assert.Equal(picked, ((SolidColorBrush)dlg.lineSample.Stroke).Color);
                dlg.OKButton.UserClick();
                // isDashed turning true shows the server has stored the modified bus.
                s.Pump(() => (bool)s.server.buses["bus-1"]["isDashed"]);
                Assert.Equal(4, (double)s.server.buses["bus-1"]["thickness"]);
                Assert.Equal(picked, bus.color);
                Assert.Equal(8, ((Rectangle)bus.GetTemplateChild("rectA")).Width);

                Link link = s.Symbol<Link>("link-1");
                ((Line)link.GetTemplateChild("line")).UserMouse("MouseLeftButtonDown", new Point(60, 100), 2);
                s.Window<DlgLineProperty>().sliderWidth.Value = 3;
                s.Window<DlgLineProperty>().OKButton.UserClick();
                s.Pump(() => (double)s.server.links["link-1"]["thickness"] == 3);
                Line line = (Line)link.GetTemplateChild("line");
                // After the link's thickness becomes 3, its border line's X1 sits 3.5 left of the
                // line's X1.
                Assert.Equal(line.X1 - 3.5, ((Line)link.GetTemplateChild("lineBorderA")).X1);
            }
        }

        [Fact]
        public void BusDrawnAndEndDraggedWithLinkFollowing()
        {
            using (Session s = new Session(withMap: true))
            {
                s.Pump(() => s.page.canvasBottom.Children.OfType<Link>().Any());
                s.Click("rdbtnBus");
                // Worked example: x 123 snaps to 120, y 287 snaps to 290, and the right end is 120
                // + 200 = 320.
                s.page.canvasBottom.UserMouse("MouseLeftButtonDown", new Point(123, 287));
                Bus drawn = s.page.canvasBottom.Children.OfType<Bus>().Last();
                Assert.Equal(new[] { 120.0, 320.0, 290.0 }, new[] { drawn.x1, drawn.x2, drawn.y });
                s.Pump(() => s.server.buses.ContainsKey(drawn.name));

                s.Click("rdbtnSelect");
                Bus bus = s.Symbol<Bus>("bus-1");
                Line linkLine = (Line)s.Symbol<Link>("link-1").GetTemplateChild("line");
                // link-1 runs vertically at x 60 down to the bus line at y 200.
                Assert.Equal(new[] { 60.0, 60.0, 200.0 }, new[] { linkLine.X1, linkLine.X2, linkLine.Y2 });
                ((Line)bus.GetTemplateChild("line")).UserMouse("MouseLeftButtonDown", new Point(100, 200));
                Rectangle rectA = (Rectangle)bus.GetTemplateChild("rectA");
                rectA.UserMouse("MouseLeftButtonDown", new Point(20, 200));
                // The dragged end snaps to 100 (104 rounds down on a grid of 10), and the link's
                // lower end follows it to x 100.
                rectA.UserMouse("MouseMove", new Point(104, 200));
                rectA.UserMouse("MouseLeftButtonUp", new Point(104, 200));
                Assert.Equal(100, bus.x1);
                Assert.Equal(100, linkLine.X2);
                s.Pump(() => (double)s.server.buses["bus-1"]["x1"] == 100);
            }
        }

        [Fact]
        public void LinkDrawnWithLineToolOnlyOnce()
        {
            using (Session s = new Session(withMap: true))
            {
                s.Click("rdbtnLine");
                Node db = s.Node("db-1");
                Bus bus = s.Symbol<Bus>("bus-1");
                // The second round clicks the same pair again, which SetSymbolA refuses, so only
                // one new link is made.
                for (int i = 0; i < 2; i++)
                {
                    db.UserMouse("MouseLeftButtonDown", new Point(250, 50));
                    ((Line)bus.GetTemplateChild("line")).UserMouse("MouseLeftButtonDown", new Point(100, 200));
                }
                Link link = db.links.Single();
                Assert.Same(bus, link.symbolB);
                Assert.Contains(link, bus.links);
                // The server holds two links: link-1 from the map and the one just drawn.
                s.Pump(() => s.server.links.Count == 2);
                Assert.Equal("db-1", (string)s.server.links[link.name]["nameA"]);
                Assert.Equal(2, s.page.canvasBottom.Children.OfType<Link>().Count());
            }
        }

        [Fact]
        public void SelectionHoverAndContextMenu()
        {
            using (Session s = new Session(withMap: true))
            {
                Node web = s.Node("web-1");
                Node db = s.Node("db-1");
                Rectangle frame = (Rectangle)web.GetTemplateChild("rectSelect");
                // Hovering sets Selecting, which shows the selection frame in light grey. Leaving
                // again hides the frame.
                web.UserMouse("MouseEnter", new Point(50, 50));
                Assert.Equal(SymbolSelectState.Selecting, web.stateSelect);
                Assert.Equal(Colors.LightGray, ((SolidColorBrush)frame.Stroke).Color);
                web.UserMouse("MouseLeave", new Point(0, 0));
                Assert.Equal(Visibility.Collapsed, frame.Visibility);
                web.UserMouse("MouseLeftButtonDown", new Point(50, 50));
                Assert.Same(web, s.page.symbolHit);
                // Right-clicking db-1 makes it symbolHit, and the symbolHit setter returns web-1
                // to Normal.
                db.UserMouse("MouseRightButtonDown", new Point(250, 50));
                Assert.Equal(SymbolSelectState.Normal, web.stateSelect);
                Assert.Equal(Visibility.Visible, s.page.menuContext.Visibility);
                // The menu sits at the click point, x 250 measured against canvasTop.
                Assert.Equal(250.0, s.page.menuContext.GetValue(Canvas.LeftProperty));
                s.Click("btnProperty");
                Assert.Same(db, s.Window<DlgNodeProperty>().node);
                // A click on empty canvas under the Select tool clears the selection, and the
                // symbolHit setter resets db-1.
                s.page.canvasBottom.UserMouse("MouseLeftButtonDown", new Point(500, 500));
                Assert.Null(s.page.symbolHit);
                Assert.Equal(SymbolSelectState.Normal, db.stateSelect);
            }
        }

        [Fact]
        public void DeleteConfirmedRemovesSymbolAndLinks()
        {
            using (Session s = new Session(withMap: true))
            {
                s.Pump(() => s.page.canvasBottom.Children.OfType<Link>().Any());
                Node web = s.Node("web-1");
                web.UserMouse("MouseRightButtonDown", new Point(50, 50));
                s.Click("btnDelete");
                s.Window<DlgConfirmDelete>().OKButton.UserClick();
                Assert.False(s.page.dicNameToNode.ContainsKey("web-1"));
                Assert.DoesNotContain(web, s.page.canvasBottom.Children);
                // Deleting web-1 also removes link-1, its only link, from the canvas and from
                // bus-1.
                Assert.Empty(s.page.canvasBottom.Children.OfType<Link>());
                Assert.Empty(s.Symbol<Bus>("bus-1").links);
                s.Pump(() => !s.server.nodes.ContainsKey("web-1"));
                // The server drops every link naming the deleted node.
                Assert.Empty(s.server.links);
            }
        }

        [Fact]
        public void EventsPagedWithMoreUntilNoMore()
        {
            // With the server's start log there are seven events. Load brings the newest five,
            // starting at event 5, More brings the remaining two, and a further More is answered
            // with noMoreEvent.
            using (Session s = new Session(events: 6))
            {
                s.Click("btnMenu");
                s.Click("btnEvents");
                DlgEvent dlg = s.Window<DlgEvent>();
                Assert.Equal("event 5", s.page.events.First().description);
                Assert.Equal(Visibility.Visible, dlg.btnMore.Visibility);
                dlg.btnMore.UserClick();
                // The More button is hidden while its request is pending and shown again when the
                // next page arrives.
                Assert.Equal(Visibility.Collapsed, dlg.btnMore.Visibility);
                s.Pump(() => s.page.events.Count == 7 && dlg.btnMore.Visibility == Visibility.Visible);
                Assert.Equal("NetPalp server started", s.page.events.Last().description);
                dlg.btnMore.UserClick();
                // The third request gets noMoreEvent. Redrawing afterwards must keep the count at
                // seven and the button collapsed.
                s.Pump(() => s.server.handled.Count(n => n == "moreEvent") == 2);
                s.Settle();
                dlg.ReloadEvent();
                s.Settle();
                Assert.Equal(7, s.page.events.Count);
                Assert.Equal(Visibility.Collapsed, dlg.btnMore.Visibility);
            }
        }

        [Fact]
        public void RegisterRefusedShowsFailure()
        {
            using (Session s = new Session())
            {
                s.Click("btnMenu");
                s.Click("btnRegister");
                DlgRegister dlg = s.Window<DlgRegister>();
                Assert.Equal(Visibility.Collapsed, dlg.imgResult.Visibility);
                dlg.txbEmail.Text = "admin@example.org";
                dlg.txbSerial.Text = "0000-0000-0000";
                // The server answers register with registerFail, so the dialog stays open and
                // shows the failure image.
                dlg.OKButton.UserClick();
                s.Pump(() => dlg.imgResult.Visibility == Visibility.Visible);
                Assert.Equal("Images/RegFail.png", ((BitmapImage)dlg.imgResult.Source).UriSource.OriginalString);
                Assert.Same(dlg, s.Window<DlgRegister>());
            }
        }

        [Fact]
        public void AboutOpensAndCloses()
        {
            using (Session s = new Session())
            {
                s.Click("btnMenu");
                Assert.Equal(Visibility.Visible, s.page.menuTools.Visibility);
                s.Click("btnAbout");
                // Choosing an item unchecks btnMenu, which hides the tool menu.
                Assert.Equal(Visibility.Collapsed, s.page.menuTools.Visibility);
                DlgAbout dlg = s.Window<DlgAbout>();
                ((Button)dlg.FindName("CancelButton")).UserClick();
                // Cancel gives a DialogResult of false, and the dialog is closed.
                Assert.False(dlg.DialogResult);
                Assert.Null(s.Window<DlgAbout>());
            }
        }

        [Fact]
        public void UnhandledErrorIsReportedAndAppGoesOn()
        {
            TextWriter stderr = Console.Error;
            StringWriter report = new StringWriter();
            // Error reports are read from standard error, which is restored in the finally block
            // even when the test fails.
            Console.SetError(report);
            try
            {
                using (Session s = new Session(serverUp: false))
                {
                    // With no server, the load command fails and its error, which names the host
                    // and port of the app's source, is reported through ReportErrorToDOM.
                    s.Pump(() => report.ToString().Contains(Application.Current.Host.Source.Authority));
                    // An exception thrown on the dispatcher must be reported while the app stays
                    // usable, as shown when About opens afterwards.
                    Deployment.Current.Dispatcher.BeginInvoke(() => throw new InvalidOperationException("lost"));
                    s.Pump(() => report.ToString().Contains("Unhandled Error in Silverlight Application lost"));
                    s.Click("btnMenu");
                    s.Click("btnAbout");
                    Assert.NotNull(s.Window<DlgAbout>());
                }
            }
            finally
            {
                Console.SetError(stderr);
            }
        }
    }
}
