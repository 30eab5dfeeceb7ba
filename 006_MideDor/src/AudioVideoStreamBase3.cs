using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;


/// <summary>
/// Reads a multipart stream and sends H.264 or image parts to video and WAV parts to audio.
/// </summary>
public abstract class AudioVideoStreamBase3 : MediaFrameStream
{
    private readonly CameraSettings _nalUnitValidator;

    VideoFrameSource _imageBufferProvider;
    SoundFrameSource _audioBufferProvider;
    /// <summary>
    /// WAV audio is taken as 8 kHz, 16-bit, 2 channels, little-endian.
    /// </summary>
    private readonly AudioCodec _waveMetadata = new PcmSoundFormat(8000, 16, 2, GBitOrder.LSB);
    public AudioVideoStreamBase3(ConnectionParameters conParams,
      SubStreamParameters subParams)
      : base(conParams, subParams)
    {
        // NAL unit validation is off unless the usenalunitvalidation option turns it on.
        var useNaluValidation =
          NaluValidationUsing(
            "usenalunitvalidation", false);
        _nalUnitValidator = new NalUnitValidator(
          useNaluValidation);
    }

    protected override void RunStreamLoop(CancellationToken cancellationToken)
    {
        // Frame sources are built per run so each loop has its own handlers wired to NewFrame.
        _imageBufferProvider =
          new VideoFrameSource(ReferencedBytesFactory);
        _imageBufferProvider.NewFrame +=
          NewFrame;
        _audioBufferProvider =
          new SoundFrameSource(ReferencedBytesFactory);
        _audioBufferProvider.NewFrame +=
          NewFrame;
        var microInnerStream =
          new ChunkReader(InnerStream);
        while (!Finished && !cancellationToken.IsCancellationRequested)
        {
            var mediaPackage = microInnerStream.GetNextPackage(cancellationToken);
            // Video is checked first; a content type holding both words goes to video.
            if (microInnerStream.ContentType().Contains("h264") || microInnerStream.ContentType().Contains("image"))
            {
                _imageBufferProvider.checkSessionCanceled(mediaPackage, true, _nalUnitValidator);
            }
            else if (microInnerStream.ContentType().Contains("audio"))
            {
                HandleAudioFrame(mediaPackage, microInnerStream);
            }
        }
    }

    private void HandleAudioFrame(ByteDataChunk mediaPackage, ChunkReader microInnerStream)
    {
        // Empty or null packages are skipped before the content type is checked.
        if (mediaPackage == null || mediaPackage.Length < 1)
            return;

        if (microInnerStream.ContentType().Contains("wav"))
        {
            _audioBufferProvider.CheckSessionCanceled(mediaPackage, _waveMetadata);
        }
    }
}
