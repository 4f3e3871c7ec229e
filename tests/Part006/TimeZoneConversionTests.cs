using System;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// The rules by which a cell's date value moves from the workbook's saved time zone to the
    /// current one.
    /// </summary>
    public class TimeZoneConversionTests
    {
        private static readonly TimeZoneInfo Plus2 = TimeZoneInfo.CreateCustomTimeZone("p2", TimeSpan.FromHours(2), "p2", "p2");
        private static readonly TimeZoneInfo Minus5 = TimeZoneInfo.CreateCustomTimeZone("m5", TimeSpan.FromHours(-5), "m5", "m5");

        // One hour forward at 02:00 on the last Sunday of March, back at 03:00 on the last Sunday
        // of October.
        private static readonly TimeZoneInfo Dst = TimeZoneInfo.CreateCustomTimeZone("dst", TimeSpan.FromHours(1), "dst", "std", "summer",
            new[]
            {
                TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday))
            });

        [Fact]
        public void SerialDateMovesByTheOffsetDifference()
        {
            object converted = TimeZoneComponentHelper.ConvertCellValue(Plus2, Minus5, new DateTime(2024, 6, 3, 10, 0, 0).ToOADate());
            Assert.Equal(new DateTime(2024, 6, 3, 3, 0, 0), DateTime.FromOADate((double)converted));
        }

        [Fact]
        public void DateTextIsReadAndWrittenBackAsSerialDate()
        {
            object converted = TimeZoneComponentHelper.ConvertCellValue(Minus5, Plus2, "2024-06-03 03:00");
            Assert.Equal(new DateTime(2024, 6, 3, 10, 0, 0), DateTime.FromOADate((double)converted));
        }

        [Fact]
        public void ValuesThatAreNoDatesAreLeftAlone()
        {
            Assert.Null(TimeZoneComponentHelper.ConvertCellValue(Plus2, Minus5, (object)null));
            Assert.Null(TimeZoneComponentHelper.ConvertCellValue(Plus2, Minus5, "not a date"));
            Assert.Null(TimeZoneComponentHelper.ConvertCellValue(Plus2, Minus5, 42));
        }

        [Fact]
        public void TimeSkippedInTheSavedZoneIsLeftAlone()
        {
            // 2024-03-31 02:30 does not exist in the saved zone.
            Assert.Null(TimeZoneComponentHelper.ConvertCellValue(Dst, Plus2, new DateTime(2024, 3, 31, 2, 30, 0).ToOADate()));
        }

        [Fact]
        public void TimeRepeatedInTheNewZoneFailsVerification()
        {
            // 00:30 UTC on 2024-10-27 is 02:30 summer time, a wall time the new zone shows twice.
            Assert.Throws<RTErrors.TimeZoneConversionFailureException>(() =>
                TimeZoneComponentHelper.ConvertCellValue(Plus2, Dst, new DateTime(2024, 10, 27, 2, 30, 0).ToOADate()));
        }

        [Fact]
        public void MissingZoneIsRejected()
        {
            Assert.Throws<ArgumentNullException>(() => TimeZoneComponentHelper.ConvertCellValue(null, Plus2, 1.0));
        }
    }
}
