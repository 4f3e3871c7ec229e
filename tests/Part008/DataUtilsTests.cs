/*
 * Checks DataUtils conversions from .NET values to canonical wire strings, and from canonical
 * strings to culture-formatted text chosen by a type name such as java.lang.Boolean.
 */
using System;
using System.Globalization;
using oracle.adf.client.windows.datamanager;
using Xunit;

namespace Tests.Part008
{
    public class DataUtilsTests
    {
        [Fact]
        public void ValuesTravelInCanonicalForms()
        {
            var utc = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc);
            // UTC date-times become "yyyy-MM-dd HH:mm:ss" with a literal " GMT" suffix. The
            // date-only form keeps just the date part.
            Assert.Equal("2024-03-05 14:07:09 GMT", DataUtils.GetCanonicalStringFromObject(utc));
            Assert.Equal("2024-03-05", DataUtils.GetCanonicalDateNoTimeString(utc));
            // A boolean travels as "1", a decimal uses a period whatever the culture, and null
            // becomes an empty string. An Int32 is not handled at all and throws
            // NotImplementedException.
            Assert.Equal("1", DataUtils.GetCanonicalStringFromObject(true));
            Assert.Equal("1234.5", DataUtils.GetCanonicalStringFromObject(1234.5m));
            Assert.Equal(String.Empty, DataUtils.GetCanonicalStringFromObject(null));
            Assert.Throws<NotImplementedException>(() => DataUtils.GetCanonicalStringFromObject(42));
        }

        [Fact]
        public void CanonicalValuesAreShownInTheCulture()
        {
            var german = new CultureInfo("de-DE");
            // The canonical period becomes the German decimal comma.
            Assert.Equal("1234,5", DataUtils.GetLocalString("1234.5", "oracle.jbo.domain.Number", german));
            Assert.Equal("True", DataUtils.GetLocalString("1", "java.lang.Boolean", german));
            // "1" is accepted for java.lang.Boolean, but "true" with type name "boolean" raises
            // FormatException.
            Assert.Throws<FormatException>(() => DataUtils.GetLocalString("true", "boolean", german));
            Assert.Equal("05.03.2024", DataUtils.GetLocalString("2024-03-05", "java.sql.Date", german));

            // a timestamp comes in as UTC and is shown in local time
            string local = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc).ToLocalTime().ToString("G", german.DateTimeFormat);
            // The expected text is built with ToLocalTime and the "G" pattern, so the test passes
            // in any machine time zone.
            Assert.Equal(local, DataUtils.GetLocalString("2024-03-05 14:07:09 GMT", "oracle.jbo.domain.Timestamp", german));

            Assert.Equal(DataType.Unknown, DataUtils.GetTypeFromJavaClass(null));
            // A type name with no known mapping makes GetLocalString throw NotSupportedException,
            // while a null class name yields DataType.Unknown.
            Assert.Throws<NotSupportedException>(() => DataUtils.GetLocalString("x", "java.awt.Color", german));
        }
    }
}
