/*
 * Converts Unix-epoch seconds, fractions included, to a DateTime of unspecified kind.
 */
using System;

class TimeConverter
{
    public static DateTime ToDateTime(double seconds)
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return epoch.AddSeconds(seconds);
    }
}
