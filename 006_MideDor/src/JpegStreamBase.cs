/*
 * Reads a multipart JPEG camera connection and turns it into video and sound frames. ReadFrames
 * wires both frame sources to the base handlers, then loops over chunks. Image parts go to the
 * video source, and audio parts go to a codec chosen from the content type. The sound source is
 * created even if no audio parts ever arrive.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System;
using System.Diagnostics;
using System.Threading;

public abstract class JpegStreamBase : CameraStreamBase
{
    public JpegStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
    protected override void ReadFrames(CancellationToken cancelToken)
    {
        videoSource = new VideoFrameSource(ReferencedBytesFactory);
        videoSource.FrameReceived += OnVideoFrame;
        soundSource = new SoundFrameSource(ReferencedBytesFactory);
        soundSource.FrameReceived += OnSoundFrame;
        // Reads until stopped or cancelled; parts that are neither image nor audio are skipped.
        for (ChunkReader reader = new ChunkReader(Connection); !IsStopped && !cancelToken.IsCancellationRequested; )
        {
            ByteDataChunk chunk = reader.ReadChunk(cancelToken);

            if (reader.GetContentType().Contains("jpeg") || reader.GetContentType().Contains("image"))
            {
                ProcessVideoChunk(chunk);
            }
            else if (reader.GetContentType().Contains("audio"))
            {
                ProcessSoundChunk(chunk, reader);
            }
        }
    }
    private void ProcessVideoChunk(ByteDataChunk b)
    {
        // The same frameBuffer instance is passed with every video chunk for the lifetime of this
        // stream.
        videoSource.Process(b, true, frameBuffer);
    }
    private void ProcessSoundChunk(ByteDataChunk b, ChunkReader c)
    {
        if (c.GetContentType().Contains("PCMU"))
        {
            soundSource.Process(b, new G711UCodec());
        }
        else if (c.GetContentType().Contains("adpcm"))
        {
            // The rate field from the content type is scaled by 1000, so "24" gives 24000; a
            // non-numeric field makes int.Parse throw.
            string rateStr = HeaderValueParser.GetFieldValue(
                c.GetContentType(),
                "audio",
                new char[] { '/' },
                new char[] { 'k' }
            );

            soundSource.Process(b, new G726Codec(int.Parse(rateStr) * 1000, GBitOrder.Msb, 8000));
        }
        else
        {
            // An unsupported audio type ends the read loop with SubStreamException.
            throw new SubStreamException("Неизвестный аудиокодек " + c.GetContentType());
        }
    }

    readonly CameraSettings frameBuffer = new FrameBuffer6();

    private VideoFrameSource videoSource;
    private SoundFrameSource soundSource;
}
