/*
 * Reads a multipart HTTP response as a sequence of parts and routes each one by its MIME type.
 * ReadFrames creates a video source and a sound source and hooks their frame events to this
 * stream's handlers. It then wraps this.responseStream in a ChunkReader and pulls parts until the
 * stream is stopping or the token is cancelled. Parts whose type contains "image" or "jpeg" go to
 * the video source, and parts whose type contains "audio" go to the sound source. Any other part
 * is read and dropped.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.Frames.Sound;

/// <summary>
/// A multipart HTTP video/audio sub stream
/// </summary>
public abstract class MultipartSubStream : HttpSubStreamBase
{
	private VideoFrameSource _video_source;
	private SoundFrameSource _sound_source;
	/// <summary>
	/// The same instance is passed with every video chunk, so all chunks share one frame-info
	/// object.
	/// </summary>
	private readonly CameraSettings _frame_info = new FrameBuffer6();

    /// <inheritdoc />
    public MultipartSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }
	
	/// <inheritdoc/>
	protected override void ReadFrames(System.Threading.CancellationToken b)
	{
	    _video_source = new VideoFrameSource(ReferencedBytesFactory);
        _video_source.StreamingFrameReceived += this.OnVideoFrameReceived;
		
        _sound_source = new SoundFrameSource(ReferencedBytesFactory);
        _sound_source.StreamingFrameReceived += this.OnSoundFrameReceived;

        ChunkReader _frame_parser = new ChunkReader(this.responseStream);

        while (!this.isStopping && !b.IsCancellationRequested)
        {
            var jpegFrameDataChunk = _frame_parser.NextFrame(b);

            // The image and jpeg test comes first, so a type that matches both video and audio is
            // treated as video.
            if (_frame_parser.GetMimeType().Contains("image") || _frame_parser.GetMimeType().Contains("jpeg"))
            {
                this.ProcessVideoChunk(jpegFrameDataChunk);
            }
            else if (_frame_parser.GetMimeType().Contains("audio"))
            {
                this.ProcessAudioChunk(jpegFrameDataChunk, _frame_parser);
            }
        }
	}

    private void ProcessVideoChunk(ByteDataChunk b)
    {
        this._video_source.ProcessData(b, true, _frame_info);
    }

    private void ProcessAudioChunk(ByteDataChunk b, ChunkReader c)
    {
        if (c.GetMimeType().Contains("g726"))
        {
            // Only types containing "g726" are decoded, and a new codec object is created for
            // every audio chunk.
            this._sound_source.ProcessData(b, new G726Codec(32000, GBitOrder.BT_LSB, 8000));
        }
        else
        {
            // The exception is not caught here, so it leaves ReadFrames and ends the read loop at
            // the first audio part with an unknown codec.
            throw new SubStreamException("Неизвестный аудиокодек " + c.GetMimeType());
        }
    }
}
