using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 FullStreamCam.RtpStreamerForIpmCamera.cs derives the Melradex IPM cameras' MPEG-4 stream Mpeg4StreamBase5 from it.
/// An MPEG-4 stream on the built LegacyFrameProvider under the hooks its drivers override
/// (StartStreaming/StartReceiving/ReleaseClient = OpenStream/PlaybackLoop/ClearSources, the data port and fallback URL
/// their own), its mpeg4Parser the built Mpeg4FrameParser3, whose frames are stamped and pushed as the built MPEG-4
/// providers (Mpeg4StreamProvider) push them. FrameTimestamp is a field, as the parser takes it by ref.
/// </summary>
public abstract class Mpeg4FrameProvider4 : LegacyFrameProvider
{
    protected Mpeg4FrameParser3 mpeg4Parser = new Mpeg4FrameParser3();

    protected new long FrameTimestamp;

    protected Mpeg4FrameProvider4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        mpeg4Parser.FrameReceived = frame =>
        {
            PublishRawFrame(frame);
            PushFrame(frame);
        };
    }

    protected virtual bool StartStreaming(CancellationToken token)
    {
        mpeg4Parser.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        return true;
    }

    protected abstract void StartReceiving(CancellationToken token);

    protected abstract void ReleaseClient();

    protected abstract string GetDataPort();

    protected abstract string GetAlternateUrl();

    protected override bool OpenStream(CancellationToken token) => StartStreaming(token);

    protected override void PlaybackLoop(CancellationToken token) => StartReceiving(token);

    protected override void ClearSources() => ReleaseClient();
}
