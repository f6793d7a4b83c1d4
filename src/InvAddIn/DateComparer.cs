using System;

namespace InvAddIn
{
    class DateComparer
    {
        public TimeSpan MeasureTimeSpan(DateTime from, DateTime to)
        {
            return to - from;
        }

        /// <summary>
        /// hh:mm:ss with the total hours, so 26 hours read 26:00:00.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            return $"{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }
    }
}
