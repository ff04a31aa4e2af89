using System.Collections.Generic;
using Xunit;

namespace util.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void IsMatchAndMatchGiveGroupsOrNull()
        {
            Assert.True("abc123".IsMatch(@"\d+"));
            Assert.False("abc".IsMatch(@"\d"));
            Assert.Equal(new[] { "b1", "b", "1", "" }, "ab1".Match(@"(b)(\d)(z)?"));
            Assert.Null("abc".Match(@"\d"));
        }

        [Fact]
        public void SerializeEscapesAndDeserializeReadsItBack()
        {
            var dic = new Dictionary<string, string> { ["a b"] = "x=y&z", ["k"] = "" };
            string s = dic.Serialize();
            Assert.Equal("a%20b=x%3Dy%26z&k=", s);
            Assert.Equal(dic, s.Deserialize());
        }

        [Fact]
        public void DeserializeDropsPairsWithoutOneEqualsAndThrowsOnRepeatedKey()
        {
            Assert.Equal(new Dictionary<string, string> { ["a"] = "1" }, "a=1&b&c=2=3".Deserialize());
            Assert.Empty("".Deserialize());
            Assert.Throws<System.ArgumentException>(() => "a=1&a=2".Deserialize());
        }

        [Fact]
        public void ToSnakeCaseSplitsBeforeAnUpperCaseThatFollowsALowerCase()
        {
            Assert.Equal("foo_bar_baz", "fooBarBaz".ToSnakeCase());
            Assert.Equal("foo_bar", "FooBar".ToSnakeCase());
            Assert.Equal("httpserver", "HTTPServer".ToSnakeCase());
        }

        [Fact]
        public void FormatBytesScalesByTheUnitBase()
        {
            Assert.Equal("500 B", StringExtensions.FormatBytes(500));
            Assert.Equal("1.5 KB", StringExtensions.FormatBytes(1536));
            Assert.Equal("3 KB", StringExtensions.FormatBytes(3, StringExtensions.ByteSuffix.KiloByte));
            Assert.Equal("1.5 MB", StringExtensions.FormatBytes(1500000, byteUnitBase: StringExtensions.ByteUnitBase.Decimal));
            Assert.Equal("8 EB", StringExtensions.FormatBytes(long.MaxValue));
        }
    }
}
