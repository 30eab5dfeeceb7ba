/*
 * Maps the device's NTP time zone index to a fixed UTC offset for TryParseTimeZone. Indices 0 to
 * 19 hold offsets from 0 up to +13:00, including half and three-quarter hours. Indices 20 to 32
 * hold offsets from -1:00 down to -12:00. Any other index is absent, and looking it up throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

internal static class TimeZoneOffsets
{
    /// <summary>
    /// Entry 23 passes both parts negative, so it is -3:30; writing (-3, 30, 0) would give -2:30
    /// instead.
    /// </summary>
    public static readonly Dictionary<int, TimeSpan> UtcOffsets = new Dictionary<int, TimeSpan>
    {
        { 0, new TimeSpan(0, 0, 0) },
        { 1, new TimeSpan(1, 0, 0) },
        { 2, new TimeSpan(2, 0, 0) },
        { 3, new TimeSpan(3, 0, 0) },
        { 4, new TimeSpan(3, 30, 0) },
        { 5, new TimeSpan(4, 0, 0) },
        { 6, new TimeSpan(4, 30, 0) },
        { 7, new TimeSpan(5, 0, 0) },
        { 8, new TimeSpan(5, 30, 0) },
        { 9, new TimeSpan(5, 45, 0) },
        { 10, new TimeSpan(6, 0, 0) },
        { 11, new TimeSpan(6, 30, 0) },
        { 12, new TimeSpan(7, 0, 0) },
        { 13, new TimeSpan(8, 0, 0) },
        { 14, new TimeSpan(9, 0, 0) },
        { 15, new TimeSpan(9, 30, 0) },
        { 16, new TimeSpan(10, 0, 0) },
        { 17, new TimeSpan(11, 0, 0) },
        { 18, new TimeSpan(12, 0, 0) },
        { 19, new TimeSpan(13, 0, 0) },
        { 20, new TimeSpan(-1, 0, 0) },
        { 21, new TimeSpan(-2, 0, 0) },
        { 22, new TimeSpan(-3, 0, 0) },
        { 23, new TimeSpan(-3, -30, 0) },
        { 24, new TimeSpan(-4, 0, 0) },
        { 25, new TimeSpan(-5, 0, 0) },
        { 26, new TimeSpan(-6, 0, 0) },
        { 27, new TimeSpan(-7, 0, 0) },
        { 28, new TimeSpan(-8, 0, 0) },
        { 29, new TimeSpan(-9, 0, 0) },
        { 30, new TimeSpan(-10, 0, 0) },
        { 31, new TimeSpan(-11, 0, 0) },
        { 32, new TimeSpan(-12, 0, 0) }
    };
}
