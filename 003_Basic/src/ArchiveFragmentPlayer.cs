/*
 * Plays an archive one fragment per RTSP connection. Opening a connection resets playback and
 * narrows the range to the end of the first fragment that has not yet ended. Session setup starts
 * an RTP session and releases it when Start returns. It then moves to the next fragment, fetching
 * the list again when the index runs past it, and reconnects. This repeats until no fragment is
 * left or reconnecting fails, and then the end of the archive is raised. Frame timestamps are the
 * fragment start plus the speed-scaled offset.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Exceptions;

public abstract class ArchiveFragmentPlayer : ArchivePlayerBase
{
    protected ArchiveFragmentPlayer(ConnectionParameters conParams,
        ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
    }

    protected override bool TryOpenConnection()
    {
        ResetPlayback();
        ArchiveFragment nextFragment = GetFragment(fragmentIndex);
        // Narrows the request to the current fragment's end, since the connection builders take
        // their play range from currentStartTime and currentEndTime.
        currentEndTime = nextFragment.EndTime;
        return ReadNextChunkBase();
    }

    protected override void SetupSessionHandlers()
    {
        VideoSink = CreateVideoSink();
        VideoSink.VideoFrameReceived += init_onNewFrame;
        AudioSink = CreateAudioSink();
        AudioSink.RawFrameReceived += RawFrameHandler;
        // The sinks are created once, while each pass of the loop builds a fresh parser for the
        // fragment now connected and releases it before MediaSwitcher moves on.
        do
        {
            _mediaParserParams = CreateParserParameters();
            _rtpParserParams = _mediaParserParams as RtpParserParameters;
            if (_rtpParserParams == null)
            {
                throw new NoNullAllowedException("Не удалось преобразовать тип параметров Rtp-парсера");
            }
            RtpSession = getMediaParser();
            RtpSession.ParseError += _mediaParser_ParseError;
            ConfigureRtpChannels(_rtpParserParams.RtpChannels, _rtpParserParams.MediaFilter);
            RtpSession.Start();
            ReleaseResources();
        } while (MediaSwitcher());
        RaiseEndOfArchive();
    }

    protected override void HandleVideoFrame(RawVideoFrame f)
    {
        // Scales the offset by playback speed, so an offset of 2000 ms at speed 4 stamps the frame
        // 8000 ms after the fragment start; unlike the base handler, this one never changes
        // fragmentIndex.
        double timeInterval = frameOffsetMs * ArchiveSubParams.Speed;
        _curStartFragmentTime = currentStartTime.AddMilliseconds(timeInterval);
        if (_curStartFragmentTime.Add(frameDuration) >= currentEndTime)
        {
            RtpSession.IsLastArchivFragments = true;
        }
        f.TimeStamp = _curStartFragmentTime;
        onNewFrame(f);
    }

    private bool MediaSwitcher()
    {
        // The && skips the reconnect when there is no further fragment.
        return isNextStartTime() && ReadNextChunkBase();
    }

    private bool isNextStartTime()
    {
        fragmentIndex ++;
        // Once the index is past the known list, the list is fetched again so that fragments added
        // since can still play; if it is still too short, playback ends.
        if (fragments.Count <= fragmentIndex)
        {
            _octApi.GetActualStartTime();
            fragments = _octApi.GetArchiveFragments();
            if (fragments.Count <= fragmentIndex)
            {
                return false;
            }
        }
        var archiveFragment = fragments[fragmentIndex];
        currentStartTime = archiveFragment.StartTime;
        currentEndTime = archiveFragment.EndTime;
        _curStartFragmentTime = currentStartTime;
        frameDuration = GetFrameDuration();
        return true;
    }
}
