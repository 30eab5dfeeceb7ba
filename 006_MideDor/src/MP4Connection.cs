/*
 * Routes frames from an MPEG-4 frame parser to the base provider. The parser's callback is wired
 * once in the constructor, each frame it delivers is published raw and then pushed, and every open
 * resets the parser and starts new ids with zero timestamps.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

public abstract class MP4Connection : FrameProviderBase3 {
    #region Fields
    protected Mpeg4FrameParser9 _MjpegConverter = new Mpeg4FrameParser9();
    #endregion

    public MP4Connection(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
        _MjpegConverter.FrameReceived = MJPEG_FrameGenegated;
    }

    protected override bool OpenStream(CancellationToken token) {
        _MjpegConverter.ResetState();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

    protected void MJPEG_FrameGenegated(RawMPEG4Frame frame) {
        PublishRawFrame(frame);
        PushFrame(frame);
    }
}
