/*
 * Gives tests a throwaway HTTP endpoint. The constructor picks a free loopback port, starts an
 * HttpListener on the /collect/ prefix, and starts Loop on the thread pool, which stores each
 * request body in Bodies. Tests read the bodies with NextBody, which waits for the next one.
 * Dispose closes the listener, which ends Loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace MeldaRix.Tests
{
    /// <summary>An HTTP listener on 127.0.0.1 that records each request body and answers 200.</summary>
    public sealed class LocalListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalListener()
        {
            // HttpListener requires a prefix to end with a slash, and requests to any path under
            // /collect/ are taken.
            Url = $"http://127.0.0.1:{FreePort()}/collect/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
        }

        public string Url { get; }

        /// <summary>A TCP port on 127.0.0.1 that is free at the time of the call.</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port; the probe is stopped at once so that the
            // caller can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A BlockingCollection lets NextBody wait for a body that Loop has not added yet.
        /// </summary>
        public BlockingCollection<string> Bodies { get; } = new BlockingCollection<string>();

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // Closing the listener makes the pending GetContextAsync fail, and the catch then
                // ends the loop.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                using (var reader = new StreamReader(ctx.Request.InputStream))
                    Bodies.Add(reader.ReadToEnd());
                ctx.Response.StatusCode = 200;
                ctx.Response.Close();
            }
        }

        public string NextBody()
        {
            // TryTake waits up to ten seconds; on timeout the assertion fails the test with this
            // message instead of hanging.
            Assert.True(Bodies.TryTake(out var body, TimeSpan.FromSeconds(10)), "no request arrived");
            return body;
        }

        public void Dispose() => listener.Close();
    }
}
