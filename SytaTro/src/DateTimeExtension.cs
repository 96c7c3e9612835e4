/*
 * Rounds a DateTime down to the last whole multiple of the span; a zero span returns it unchanged.
 */
using System;


namespace SytaTro
{
    public static class DateTimeExtension
    {
        public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
        {
            if (timeSpan == TimeSpan.Zero) return dateTime;
            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }
    }
}
