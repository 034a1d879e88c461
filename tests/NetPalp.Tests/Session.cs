/*
 * A NetPalpServer is started on a free loopback port and optionally seeded with two nodes, a bus,
 * a link and a given number of events. The App is then started against that URL, and the Session
 * waits for the page's first events. Helpers find symbols and dialogs, and Pump and Settle run the
 * shared dispatcher. Test parallelization is disabled because the open-window list and the
 * dispatcher are shared.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NetPalp.Server;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetPalp.Tests
{
    // The server stand-in on a free loopback port and NetPalp started from it as the host starts it.
    public class Session : IDisposable
    {
        public readonly NetPalpServer server;
        public readonly MainPage page;

        public Session(bool withMap = false, bool serverUp = true, int events = 0)
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so that the server can
            // bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string source = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.server = new NetPalpServer(source);
            if (withMap)
            {
                this.server.nodes["web-1"] = JObject.Parse("{name:'web-1',ips:['192.0.2.10'],labels:{port0:'HTTP(80)'},port0:'open',showName:true,x:40,y:40}");
                this.server.nodes["db-1"] = JObject.Parse("{name:'db-1',ips:['192.0.2.20'],x:240,y:40}");
                this.server.buses["bus-1"] = JObject.Parse("{name:'bus-1',isDashed:false,thickness:2,color:{A:255,R:0,G:0,B:0},x1:20,x2:220,y:200}");
                this.server.links["link-1"] = JObject.Parse("{name:'link-1',thickness:1,color:{A:255,R:0,G:0,B:0},nameA:'web-1',nameB:'bus-1'}");
            }
            for (int i = 0; i < events; i++)
                this.server.events.Add(JObject.Parse("{time:'2026-12-01 10:00:0" + i + "',source:'test',description:'event " + i + "'}"));
            if (serverUp)
                this.server.Start();
            // Clearing the static window list stops Window<T> from returning a dialog left open by
            // an earlier test.
            ChildWindow.openWindows.Clear();
            App app = new App();
            app.Start(new Uri(source));
            this.page = (MainPage)app.RootVisual;
            if (serverUp)
                this.Pump(() => this.page.events.Count > 0);
        }

        public Node Node(string name)
        {
            return this.page.dicNameToNode[name];
        }

        public T Symbol<T>(string name) where T : Symbol
        {
            return this.page.canvasBottom.Children.OfType<T>().Single(s => s.name == name);
        }

        public T Window<T>() where T : ChildWindow
        {
            // Returns the most recently opened window of that type, or null if none is open.
            return ChildWindow.openWindows.OfType<T>().LastOrDefault();
        }

        // Runs the app's queued work until the condition, read between the server's commands, holds.
        public void Pump(Func<bool> until)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (true)
            {
                // Holding the server's lock keeps the condition from being read in the middle of a
                // server command.
                lock (this.server.sync)
                {
                    if (until())
                        return;
                }
                // Fails the test once ten seconds have passed without the condition holding.
                Assert.True(DateTime.Now < deadline, "timed out");
                Deployment.Current.Dispatcher.RunNext(TimeSpan.FromMilliseconds(20));
            }
        }

        // Runs the queued work until none comes for a while.
        public void Settle()
        {
            // RunNext keeps returning true while work arrives within 200 ms.
            while (Deployment.Current.Dispatcher.RunNext(TimeSpan.FromMilliseconds(200)))
            {
            }
        }

        public void Click(string name)
        {
            ((System.Windows.Controls.Primitives.ButtonBase)this.page.FindName(name)).UserClick();
        }

        public void Dispose()
        {
            // Only the server is stopped here; the app and its page are left to the next Session's
            // reset.
            this.server.Stop();
        }
    }
}
