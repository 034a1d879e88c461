/*
 * These tests drive NetPalp's validation and editing rules the way a user would, through simulated
 * mouse and button input on a live Session. Errors are read back through each object's
 * IDataErrorInfo indexer, keyed by the property name. Tests that touch the map open their own
 * Session with withMap, so the server starts with web-1, db-1, bus-1 and link-1. Disposing the
 * Session stops its server.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Xunit;

namespace NetPalp.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests
    {
        /// <summary>
        /// Opens the property dialog of a named node by double-clicking it (click count 2) and
        /// returns the most recently opened DlgNodeProperty.
        /// </summary>
        private static DlgNodeProperty OpenNodeProperty(Session s, string name)
        {
            s.Node(name).UserMouse("MouseLeftButtonDown", new Point(0, 0), 2);
            return s.Window<DlgNodeProperty>();
        }

        [Fact]
        public void DiscoverRangeForms()
        {
            Discover discover = new Discover();
            // One input may mix newlines and spaces as separators, and may mix an explicit range,
            // a wildcard last octet, a CIDR block and a single address.
            Assert.True(discover.IsValidRange("192.0.2.1-192.0.2.20\n198.51.100.* 203.0.113.9/29 192.0.2.77"));
            Assert.Equal(new[] { "192.0.2.1-192.0.2.20", "198.51.100.1-198.51.100.254", "203.0.113.9-203.0.113.14", "192.0.2.77-192.0.2.77" },
                discover.ranges);
            // Blank lines, doubled spaces and a trailing newline are accepted as separators.
            Assert.True(discover.IsValidRange("192.0.2.1\n\n192.0.2.2  192.0.2.3\n"));
            IDataErrorInfo errors = discover;
            // Setting Range and reading errors["Range"] checks the whole text; the /22 case passes
            // while the /20 case and the two-octet wildcard are over the limit.
            discover.Range = "198.51.*";
            Assert.Equal("Too many IP addresses to be discovered", errors["Range"]);
            discover.Range = "192.0.2.0/20";
            Assert.Equal("Too many IP addresses to be discovered", errors["Range"]);
            discover.Range = "192.0.2.300";
            Assert.Equal("The format of IP ranges is not correct", errors["Range"]);
            discover.Range = "192.0.2.0/22";
            Assert.Null(errors["Range"]);
        }

        [Fact]
        public void NodePropertyChecksDisableOk()
        {
            using (Session s = new Session(withMap: true))
            {
                DlgNodeProperty dlg = OpenNodeProperty(s, "web-1");
                // Rows follow the seeded web-1 data in this order: name, IP 1, its HTTP(80) port,
                // then the custom property row.
                DisplayProp name = dlg.propsDisplay[0];
                DisplayProp ip = dlg.propsDisplay[1];
                DisplayProp port = dlg.propsDisplay[2];
                DisplayProp custom = dlg.propsDisplay[3];

                name.value = "";
                Assert.Equal("Name cannot be null", ((IDataErrorInfo)name)["value"]);
                ip.value = "192.0.2.99";
                // OK with an empty name leaves the same dialog open, so the dialog is not closed
                // while a field is invalid.
                dlg.OKButton.UserClick();
                Assert.Same(dlg, s.Window<DlgNodeProperty>());
                name.value = "db-1";
                // db-1 is the other seeded node, so taking its name is reported as a duplicate and
                // OK is disabled.
                Assert.Equal("This name has been used", ((IDataErrorInfo)name)["value"]);
                Assert.False(dlg.OKButton.IsEnabled);
                name.value = "web-1";
                Assert.Null(((IDataErrorInfo)name)["value"]);

                ip.value = "192.0.2.300";
                Assert.Equal("The format of IP is not correct", ((IDataErrorInfo)ip)["value"]);
                ip.value = "192.0.2.20";
                Assert.Equal("This IP already exists", ((IDataErrorInfo)ip)["value"]);
                ip.value = "192.0.2.10";
                Assert.True(dlg.OKButton.IsEnabled);

                dlg.dtgProperty.SelectedItem = port;
                // Delete IP is only enabled on an IP row, not on a port row.
                Assert.False(dlg.btnDeleteIP.IsEnabled);
                port.label = "HTTP";
                // A port label must carry the port number in parentheses, as in "Web(8080)".
                Assert.Equal("Format: Port name (Port number)", ((IDataErrorInfo)port)["label"]);
                port.label = "Web(8080)";
                Assert.Null(((IDataErrorInfo)port)["label"]);

                dlg.dtgProperty.SelectedItem = custom;
                // Giving the custom row a value while its label still holds "Custom" marks the
                // label as the invalid field.
                custom.value = "A1";
                Assert.Equal("cannot contain \"Custom\"", ((IDataErrorInfo)custom)["label"]);
                Assert.False(dlg.OKButton.IsEnabled);
                custom.label = "";
                // Committing the row with an empty label restores the default label and clears the
                // value, which makes the dialog valid again.
                dlg.dtgProperty.CommitEdit();
                Assert.Equal("Custom Property 1", custom.label);
                Assert.Equal("", custom.value);
                Assert.True(dlg.OKButton.IsEnabled);
            }
        }

        [Fact]
        public void FirstIpBringsPortsAndLastTakesThemAway()
        {
            using (Session s = new Session(withMap: true))
            {
                DlgNodeProperty dlg = OpenNodeProperty(s, "web-1");
                dlg.dtgProperty.SelectedItem = dlg.propsDisplay[1];
                // Deleting the only IP also removes every port row.
                dlg.btnDeleteIP.UserClick();
                Assert.DoesNotContain(dlg.propsDisplay, p => p.tag == "port" || p.tag == "ip");
                // Adding the first IP back brings back the node's HTTP(80) port and selects the
                // new IP row.
                dlg.btnAddIP.UserClick();
                Assert.Equal(new[] { "Name", "IP 1", "HTTP(80)" }, dlg.propsDisplay.Take(3).Select(p => p.label));
                Assert.Same(dlg.propsDisplay[1], dlg.dtgProperty.SelectedItem);
                dlg.propsDisplay[1].value = "192.0.2.99";
                dlg.OKButton.UserClick();
                Assert.Equal(new[] { "192.0.2.99" }, s.Node("web-1").ips);
                // The node updates locally at once; Pump then waits for the save to reach the
                // server's copy.
                s.Pump(() => (string)s.server.nodes["web-1"]["ips"][0] == "192.0.2.99");
            }
        }

        [Fact]
        public void CancelsChangeNothing()
        {
            using (Session s = new Session(withMap: true))
            {
                Node web = s.Node("web-1");
                DlgNodeProperty dlg = OpenNodeProperty(s, "web-1");
                // Unchecking show-name hides the label at once as a preview; Cancel has to undo
                // it.
                dlg.chkbShowName.UserClick();
                Assert.Equal(Visibility.Collapsed, ((TextBlock)web.GetTemplateChild("txbName")).Visibility);
                dlg.propsDisplay[0].value = "frontend";
                ((Button)dlg.FindName("CancelButton")).UserClick();
                Assert.True(web.showName);
                Assert.Equal("web-1", web.name);

                web.UserMouse("MouseRightButtonDown", new Point(50, 50));
                // The right-click menu's delete asks for confirmation, and cancelling it keeps the
                // node on the canvas.
                s.Click("btnDelete");
                ((Button)s.Window<DlgConfirmDelete>().FindName("CancelButton")).UserClick();
                Assert.Contains(web, s.page.canvasBottom.Children);
                s.Settle();
                // After Settle the server has handled only the initial load, so neither cancel
                // sent a change.
                Assert.Equal(new[] { "load" }, s.server.handled);
            }
        }

        [Fact]
        public void BusEndsNeedSelectionAndStayApart()
        {
            using (Session s = new Session(withMap: true))
            {
                Bus bus = s.Symbol<Bus>("bus-1");
                Rectangle rectA = (Rectangle)bus.GetTemplateChild("rectA");
                Rectangle rectB = (Rectangle)bus.GetTemplateChild("rectB");
                // Dragging an end of a bus that has not been selected leaves x1 at 20.
                rectA.UserMouse("MouseLeftButtonDown", new Point(20, 200));
                rectA.UserMouse("MouseMove", new Point(60, 200));
                Assert.Equal(20, bus.x1);
                rectB.UserMouse("MouseLeftButtonDown", new Point(220, 200));
                // Dragging end B onto end A at x 20 is not kept, since the two ends stay apart.
                rectB.UserMouse("MouseMove", new Point(20, 200));
                rectB.UserMouse("MouseMove", new Point(147, 200));
                rectB.UserMouse("MouseLeftButtonUp", new Point(147, 200));
                // Releasing at 147 leaves x2 at 150, not at the raw mouse position.
                Assert.Equal(150, bus.x2);
                Assert.False(s.page.isSizingBus);
            }
        }
    }
}
