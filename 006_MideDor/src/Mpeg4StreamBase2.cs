/*
 * Reads an MPEG-4 camera connection and turns it into video frames and, with sound on, audio
 * frames. ReadFrames chooses between two loops: one splits video and audio parts by content type,
 * and the other uses a reader from the service locator and treats every chunk as video.
 * CreateIncomingPattern gives the fixed byte sequences that mark where chunks start and end. Every
 * video chunk is handed to the frame source together with one shared chunk sink.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using System;
using System.Diagnostics;
using System.Threading;

public abstract class Mpeg4StreamBase2 : CameraStreamBase
{
    protected Mpeg4StreamBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {

    }
    protected override void ReadFrames(CancellationToken cancelToken)
    {
        videoSource = new VideoFrameSource(ReferencedBytesFactory);
        videoSource.FrameReceived += OnVideoFrame;

        if (conParams.IsSoundOn)
        {
            // The sound source exists only in this branch, and ProcessSoundChunk is reached only
            // from this loop, so it never sees a null soundSource.
            soundSource = new SoundFrameSource(ReferencedBytesFactory);
            soundSource.FrameReceived += OnSoundFrame;
            // Runs until stopped or cancelled; parts that are neither video nor audio are ignored.
            for (ChunkReader reader = new ChunkReader(Connection); !IsStopped && !cancelToken.IsCancellationRequested; )
            {
                ByteDataChunk chunk = reader.ReadChunk(cancelToken);

                if (reader.GetContentType().Contains("video") || reader.GetContentType().Contains("mpeg4"))
                {
                    ProcessVideoChunk(chunk);
                }
                else if (reader.GetContentType().Contains("audio"))
                {
                    ProcessSoundChunk(chunk, reader);
                }
            }
        }
        else
        {
            // Without sound, the loop checks only the cancellation token.
            for (ChunkReader3 reader = ServiceLocator.Resolve<ChunkReader3>(ReaderContext); !cancelToken.IsCancellationRequested; )
            {
                ByteDataChunk chunk = reader.ReadChunk(cancelToken);
                ProcessVideoChunk(chunk);
            }
        }
    }
    protected override TransportPattern CreateIncomingPattern()
    {
        // Unlike the single shared border in the H.264 reader, chunks here start at the four-byte
        // startPattern and end at the five-byte endPattern.
        return new MultipartBorderParser(Connection, startPattern, endPattern, IncomingBorder.IncludingEnd);
    }
    private void ProcessVideoChunk(ByteDataChunk b)
    {
        videoSource.Process(b, true, chunkSink);
    }
    private void ProcessSoundChunk(ByteDataChunk b, ChunkReader c)
    {
        if (c.GetContentType().Contains("PCMU"))
        {
            soundSource.Process(b, new G711UCodec());
        }
        else if (c.GetContentType().Contains("adpcm"))
        {
            // The rate text is scaled by 1000, so "40" gives 40000; int.Parse throws on a
            // non-numeric field.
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
            // Unknown audio types abort reading with SubStreamException.
            throw new SubStreamException("Неизвестный аудиокодек " + c.GetContentType());
        }
    }
    /// <summary>
    /// One sink instance is shared by every video chunk for the lifetime of the stream.
    /// </summary>
    private readonly CameraSettings chunkSink = new ChunkSink();
    private static readonly byte[] startPattern = new byte[] { 0x00, 0x00, 0x01, 0xB6 };
    private static readonly byte[] endPattern = new byte[] { 0x00, 0x00, 0x01, 0xB2, 0x43 };

    private VideoFrameSource videoSource;
    private SoundFrameSource soundSource;
}
