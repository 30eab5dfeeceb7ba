/*
 * Builds a fixed clock-range query from two times, each written as yyyyMMddTHHmmss with a Z suffix
 * whatever its DateTime kind.
 */
using System;
using Gardalor.RealTimeFrameProviding;

public class ClockRangeQuery : CgiQueryParameters
{
	private readonly string _query;

    public ClockRangeQuery(DateTime startTime, DateTime endTime)
	{
		this._query = string.Format("clock={0:yyyyMMddTHHmmss}Z-{1:yyyyMMddTHHmmss}Z", startTime, endTime);
	}

    public string ToQueryString()
    {
		return this._query;
	}
}
