/*
 * Plays archive fragments one at a time, each in its own RTSP session. TryOpenConnection limits
 * the first request to the current fragment's end. ReceiveFrames builds the decoders once, then
 * for each fragment creates the session, receives until a stop and closes. MoveToNextFragment sets
 * CurrentStart and CurrentEnd for the next request and refetches the list when it runs out. Frame
 * times are CurrentStart plus the stream offset scaled by Speed.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public abstract class ArchiveReplayProvider : ArchivePlaybackProviderBase
{
    protected ArchiveReplayProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
    }

    protected override bool TryOpenConnection()
    {
        ResetPlayback();
        var currFragment = GetFragment(FragmentIndex);
        CurrentEnd = currFragment.EndTime;

        return BaseReadNextFragment();
    }

    protected override void ReceiveFrames()
    {
        VideoDecoder = CreateVideoDecoder();
        VideoDecoder.FrameDecoded += VideoFrameCallback;

        AudioDecoder = CreateAudioDecoder();
        AudioDecoder.FrameAvailable += RawFrameCallback; 

        do
        {
            FrameSource = CreateFrameSource();
            Parser = FrameSource as RtspRtpSession;
            if (Parser == null)
            {
                // The cast is needed because the channels and the buffer length come from an
                // RtspRtpSession.
                throw new System.Data.NoNullAllowedException("Не удалось преобразовать тип параметров Rtp-парсера");
            }

            PayloadMonitor = CreatePayloadMonitor();
            PayloadMonitor.PacketLost += new EventHandler(HandlePacketLost);
            SetupChannels(Parser.Channels, Parser.BufferLength);
            PayloadMonitor.StartReceiving();
            CloseConnection();
        } while (TryAdvanceFragment());
        ThrowEndOfArchive();
    }

    protected override void OnVideoFrame(RawVideoFrame frame)
    {
        CurrentFrameTime = ComputeFrameTimestamp();

        if (CurrentFrameTime.Add(Tolerance) >= CurrentEnd)
        {
            PayloadMonitor.StopRequested = true;
        }

        frame.TimeStamp = CurrentFrameTime;
        PublishFrame(frame);
    }

    protected DateTime ComputeFrameTimestamp()
    {
        // Example: at Speed 2, an offset of 1500 ms places the frame 3000 ms after the fragment
        // start.
        double milliseconds = TimeOffsetMilliseconds*ArchiveSubParams.Speed;
        return CurrentStart.AddMilliseconds(milliseconds);
    }

    bool TryAdvanceFragment()
    {
        return MoveToNextFragment() && BaseReadNextFragment();
    }

    bool MoveToNextFragment()
    {
        FragmentIndex++;
        if (Fragments.Count <= FragmentIndex)
        {
            // Its result is discarded; it is called before GetArchiveFragments in the same order
            // as in ResetPlayback.
            PlayTimeHelper.GetActualStartTime();
            Fragments = PlayTimeHelper.GetArchiveFragments();

            // FragmentIndex is kept, so the refetched list has to be longer than the old one for
            // playback to go on.
            if (Fragments.Count <= FragmentIndex)
            {
                return false;
            }
        }

        var fr = Fragments[FragmentIndex];
        CurrentStart = fr.StartTime;
        CurrentEnd = fr.EndTime;
        CurrentFrameTime = CurrentStart;

        Tolerance = GetFrameTolerance();

        return true;
    }
}
