/*
 * Supplies archive fragment lists for the device type that PluginRegistrar builds.
 * ArchiveFragmentReader5 serves as the camera service's fragment provider and ArchiveSubStream3 as
 * its archive stream class. Each creates its own RecordsUrlBuilder and forwards
 * GetArchiveFragments to it. RecordsUrlBuilder inherits its base reader's behaviour and replaces
 * only how the record search URL is built.
 */
using Gardalor.IpDevices.Storage.Archive;
using LegacyArchiveFragmentReader = ArchiveFragmentReader3;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

internal class ArchiveFragmentReader5 : ArchiveProviderBase
{
    private readonly RecordsUrlBuilder _RecordsReader;
    public ArchiveFragmentReader5(ConnectionParameters conParams) : base(conParams)
    {
        _RecordsReader = new RecordsUrlBuilder(ConParams);
    }
    public override List<ArchiveFragment> GetArchiveFragments(DateTime begin, DateTime end)
    {
        return _RecordsReader.GetArchiveFragments(begin, end);
    }
}

public class RecordsUrlBuilder : LegacyArchiveFragmentReader
{
    public RecordsUrlBuilder(ConnectionParameters connParams) : base(connParams)
    {
    }
    internal override string BuildRecordSearchUrl(DateTime begin, DateTime end, TimeZoneInfo timeZone)
    {
        // The UTC bounds are shifted into the device's time zone before conversion, so the seconds
        // in the query come from local wall-clock time rather than from the UTC instant.
        // ConvertTimeFromUtc throws if a DateTime has Kind Local and the zone is not the local
        // zone.
        DateTime localBegin = TimeZoneInfo.ConvertTimeFromUtc(begin, timeZone);
        DateTime localEnd = TimeZoneInfo.ConvertTimeFromUtc(end, timeZone);
        uint beginSeconds = UnixTimeConverter.ToUnixSecondsUInt32(localBegin);
        uint endSeconds = UnixTimeConverter.ToUnixSecondsUInt32(localEnd);
        // Limit and Offset are fixed, so this URL alone asks for at most the first 100 records in
        // the range.
        string url = string.Format("/LAPI/V1.0/Channel/0/Media/Video/Streams/0/Records?Begin={0}&End={1}&Limit=100&Offset=0", beginSeconds, endSeconds);
        return url;
    }
}

public class ArchiveSubStream3 : ArchiveStreamBase4
{
    private readonly RecordsUrlBuilder _RecordsReader;
    public ArchiveSubStream3(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        _RecordsReader = new RecordsUrlBuilder(base.ConParams);
    }
    protected override List<ArchiveFragment> GetArchiveFragments(DateTime begin, DateTime end)
    {
        return _RecordsReader.GetArchiveFragments(begin, end);
    }
}
