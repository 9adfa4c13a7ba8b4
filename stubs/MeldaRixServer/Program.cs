// Stand-in for the MeldaRix service: starts the local server and waits for Enter or Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace MeldaRixServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MELDARIX_SERVICE_PORT") ?? "5180");
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            using (var server = new MeldaRixServiceStandIn(port, seed))
            {
                server.Start();
                Console.WriteLine("MeldaRix service stand-in listening on " + server.BaseUrl + " (Enter or Ctrl+C to stop)");
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                if (Console.In.ReadLine() == null) { done.WaitOne(); }
            }
            return 0;
        }
    }
}
