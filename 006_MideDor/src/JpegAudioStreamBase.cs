using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using FrameBuffer6 = PlainVideoCodec;
using PcmSoundFormat = PcmAudioFormat;
using ChunkReader = LegacyHttpParser;

/// <summary>
/// Like AudioVideoStreamBase3 but for JPEG images, with no NAL validation.
/// </summary>
public abstract class JpegAudioStreamBase : LegacyHttpCameraStream
{
    VideoFrameSource _imageBufferProvider;
    SoundFrameSource _audioBufferProvider;
    /// <summary>
    /// The same FrameBuffer6 instance is passed for every image frame of this stream.
    /// </summary>
    private readonly VideoCodec2 _frameBuffer = new FrameBuffer6();
    private readonly AudioCodec _waveMetadata = new PcmSoundFormat(8000, 16, 2, GBitOrder.Lsb);

    public JpegAudioStreamBase(ConnectionParameters conParams,
      SubStreamParameters subParams)
      : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        _imageBufferProvider =
          new VideoFrameSource(memoryManager);
        _imageBufferProvider.FrameReceived +=
          PushFrame;
        _audioBufferProvider =
          new SoundFrameSource(memoryManager);
        _audioBufferProvider.FrameReceived +=
          PushSecondaryFrame;
        var chunkReader =
          new ChunkReader(stream);
        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            var mediaPackage = chunkReader.ReadChunk(cancellationToken);
            // Image parts are checked before audio; any other content type is ignored.
            if (chunkReader.ContentType.Contains("jpeg") || chunkReader.ContentType.Contains("image"))
            {
                HandleImageFrame(mediaPackage);
            }
            else if (chunkReader.ContentType.Contains("audio"))
            {
                HandleAudioFrame(mediaPackage, chunkReader);
            }
        }
    }

    private void HandleImageFrame(ByteDataChunk mediaPackage)
    {
        _imageBufferProvider.Submit(mediaPackage, true, _frameBuffer);
    }

    private void HandleAudioFrame(ByteDataChunk mediaPackage, ChunkReader chunkReader)
    {
        // Only WAV audio is decoded, using the fixed 8 kHz stereo 16-bit format; there is no
        // empty-package check here, unlike AudioVideoStreamBase3.
        if (chunkReader.ContentType.Contains("wav"))
        {
            _audioBufferProvider.PushPayload(mediaPackage, _waveMetadata);
        }
    }
}
