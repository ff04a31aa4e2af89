using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace util.Tests
{
    public class PipeTests
    {
        [Fact]
        public async Task PairCarriesLinesBothWaysUntilAnEndCloses()
        {
            var (server, client) = pipe.create_pair("test", 4096, 4096);
            using (client)
            {
                server.wait_for_conn();
                var first = Task.Run(() => { Thread.Sleep(200); client.send("first"); });
                Assert.Equal("first", server.recv());
                await first;
                server.send("hello");
                Assert.Equal("hello", client.recv());
                client.send("back");
                Assert.Equal("back", server.recv());

                server.Dispose();
                Assert.Null(client.recv());
                Assert.Throws<InvalidOperationException>(() => server.send("late"));
            }
        }

        [Fact]
        public void ClientCannotWaitForConnection()
        {
            var (server, client) = pipe.create_pair("wait", 4096, 4096);
            using (server)
            using (client)
            {
                Assert.Throws<InvalidOperationException>(() => client.wait_for_conn());
            }
        }

        [Fact]
        public void OpeningAnUnservedNameThrows()
        {
            var client = new pipe("nobody_" + Guid.NewGuid(), pipe_type.Client, blocking_mode_t.Blocking, 4096, 4096);
            var e = Assert.Throws<Win32Exception>(() => client.open());
            Assert.Equal(2, e.NativeErrorCode); // ERROR_FILE_NOT_FOUND
        }
    }
}
