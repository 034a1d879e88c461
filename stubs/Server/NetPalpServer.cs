// Stand-in for the NetPalp server (which in real life probes the machines of a network):
// it serves the client's commands on loopback from memory and the data file network.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NetPalp.Server
{
    public class NetPalpServer
    {
        public Dictionary<string, JObject> nodes = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> buses = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> links = new Dictionary<string, JObject>();
        public List<JObject> events = new List<JObject>();
        public List<string> handled = new List<string>();
        public int pageEvents = 5;

        // held while a command is handled; tests read the map under it
        public readonly object sync = new object();
        private readonly string prefix;
        private readonly JArray devices;
        private HttpListener listener;
        private int nextEvent;

        public NetPalpServer(string prefix)
        {
            this.prefix = prefix;
            this.devices = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "network.json")));
            this.Log("server", "NetPalp server started");
        }

        public void Start()
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.prefix);
            this.listener.Start();
            Thread thread = new Thread(this.Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            this.listener?.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    JObject command = JObject.Parse(body);
                    JArray reply = this.Handle((string)command["name"], (string)command["content"]);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // a body that is no command gets 400; a client gone or a stopped server, nothing
                    try
                    {
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private JArray Handle(string name, string content)
        {
            Console.WriteLine(name);
            JArray reply = new JArray();
            lock (this.sync)
            {
                this.handled.Add(name);
                try
                {
                    this.Dispatch(name, content, reply);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("bad content for " + name + ": " + e.Message);
                }
            }
            return reply;
        }

        private void Dispatch(string name, string content, JArray reply)
        {
            switch (name)
            {
                case "load":
                    foreach (JObject node in this.nodes.Values)
                    {
                        Add(reply, "addNode", node.ToString(Formatting.None));
                    }
                    foreach (JObject bus in this.buses.Values)
                    {
                        Add(reply, "addBus", bus.ToString(Formatting.None));
                    }
                    foreach (JObject link in this.links.Values)
                    {
                        Add(reply, "addLink", link.ToString(Formatting.None));
                    }
                    this.nextEvent = this.events.Count;
                    this.AddEventPage(reply);
                    break;
                case "moreEvent":
                    this.AddEventPage(reply);
                    break;
                case "discover":
                    this.Discover(content, reply);
                    break;
                case "modifyNode":
                    JArray pair = JArray.Parse(content);
                    string oldName = (string)pair[0];
                    JObject newNode = JObject.Parse((string)pair[1]);
                    string newName = (string)newNode["name"];
                    this.nodes.Remove(oldName);
                    this.nodes[newName] = newNode;
                    foreach (JObject link in this.links.Values)
                    {
                        if ((string)link["nameA"] == oldName)
                        {
                            link["nameA"] = newName;
                        }
                        if ((string)link["nameB"] == oldName)
                        {
                            link["nameB"] = newName;
                        }
                    }
                    break;
                case "modifyBus":
                case "positBus":
                case "addBus":
                    JObject b = JObject.Parse(content);
                    this.buses[(string)b["name"]] = b;
                    break;
                case "modifyLink":
                case "addLink":
                    JObject l = JObject.Parse(content);
                    this.links[(string)l["name"]] = l;
                    break;
                case "delete":
                    this.nodes.Remove(content);
                    this.buses.Remove(content);
                    this.links.Remove(content);
                    foreach (string key in this.links.Where(p => (string)p.Value["nameA"] == content || (string)p.Value["nameB"] == content).Select(p => p.Key).ToList())
                    {
                        this.links.Remove(key);
                    }
                    break;
                case "register":
                    // The licence server stand-in always refuses.
                    Add(reply, "registerFail", null);
                    break;
            }
        }

        private void AddEventPage(JArray reply)
        {
            if (this.nextEvent <= 0)
            {
                Add(reply, "noMoreEvent", null);
                return;
            }
            JArray page = new JArray();
            for (; this.nextEvent > 0 && page.Count < this.pageEvents; this.nextEvent--)
            {
                page.Add(this.events[this.nextEvent - 1]);
            }
            Add(reply, "events", page.ToString(Formatting.None));
        }

        private void Discover(string content, JArray reply)
        {
            List<uint[]> ranges = new List<uint[]>();
            try
            {
                foreach (JToken token in JArray.Parse(content))
                {
                    string[] ends = ((string)token).Split('-');
                    if (ends.Length != 2)
                    {
                        throw new FormatException("bad range: " + token);
                    }
                    ranges.Add(new uint[] { ParseIp(ends[0]), ParseIp(ends[1]) });
                }
            }
            catch (Exception)
            {
                Add(reply, "discoverEnd", null);
                return;
            }
            foreach (JObject device in this.devices)
            {
                List<string> ips = device["ips"].Select(t => (string)t).ToList();
                bool inRange = ips.Any(ip => ranges.Any(r => ParseIp(ip) >= r[0] && ParseIp(ip) <= r[1]));
                bool onMap = this.nodes.Values.Any(n => (n["ips"] ?? new JArray()).Any(t => ips.Contains((string)t)));
                if (!inRange || onMap)
                {
                    continue;
                }
                string name = (string)device["name"];
                for (int n = 2; this.nodes.ContainsKey(name); n++)
                {
                    name = (string)device["name"] + "-" + n;
                }
                int k = this.nodes.Count;
                JObject node = new JObject { ["name"] = name, ["ips"] = new JArray(ips), ["labels"] = new JObject() };
                int i = 0;
                foreach (JProperty port in ((JObject)device["ports"]).Properties().Take(3))
                {
                    node["labels"]["port" + i] = port.Name;
                    node["port" + i++] = (string)port.Value;
                }
                for (int j = 0; j < 6; j++)
                {
                    string key = j < 3 ? "port" + j : "custom" + (j - 3);
                    node[key] = node[key] ?? "";
                }
                node["showName"] = true;
                node["x"] = 40.0 + 100 * (k % 8);
                node["y"] = 300.0 + 100 * (k / 8);
                this.nodes[name] = node;
                this.Log(name, "Discovered at " + ips[0]);
                Add(reply, "addNode", node.ToString(Formatting.None));
            }
            Add(reply, "discoverEnd", null);
        }

        private void Log(string source, string description)
        {
            // Called from the constructor or with this.sync held.
            this.events.Add(new JObject
            {
                ["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["source"] = source,
                ["description"] = description,
            });
        }

        private static uint ParseIp(string text)
        {
            string[] parts = text.Trim().Split('.');
            if (parts.Length != 4)
            {
                throw new FormatException("bad IPv4 address: " + text);
            }
            return parts.Aggregate(0u, (acc, p) => (acc << 8) | byte.Parse(p, NumberStyles.None, CultureInfo.InvariantCulture));
        }

        private static void Add(JArray reply, string name, string content)
        {
            reply.Add(new JObject { ["name"] = name, ["content"] = content });
        }
    }
}
