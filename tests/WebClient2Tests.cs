using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace util.Tests
{
    public class WebClient2Tests
    {
        // An HttpListener on 127.0.0.1 that answers each request through the given handler.
        class LocalServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public LocalServer(Action<HttpListenerContext> handle)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/";
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = listener.GetContext(); } catch { return; }
                        handle(ctx);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        static void Reply(HttpListenerContext ctx, int status, string body)
        {
            ctx.Response.StatusCode = status;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void SendsMethodAndCloseFromLocalIPAndReadsStatusCode()
        {
            string seen = null;
            using (var server = new LocalServer(ctx =>
            {
                seen = $"{ctx.Request.HttpMethod} {ctx.Request.KeepAlive} {ctx.Request.RemoteEndPoint.Address}";
                Reply(ctx, 201, "done");
            }))
            using (var client = new WebClient2 { Method = "DELETE", Close = true, LocalIP = IPAddress.Parse("127.0.0.2") })
            {
                Assert.Equal("done", client.DownloadString(server.Url));
                Assert.Equal("DELETE False 127.0.0.2", seen);
                Assert.Equal(201, client.StatusCode);
            }
        }

        [Fact]
        public void TimeoutEndsASlowRequest()
        {
            using (var release = new ManualResetEventSlim())
            using (var server = new LocalServer(ctx => { release.Wait(5000); Reply(ctx, 200, "late"); }))
            using (var client = new WebClient2 { Timeout = 300 })
            {
                var e = Assert.Throws<WebException>(() => client.DownloadString(server.Url));
                release.Set();
                Assert.Equal(WebExceptionStatus.Timeout, e.Status);
            }
        }

        [Fact]
        public void StatusCodeIsZeroWithoutARequestOrOnAnErrorStatus()
        {
            using (var server = new LocalServer(ctx => Reply(ctx, 404, "no")))
            using (var client = new WebClient2())
            {
                Assert.Equal(0, client.StatusCode);
                Assert.Throws<WebException>(() => client.DownloadString(server.Url));
                Assert.Equal(0, client.StatusCode);
            }
        }
    }
}
