// Stand-in for the browser page and the Silverlight plug-in: loads NetPalp from an address (the first argument,
// default http://localhost:4502/, where the server stand-in listens), starts it and pumps its dispatcher until stopped.
namespace NetPalp.Host
{
    using System;
    using System.Threading;
    using System.Windows;

    public static class Program
    {
        public static void Main(string[] args)
        {
            Uri source = new Uri(args.Length > 0 ? args[0] : "http://localhost:4502/");
            App app = new App();
            app.Start(source);
            Console.WriteLine("NetPalp started from " + source);
            while (true)
                Deployment.Current.Dispatcher.RunNext(Timeout.InfiniteTimeSpan);
        }
    }
}
