/*
 * Converts a DateTime's 100-nanosecond ticks to milliseconds by dividing by 10,000.
 */
using System;

public static class DateTimeExtensions
{
    public static long GetTickCount(this DateTime input)
    {
        return (long)input.Ticks / 10000L;
    }

}
