/*
 * Serves archived camera video over ONVIF replay. ArchiveFragmentProvider3 lists archive fragments
 * through a ReplayProvider that is built only once. OnvifReplayStream searches for fragments,
 * picks the RTSP path and port of the current fragment, sends the replay request, and stamps each
 * incoming frame with a time built from the day reported in the data chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Gardalor.IpDevices.Storage.Archive;
using Basic.Protocols.RtspRtp.Rtsp;

public class ArchiveFragmentProvider3 : ArchiveProviderBase
{
    readonly Lazy<ReplayProvider> _replayProvider;

    public ArchiveFragmentProvider3(ConnectionParameters conParams, SubStreamParameters[] subStreamParameters) :
        base(conParams)
    {
        // The provider is created and its stream information refreshed on first use.
        // ExecutionAndPublication lets only one thread run this code, and an exception it throws
        // is cached for later calls.
        _replayProvider = new Lazy<ReplayProvider>(() =>
                                                   {
                                                       var res = new ReplayProvider(ConParams, subStreamParameters);
                                                       res.UpdateStreamsInformation();
                                                       return res;
                                                   }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        _subStreamParameters = subStreamParameters;
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        var src = _replayProvider.Value;
        var frag = src.GetArchiveFragments(start, end);
        return frag.ToList<ArchiveFragment>();
    }

    private readonly SubStreamParameters[] _subStreamParameters;
}

internal class OnvifReplayRequest : ReplayRequestBase
{
    public OnvifReplayRequest(ArchiveRequest request, ITcpClientFactory tcpClientFactory, DateTime start, DateTime end) :
        base(request, tcpClientFactory, start, end, "1.000", null, null)
    {
    }

    protected override string GetRequiredHeaders()
    {
        // The header line ends with CRLF, as each RTSP header line must.
        return "Require: onvif-replay\r\n";
    }
}

public class OnvifReplayStream : ReplayStreamBase
{
    private readonly ReplayProvider _src;

    public OnvifReplayStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, SubStreamParameters[] subStreamParameters) :
        base(conParams, archiveSubParams)
    {
        _src = new ReplayProvider(conParams, subStreamParameters);
        Logger2.SetConnectionOrder(default(RtspProtocolConnectionOrder));
    }

    protected override bool StartSession()
    {
        // Stream information is refreshed each time a session starts, before the base class opens
        // it.
        _src.UpdateStreamsInformation();
        return base.StartSession();
    }

    protected override string GetMediaPath()
    {
        // Indexes the list filled by GetArchiveFragments, so this only works after a search has
        // run and while _currArchiveCont stays within that list.
        return _searchFragments[_currArchiveCont].MediaPath;
    }

    protected override int GetRtspPort()
    {
        return _searchFragments[_currArchiveCont].RtspPort;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        _searchFragments = _src.GetArchiveFragments(start, end);
        return new List<ArchiveFragment>(_searchFragments);
    }

    protected override TimeSpan GetFrameInterval()
    {
        return TimeSpan.FromSeconds(1);
    }

    protected override BasicReverseRtspHandshake CreateRequest(ArchiveRequest request)
    {
        return new OnvifReplayRequest(request, _tcpMethodFactoryProvider, _startDateAndTime, _currArchiveFinishDateTime);
    }

    protected override string GetTrackId()
    {
        return "1";
    }

    protected override void OnFrameReceived(RawVideoFrame rawFrame)
    {
        var dateTime = GetCurrentTimestamp();

        // Отбрасываем время. Конкатенируем результат работы GetCurrentTimestamp с датой цикла

        _currentTimestamp = _dateOfTheDay.AddMilliseconds(dateTime.Millisecond);
        // Marks the end of the stream once the time plus the first-frame allowance reaches the
        // finish time of the fragment. The current frame is still passed on.
        if (_currentTimestamp.Add(ExtraTimeForTheFirstFrame) >= _currArchiveFinishDateTime)
        {
            _searchChannelSource.EndOfStreamReached = true;
        }
        rawFrame.TimeStamp = _currentTimestamp;
        BaseProcessNewFrame(rawFrame);
    }

    protected override void OnDataReceived(ByteDataChunk rawFrame)
    {
        // Skips the first 4 bytes of the chunk and reads a big-endian 32-bit value, which is
        // turned into a UTC date. Until a chunk arrives, frames are stamped from
        // DateTime.MinValue.
        int start = rawFrame.BeginOffset + 4;
        uint dd = IIntReader.GetBigEndian().ReadUInt32(rawFrame.Buffer, start);
        _dateOfTheDay = StreamFormatUtils.LocaleInit(dd, DateTimeKind.Utc);
    }

    DateTime _dateOfTheDay = DateTime.MinValue;
    List<Basic.Device.Storage.Archive.ArchiveFragmentWithMediaPathAndPort> _searchFragments;
}
