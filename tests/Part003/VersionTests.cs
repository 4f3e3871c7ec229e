/*
 * Checks parsing and ordering of release numbers. Elements compare as numbers from left to right,
 * and equal numbers are == and hash alike. PlatformRelease reads -1 for the four-element text, and
 * text that is non-numeric, negative, too long or empty is rejected.
 */
using System;
using oracle.adf.client.windows.common.version;
using Xunit;

namespace Tests.Part003
{
    public class VersionTests
    {
        [Fact]
        public void ReleaseNumbersCompareElementByElement()
        {
            var v1117 = new OracleReleaseNumber("11.1.1.7");
            Assert.True(v1117.CompareTo(new OracleReleaseNumber("11.1.2")) < 0);
            // 11.10 is greater than 11.9 because 10 > 9 numerically, although "11.10" sorts before
            // "11.9" as a string.
            Assert.True(new OracleReleaseNumber("11.10").CompareTo(new OracleReleaseNumber("11.9")) > 0);
            // a longer tuple with an equal prefix sorts after the shorter one
            Assert.True(new OracleReleaseNumber("11.1.1").CompareTo(v1117) < 0);
            Assert.True(v1117 == new OracleReleaseNumber("11.1.1.7"));
            Assert.Equal(v1117.GetHashCode(), new OracleReleaseNumber("11.1.1.7").GetHashCode());
            Assert.Equal(-1, v1117.PlatformRelease);
        }

        [Theory]
        [InlineData("11.x")]
        [InlineData("11.-1")]
        [InlineData("1.2.3.4.5.6")]
        [InlineData("")]
        public void MalformedReleaseNumbersAreRejected(string text)
        {
            // ThrowsAny also accepts subclasses of ArgumentException, such as
            // ArgumentOutOfRangeException.
            Assert.ThrowsAny<ArgumentException>(() => new OracleReleaseNumber(text));
        }
    }
}
