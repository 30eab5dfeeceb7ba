/// <summary>
/// Converts sound frames to the one output encoding chosen at construction, using a decoder created
/// from the supplied decoding service. The constructor rejects a null service and any video,
/// picture or zero format. CreateConvertedFrame runs under a lock, so concurrent callers take turns
/// with the shared decoder and frame counter. Frames already in the output format come back as
/// copies. Other frames are decoded, wrapped as G711U raw frames and numbered in a sequence that
/// belongs to this instance. Dispose releases the decoder and logs any failure.
/// </summary>
internal class SoundTranscoder : System.IDisposable {
    private readonly Gardalor.FrameEncodingFormats _outputEncodingFormat;
    private readonly FrameDecoder _decoder;
    private int _frameNumber;
    private readonly object _syncRoot = new object();
    private readonly System.Guid _sequenceId = System.Guid.NewGuid();

    public SoundTranscoder(Gardalor.FrameEncodingFormats outputEncodingFormats, FrameDecodingService frameDecodingService) {
        if (frameDecodingService == null) {
            throw new System.ArgumentNullException("frameDecodingService");
        }

        if (EncodingFormatUtils.IsVideoFormat(outputEncodingFormats) || EncodingFormatUtils.IsPictureFormat(outputEncodingFormats) || outputEncodingFormats == 0) {
            throw new System.ArgumentOutOfRangeException("outputEncodingFormats");
        }

        _decoder = frameDecodingService.CreateDecoder();
        _outputEncodingFormat = outputEncodingFormats;
    }

    public Gardalor.RealTimeFrameProviding.FrameRef CreateConvertedFrame(Gardalor.RealTimeFrameProviding.FrameRef frameRef) {
        Gardalor.RealTimeFrameProviding.FrameRef result;

        lock (_syncRoot) {
            if (frameRef.FrameWrapper.EncodingFormat == _outputEncodingFormat) {
                result = frameRef.GetCopy();
            } else {
                var frame = _decoder.ConvertSoundFragment(frameRef, _outputEncodingFormat);

                if (frame == null) {
                    throw new Gardalor.GardalorException("Error when transcoing Sound");
                }

                var convertedFrame = Gardalor.RealTimeFrameProviding.RawFrameWrapper.CreateFromRawFrame(new Gardalor.Frames.Sound.RawG711UFrame(frame));

                // Numbering starts at 0 and advances only for converted frames, not for
                // passthrough copies. For example, the sequence convert, copy, convert yields the
                // numbers 0 and 1.
                convertedFrame.Id = new Gardalor.RealTimeFrameProviding.FrameId() {
                    SeqId = _sequenceId,
                    NumInSeq = _frameNumber++
                };

                result = new Gardalor.RealTimeFrameProviding.FrameRef(convertedFrame, frameRef.SrcId);
            }
        }

        return result;
    }

    public void Dispose() {
        try {
            // The empty using block disposes the decoder, and it skips the call if the decoder is
            // null.
            using (_decoder) { }
        } catch (System.Exception ex) {
            LoggerFactory.LogException(ex, "SoundTranscoder->Dispose");
        }
    }
}
