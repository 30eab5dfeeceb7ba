/*
 * Builds a fixed clock= range query in compact form with a Z suffix; the values are printed
 * unconverted, so callers must pass UTC.
 */
using System;

public class ClockRangeQuery : QueryStringBase
{
    private readonly string _query;

    public ClockRangeQuery(DateTime beginUtc, DateTime endUtc)
    {
        _query = string.Format("clock={0:yyyyMMddTHHmmss}Z-{1:yyyyMMddTHHmmss}Z", beginUtc, endUtc);
    }

    public string GetQueryString()
    {
        return _query;
    }
}
