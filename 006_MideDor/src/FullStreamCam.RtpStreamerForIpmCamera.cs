/*
 * Feeds an MPEG-4 frame provider from a B2StreamClient session. StartStreaming runs the base setup
 * and then opens a session whose stream type follows the sound setting. StartReceiving passes the
 * two handlers to the client, and ReleaseClient closes the session. Video bytes are cut into
 * pieces for the parser, which advances the provider's timestamp, and audio becomes raw PCM
 * frames.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using System.Collections.Generic;
using Gardalor.Frames.Sound;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;
using ByteArrayHelper = MideDor.DevCon.CNB.Basic.RTP.ChunkAssembler;

public abstract class Mpeg4StreamBase5 : Mpeg4FrameProvider4
{
    protected B2StreamClient cameraClient;

    public Mpeg4StreamBase5(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    protected override bool StartStreaming(System.Threading.CancellationToken token)
    {
        // The base setup runs before the client exists. Its return value is ignored, and only the
        // result of OpenSession is returned.
        base.StartStreaming(token);

        if (this.conParams.IsSoundOn)
        {
            cameraClient = new B2StreamClient(
                Credentials2,
                host,
                port,
                conParams.IsNarrow,
                B2StreamType.VideoAndAudio,
                "1",
                conParams.IsIpv6Enabled);
        }
        else
        {
            cameraClient = new B2StreamClient(
                Credentials2,
                host,
                port,
                conParams.IsNarrow,
                B2StreamType.VideoOnly,
                "1",
                conParams.IsIpv6Enabled);
        }

        return cameraClient.OpenSession();
    }

    protected override void ReleaseClient()
    {
        try
        {
            if (cameraClient != null)
            {
                cameraClient.CloseConnection();
                cameraClient = null;
            }
        }
        catch(System.Exception ex)
        {
            // The field is cleared even when closing fails, so a repeat call skips the dead
            // client, and the exception is still rethrown.
            cameraClient = null;
            throw;
        }

    }

    protected override void StartReceiving(CancellationToken token)
    {
        this.cameraClient.StartReceiving(
            OnVideoData, OnAudioData, token
            );
    }

    private void OnVideoData(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;

        // One callback may carry several frames, so the buffer is cut at each MPEG-4 frame start
        // code and every non-empty piece goes to the parser separately.
        List<byte[]> buffers = ByteArrayHelper.SplitByDelimiter(data,
            FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Mpeg4));
        foreach (var buffer in buffers)
            if (!(buffer == null || buffer.Length == 0))
                mpeg4Parser.ProcessBuffer(buffer, 0, buffer.Length,
                    this.StreamId, ref this.FrameTimestamp);
    }

    private void OnAudioData(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;

        // Audio is published only while sound is on, and it uses the same fixed format constants
        // as the MJPEG provider.
        if (this.conParams.IsSoundOn)
        {
            var bytes = ReferencedBytesFactory.CreateReferencedBytesFrom(data);

            var pcm = new RawPCMFrame(bytes, 8000, 16, 1, default(GBitOrder));
            PublishRawFrame(pcm);
            PushFrame(pcm);
        }
    }
}
