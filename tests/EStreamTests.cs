using System.Collections.Generic;
using System.IO;
using Xunit;

namespace util.Tests
{
    public class EStreamTests
    {
        // The library's callers subclass EStream; this one holds no data.
        class NullEStream : EStream
        {
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => 0;
            public override long Position { get; set; }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => 0;
            public override long Seek(long offset, SeekOrigin origin) => 0;
            public override void SetLength(long value) { }
            public override void Write(byte[] buffer, int offset, int count) { }
        }

        [Fact]
        public void EmitCallsListenersInOrderAndOnceOnlyOnce()
        {
            var s = new NullEStream();
            var calls = new List<string>();
            s.on("data", d => calls.Add("on:" + d));
            s.once("data", d => calls.Add("once:" + d));
            s.on("other", d => calls.Add("other:" + d));

            s.emit("data", 1);
            s.emit("data", 2);

            Assert.Equal(new[] { "on:1", "once:1", "on:2" }, calls);
            Assert.True(s.hasListeners("data"));
            Assert.False(s.hasListeners("none"));
            s.emit("none", 3);
        }

        [Fact]
        public void RemovedListenersAreNotCalled()
        {
            var s = new NullEStream();
            var calls = new List<string>();
            System.Action<object> a = d => calls.Add("a");
            s.on("e", a);
            s.on("e", d => calls.Add("b"));
            s.removeListener("e", a);
            s.emit("e", null);
            Assert.Equal(new[] { "b" }, calls);

            s.removeAllListener("e");
            Assert.False(s.hasListeners("e"));
            s.emit("e", null);
            Assert.Single(calls);
        }

        [Fact]
        public async System.Threading.Tasks.Task EmitAsyncReturnsBeforeListenersRun()
        {
            var s = new NullEStream();
            var gate = new System.Threading.ManualResetEventSlim();
            bool released = false;
            object got = null;
            s.on("e", d => { released = gate.Wait(5000); got = d; });
            var done = s.emitAsync("e", "x");
            gate.Set();
            await done;
            Assert.True(released);
            Assert.Equal("x", got);
        }
    }
}
