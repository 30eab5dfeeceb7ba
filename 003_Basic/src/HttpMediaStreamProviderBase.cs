/*
 * Prepares the decoding targets for HTTP media streams before the shared chunk loop starts. These
 * are a video codec chosen from the stream format, a video decoder whose frames go to PushFrame,
 * and an audio dispatcher whose frames go to PushSecondaryFrame. They are created anew on each
 * PlaybackLoop call, before the base loop runs, so subclass chunk handling finds them in place.
 */
using System.Threading;




public abstract class HttpMediaStreamProviderBase : HttpStreamProviderBase {
    protected CodecBase settings;
    protected VideoCodec2 videoCodec;
    protected VideoStreamDecoder videoSource;
    protected AudioFrameDispatcher soundSource;
    protected HttpMediaStreamProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base (conParams, subParams) {
    }
    protected HttpMediaStreamProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams) : base (conParams, subParams) {
    }
    protected override void PlaybackLoop(CancellationToken cancellationToken) {
        videoCodec = CreateCodec();
        videoSource = new VideoStreamDecoder(memoryManager);
        videoSource.FrameReceived += PushFrame;
        soundSource = new AudioFrameDispatcher(memoryManager);
        soundSource.FrameReceived += PushSecondaryFrame;
        base.PlaybackLoop(cancellationToken);
    }
    protected virtual VideoCodec2 CreateCodec() {
        // Reads the optional usenalunitvalidation parameter, false when absent, and passes it to
        // the codec factory.
        bool useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
        return VideoCodec2.CreateVideoCodec(subParams.StreamFormat, useNalUnitValidation, false);
    }
}
