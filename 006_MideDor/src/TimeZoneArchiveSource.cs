/*
 * Lists archive fragments for a UTC window by delegating to ArchiveHelper, which shifts the window
 * into camera local time and converts the results back to UTC.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

public class TimeZoneArchiveSource : ArchiveProviderBase
{
    public TimeZoneArchiveSource(ConnectionParameters conParams)
        : base(conParams)
    { }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startDateTimeUtc, DateTime endDateTimeUtc)
    {
        return ArchiveHelper.GetArchiveFragmentsWithTimeZoneOffset(ConParams, startDateTimeUtc, endDateTimeUtc);
    }
}
