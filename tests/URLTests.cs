using System;
using System.Net;
using Xunit;

namespace util.Tests
{
    public class URLTests
    {
        [Fact]
        public void DisplayFormsShowSchemaAndServerName()
        {
            Assert.Equal("example.org:8080", new URL("example.org", 8080).ToString());
            var url = new URL("https:", "example.org", 443, "front");
            Assert.Equal("https://example.org:443/ (front)", url.ToString());
            Assert.Equal("https://example.org:443/", url.ToString(true));
        }

        [Fact]
        public void EndpointNeedsAnAddressLiteral()
        {
            var url = new URL((EndPoint)new IPEndPoint(IPAddress.Loopback, 8080));
            Assert.Equal("127.0.0.1:8080", url.ToString());
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 8080), url.endpoint);
            Assert.Throws<FormatException>(() => new URL("localhost", 80).endpoint);
            Assert.Throws<InvalidCastException>(() => new URL(new DnsEndPoint("localhost", 80)));
        }

        [Fact]
        public void EqualityComparesDisplayStrings()
        {
            Assert.Equal(new URL("h", 1), new URL(null, "h", 1, null));
            Assert.NotEqual(new URL("http:", "h", 1, "a"), new URL("http:", "h", 1, "b"));
            Assert.False(new URL("h", 1).Equals("h:1"));
        }
    }
}
