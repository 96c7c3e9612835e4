/*
 * Gives the current UTC time as whole seconds since the Unix epoch, with any fraction truncated.
 */
using System;

namespace SytaTro
{
    public class TimeStamp
    {
        public static double UnixTimeStampUTC()
        {
            DateTime now = DateTime.Now;
            DateTime utcTime = now.ToUniversalTime();
            DateTime unixTime = new DateTime(1970, 1, 1);
            return Math.Truncate(utcTime.Subtract(unixTime).TotalSeconds);
        }
    }
}
