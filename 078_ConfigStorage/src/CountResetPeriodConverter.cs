/*
 * Converts a counter reset interval in hours to a CntResetPeriodType and back, using one
 * dictionary in both directions.
 */
using System.Collections.Generic;
using System.Linq;

using Gardalor.Analysis.TrackerNS;
using Gardalor.Rest.Exceptions;

internal class CountResetPeriodConverter
{
    private static readonly Dictionary<int, CntResetPeriodType> HoursToCountResetPeriodTypeMap = new Dictionary<int, CntResetPeriodType>
    {
        {0, CntResetPeriodType.NonStop},
        {12, CntResetPeriodType.HalfDay},
        {24, CntResetPeriodType.Day},
        {168, CntResetPeriodType.Week}
    };

    public CntResetPeriodType ToCountResetPeriodType(int intervalInHours)
    {
        // Any hour count outside the map is rejected; for example 48 throws instead of falling
        // back to a default.
        if (!HoursToCountResetPeriodTypeMap.ContainsKey(intervalInHours))
            throw new RestParsingException("IntervalInHours should be 0, 12, 24 or 168");
        return HoursToCountResetPeriodTypeMap[intervalInHours];
    }

    public int ToIntervalInHours(CntResetPeriodType countResetPeriodType)
    {
        // Reverse lookup scans the pairs; a type missing from the map yields the default pair,
        // whose Key 0 is indistinguishable from NonStop.
        return HoursToCountResetPeriodTypeMap.FirstOrDefault(kvp => kvp.Value == countResetPeriodType).Key;
    }
}
