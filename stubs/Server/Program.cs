// Stand-in for the NetPalp server: serves on the prefix given as argument (default http://localhost:4502/) until Ctrl+C.
using System;
using System.Threading;

namespace NetPalp.Server
{
    public static class Program
    {
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:4502/";
            NetPalpServer server = new NetPalpServer(prefix);
            server.Start();
            Console.WriteLine("NetPalp server stand-in listening on " + prefix);
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                quit.Set();
            };
            quit.WaitOne();
            server.Stop();
        }
    }
}
