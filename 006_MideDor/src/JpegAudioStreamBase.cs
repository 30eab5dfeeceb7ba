using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Like AudioVideoStreamBase3 but for JPEG images, with no NAL validation.
/// </summary>
public abstract class JpegAudioStreamBase : MediaFrameStream
{
    VideoFrameSource _imageBufferProvider;
    SoundFrameSource _audioBufferProvider;
    /// <summary>
    /// The same FrameBuffer6 instance is passed for every image frame of this stream.
    /// </summary>
    private readonly CameraSettings _frameBuffer = new FrameBuffer6();
    private readonly AudioCodec _waveMetadata = new PcmSoundFormat(8000, 16, 2, GBitOrder.LSB);

    public JpegAudioStreamBase(ConnectionParameters conParams,
      SubStreamParameters subParams)
      : base(conParams, subParams)
    {
    }

    protected override void RunStreamLoop(CancellationToken cancellationToken)
    {
        _imageBufferProvider =
          new VideoFrameSource(ReferencedBytesFactory);
        _imageBufferProvider.NewFrame +=
          NewFrame;
        _audioBufferProvider =
          new SoundFrameSource(ReferencedBytesFactory);
        _audioBufferProvider.NewFrame +=
          NewFrame;
        var chunkReader =
          new ChunkReader(InnerStream);
        while (!Finished && !cancellationToken.IsCancellationRequested)
        {
            var mediaPackage = chunkReader.GetNextPackage(cancellationToken);
            // Image parts are checked before audio; any other content type is ignored.
            if (chunkReader.ContentType().Contains("jpeg") || chunkReader.ContentType().Contains("image"))
            {
                HandleImageFrame(mediaPackage);
            }
            else if (chunkReader.ContentType().Contains("audio"))
            {
                HandleAudioFrame(mediaPackage, chunkReader);
            }
        }
    }

    private void HandleImageFrame(ByteDataChunk mediaPackage)
    {
        _imageBufferProvider.checkSessionCanceled(mediaPackage, true, _frameBuffer);
    }

    private void HandleAudioFrame(ByteDataChunk mediaPackage, ChunkReader chunkReader)
    {
        // Only WAV audio is decoded, using the fixed 8 kHz stereo 16-bit format; there is no
        // empty-package check here, unlike AudioVideoStreamBase3.
        if (chunkReader.ContentType().Contains("wav"))
        {
            _audioBufferProvider.CheckSessionCanceled(mediaPackage, _waveMetadata);
        }
    }
}
