/*
 * Reads an H.264 camera connection and turns it into video frames and, optionally, sound frames.
 * ReadFrames picks one of two loops: with sound on, a content-type-aware reader routes each chunk
 * to the video or sound path. Otherwise a reader resolved from the service locator feeds every
 * chunk to the video path. CreateIncomingPattern supplies the byte borders used to cut the stream
 * into chunks. Each video chunk gets a leading zero byte and reaches the parser with a NAL-unit
 * validator configured once in the constructor.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using System;
using System.Diagnostics;
using System.Threading;

public abstract class H264StreamBase7 : CameraStreamBase
{
    protected H264StreamBase7(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The "usenalunitvalidation" parameter defaults to false when it is absent.
        bool useNalUnitValidation = base.GetParameter("usenalunitvalidation", false);
        nalUnitValidator = new NalUnitValidator(useNalUnitValidation);
    }
    protected override void ReadFrames(CancellationToken cancelToken)
    {
        videoSource = new SeiAwareParser(ReferencedBytesFactory);
        // Both sources forward frames through the base-class handlers, and they are subscribed
        // before any chunk is read.
        videoSource.FrameReceived += OnVideoFrame;

        soundSource = new SoundFrameSource(ReferencedBytesFactory);
        soundSource.FrameReceived += OnSoundFrame;

        if (conParams.IsSoundOn)
        {
            // Runs until the stream is stopped or cancellation is requested; an exception from
            // ReadChunk or a codec also ends it.
            for (ChunkReader reader = new ChunkReader(Connection); !IsStopped && !cancelToken.IsCancellationRequested; )
            {
                ByteDataChunk chunk = reader.ReadChunk(cancelToken);
                
                // Chunks whose content type matches neither video nor audio are dropped.
                if (reader.GetContentType().Contains("video") || reader.GetContentType().Contains("h264"))
                {
                    ProcessVideoChunk(chunk);
                }
                else if (reader.GetContentType().Contains("audio"))
                {
                    if (reader.GetContentType().Contains("PCMU"))
                    {
                        soundSource.Process(chunk, new G711UCodec());
                    }
                    else if (reader.GetContentType().Contains("adpcm"))
                    {
                        // The rate is taken from the content type using "audio" with '/' and 'k'
                        // as delimiters, then multiplied by 1000, so "32" gives 32000. A
                        // non-numeric field makes int.Parse throw.
                        string rateStr = HeaderValueParser.GetFieldValue(
                            reader.GetContentType(),
                            "audio",
                            new char[] { '/' },
                            new char[] { 'k' }
                        );
                        soundSource.Process(chunk, new G726Codec(int.Parse(rateStr) * 1000, GBitOrder.Msb, 8000));
                    }
                    else
                    {
                        // Any other audio type aborts reading with SubStreamException.
                        throw new SubStreamException("Неизвестный аудиокодек " + reader.GetContentType());
                    }
                }
            }
        }
        else
        {
            // This loop checks only the cancellation token, not IsStopped.
            for (ChunkReader3 reader = ServiceLocator.Resolve<ChunkReader3>(ReaderContext); !cancelToken.IsCancellationRequested; )
            {
                ByteDataChunk chunk = reader.ReadChunk(cancelToken);
                ProcessVideoChunk(chunk);
            }
        }

    }
    protected override TransportPattern CreateIncomingPattern()
    {
        byte[] end = new byte[] { 0x00, 0x00, 0x01 };
        // The same byte sequence serves as both the start border and the end border.
        return new MultipartBorderParser(Connection, end, end, IncomingBorder.IncludingEnd);
    }

    readonly CameraSettings nalUnitValidator;

    private VideoFrameSource videoSource;
    private SoundFrameSource soundSource;

    private void ProcessVideoChunk(ByteDataChunk b)
    {
        // The buffer is one byte longer than the chunk: a 100-byte chunk yields a 101-byte buffer
        // with a zero at index 0 and the chunk in indexes 1–100. The buffer is released when the
        // using block ends, right after Process returns.
        using (IReferencedBytes bytes = ReferencedBytesFactory.CreateReferencedBytes(b.Length + 1))
        {
            bytes.Buffer[bytes.Offset] = 0;
            Buffer.BlockCopy(b.Buffer, b.BeginOffset, bytes.Buffer, bytes.Offset + 1, b.Length);
            videoSource.Process(bytes.Buffer, bytes.Offset, bytes.Length, false, nalUnitValidator);
        }
    }
}
