/*
 * Turns time zone data into display text: a one-line summary of a zone's name and base offset, and
 * a multi-line description of its daylight-saving adjustment rules, with each rule's start and end
 * transitions formatted by a private helper. All text comes from resource format strings filled
 * through StringHelper.SafeFormat, and dates and times use the current culture's patterns.
 */
using System;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.res;

namespace oracle.adf.client.windows.common_internal.util
{
    public static class TimeZoneUtils
    {
        public static TimeZoneInfo GetLocalTimeZoneInfo()
        {
            // Looks the local zone up again by its id, so the result is the system's registered
            // entry for that id rather than the TimeZoneInfo.Local instance.
            return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id);
        }

        public static string GetTimeZoneDisplayValue(TimeZoneInfo tzi)
        {
            if (tzi == null)
            {
                return string.Empty;
            }
            // The format receives the display name as argument 0 and the base UTC offset, a
            // TimeSpan such as -05:00:00, as argument 1.
            return StringHelper.SafeFormat(CommonInternalUtilResources.TimeZoneDisplayFormat, new object[]{tzi.DisplayName, tzi.BaseUtcOffset});
        }

        public static string GetTimeZoneRulesDisplayValue(TimeZoneInfo tzi)
        {
            if (tzi == null)
            {
                throw new ArgumentNullException("tzi");
            }
            StringBuilder sb = new StringBuilder();
            TimeZoneInfo.AdjustmentRule[] rules = tzi.GetAdjustmentRules();
            string format = CommonInternalUtilResources.TimeZoneRuleFullFormat;
            // Each rule after the first is preceded by a line break, so the text has no trailing
            // newline, and a zone with no adjustment rules yields an empty string.
            bool first = true;
            string dateStart, dateEnd, tranStart, tranEnd;
            foreach (TimeZoneInfo.AdjustmentRule rule in rules)
            {
                if (!first)
                {
                    sb.AppendLine();
                }
                dateStart = string.Format("{0:G}", rule.DateStart);
                dateEnd = string.Format("{0:G}", rule.DateEnd);
                tranStart = GetTZTransitionTimeDisplayValue(rule.DaylightTransitionStart);
                tranEnd = GetTZTransitionTimeDisplayValue(rule.DaylightTransitionEnd);
                sb.Append(StringHelper.SafeFormat(format, new object[]{dateStart, dateEnd, rule.DaylightDelta, tranStart, tranEnd}));
                first = false;
            }
            return sb.ToString();
        }

        private static string GetTZTransitionTimeDisplayValue(TimeZoneInfo.TransitionTime tTime)
        {
            string result = string.Empty;
            string timeOfDay = string.Format("{0:T}", tTime.TimeOfDay);
            if (tTime.IsFixedDateRule)
            {
                // Year 1 only carries Month and Day so the culture's month-day pattern can format
                // them, for example March 10 in an English culture.
                DateTime year1 = new DateTime(1, tTime.Month, tTime.Day);
                string monthDay = string.Format("{0:m}", year1);
                string format = CommonInternalUtilResources.TimeZoneTransitionPointFixed;
                result = StringHelper.SafeFormat(format, new object[]{monthDay, timeOfDay});
            }
            else
            {
                string format = CommonInternalUtilResources.TimeZoneTransitionPointFloating;
                // Floating rules pass the month number, the week of the month (1 to 5, where 5
                // means the last such weekday) and the weekday, for example 3, 2, Sunday for the
                // second Sunday in March.
                result = StringHelper.SafeFormat(format, new object[]{tTime.Month, tTime.Week, tTime.DayOfWeek, timeOfDay});
            }
            return result;
        }
    }
}
