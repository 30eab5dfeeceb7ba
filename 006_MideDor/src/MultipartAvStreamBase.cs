/*
 * Turns a multipart HTTP response into video and sound frames. PlaybackLoop creates frame sources
 * wired to PushFrame and PushSecondaryFrame, then reads chunks one by one and routes each by the
 * content type of its part. Parts of type mpeg4 or image go to video, and audio parts go to
 * WriteAudioChunk. HeaderSent is cleared on each OpenStream, so the fixed SequenceHeader is
 * submitted once before the first video chunk of every opened session.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Logger;
using Basic.Network.Http;
using Gardalor;
using Gardalor.Frames.Sound;
using Basic.Network;
using ChunkSink = RawVideoCodec;
using PcmSoundFormat = PcmAudioFormat;
using ChunkReader = LegacyHttpParser;

public abstract class MultipartAvStreamBase : LegacyHttpCameraStream
{
	//--- Fields
	private			VideoFrameSource	videoFrameSource;
	private         SoundFrameSource    soundFrameSource;
	protected		bool							HeaderSent;

	readonly					VideoCodec2				frameSettings							= new ChunkSink();
	/// <summary>
	/// Built once with fixed arguments and reused for every audio chunk that passes the wav check.
	/// </summary>
	readonly					AudioCodec				soundCodec							= new PcmSoundFormat(8000, 16, 2, GBitOrder.LittleEndian);

	protected byte[] SequenceHeader = new byte[] 
	{
	    0x00, 0x00, 0x01, 0xB0,
	    0x01, 0x00, 0x00, 0x01, 0xB5,
	    0x89, 0x13, 0x00, 0x00,
	    0x01, 0x00, 0x00, 0x01, 0x20, 0x00, 0x84, 0x40, 0x07, 0xA9, 0x40, 0x22, 0xD0, 0xA2,
	    // это важно! Это заглушущка mpeg4 заголовка, который временно создается для отображения видео, если камера не может его прислать!
	};

	public MultipartAvStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken cancellationToken)
	{
	    HeaderSent = false;

		return base.OpenStream(cancellationToken);
	}

	/// <summary>
	/// Запуск AV HTTP-потока
	/// </summary>
	/// <param name="cancellationToken">Токен отмены потока</param>
	protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // A new pair of sources replaces the fields on each PlaybackLoop call, and the handlers
        // are attached to the new instances.
        videoFrameSource = new VideoFrameSource(memoryManager);
		videoFrameSource.FrameReceived += PushFrame;

        soundFrameSource = new SoundFrameSource(memoryManager);
        soundFrameSource.FrameReceived += PushSecondaryFrame;

        var vStreamReader = new ChunkReader(stream);
        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            ByteDataChunk vFrameData = vStreamReader.ReadChunk(cancellationToken);
            // Content type is checked per chunk, so one connection may interleave video and audio
            // parts. A part that matches neither check is read and dropped.
            if (vStreamReader.ContentType.Contains("mpeg4") || vStreamReader.ContentType.Contains("image"))
            {
                if (this.HeaderSent == false)
                {
                    this.videoFrameSource.Submit(this.SequenceHeader, false, this.frameSettings);
                    HeaderSent = true;
                }
                // The header goes in with false and stream chunks with true. That flag is the only
                // difference between the two submits.
                this.videoFrameSource.Submit(vFrameData, true, frameSettings);
            }
            else if (vStreamReader.ContentType.Contains("audio"))
            {
                WriteAudioChunk(vFrameData, vStreamReader);
            }
        }
    }

    /// <summary>
    /// Follows the same header-once rule as the loop. The first call after an open submits
    /// SequenceHeader before the chunk, and later calls submit only the chunk.
    /// </summary>
    protected virtual void WriteVideoChunk(ByteDataChunk chunk)
    {
        if (this.HeaderSent == false)
        {
            this.videoFrameSource.Submit(this.SequenceHeader, false, this.frameSettings);
            HeaderSent = true;
        }

        this.videoFrameSource.Submit(chunk, true, this.frameSettings);
    }

    protected virtual void WriteAudioChunk(ByteDataChunk chunk, ChunkReader reader)
    {
        // Audio parts whose content type lacks "wav" are dropped without being pushed.
        if (reader.ContentType.Contains("wav"))
        {
            soundFrameSource.PushPayload(chunk, soundCodec);
        }
    }
}
