/*
 * Three abstract camera stream bases turn a camera byte stream into video and audio frames for
 * CommonCameraStream. Each LoopBody builds new decoders and wires their FrameReceived events to
 * the inherited PushFrame for video and PushSecondaryFrame for audio. When a MediaReader is used,
 * each chunk comes with a ContentType, and the text of that type chooses the video path or an
 * audio codec. Otherwise a ChunkReader2 created by frameAssembler yields chunks that are all
 * treated as video. LoopBody must run before any Push helper, because it assigns the decoders
 * those helpers use.
 */
using System;
using System.Linq;
using System.Threading;

using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;
using Basic.Device.CameraService;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using EncoderSettings = VideoCodec2;
using NalUnitValidator = H264VideoCodec;
using SeiFilteringParser = SeiFilter;
using ChunkBuffer = RawVideoCodec;
using ChunkForwarder = PlainVideoCodec;
using MediaReader = LegacyHttpParser;
using ChunkReader2 = PatternParser2;
using AudioSampleSettings = G711UCodec;
using AdpcmDecoder = G726Codec;
using IChunkSource = ParserParameters;
using BorderPattern = PatternParser3;

/// <summary>
/// This is the only base here that decodes through a SeiFilteringParser and copies each video chunk
/// behind an extra leading zero byte.
/// </summary>
public abstract class SoundAndVideoStreamBase: CommonCameraStream
{
    /// <summary>
    /// These codec settings go with every video Submit. They are created once in the constructor,
    /// so they outlive the decoders that LoopBody recreates.
    /// </summary>
    private readonly EncoderSettings MpegParser;
    private ArchiveFrameDecoder _parser;
    private SoundDepacketizer _audioParser;

    protected SoundAndVideoStreamBase(ConnectionParameters conParams, SubStreamParameters subParams): 
        base(conParams, subParams)
    {
        // The "usenalunitvalidation" parameter is read with false as the default argument and
        // passed to the validator as its only setting.
        var skipInvalidNalUnits = GetAdditionalParam("usenalunitvalidation", false);
        MpegParser = new NalUnitValidator(skipInvalidNalUnits);
    }

    #region overriding

    /// <summary>
    /// The decoders are rebuilt and re-subscribed on every call, so the fields stop referring to
    /// instances from a previous run.
    /// </summary>
    protected override void LoopBody(CancellationToken cancellationToken)
    {
        _parser = new SeiFilteringParser(memoryManager);
        _parser.FrameReceived += PushFrame;

        _audioParser = new SoundDepacketizer(memoryManager);
        _audioParser.FrameReceived += PushSecondaryFrame;

        //loop startLogic body
        if (conParams.IsSoundOn)
        {
            var resp = new MediaReader(stream);
            // Reading continues until isRunning turns true or cancellation is requested. Each
            // chunk is routed by the reader's ContentType at that moment.
            while (!isRunning && !cancellationToken.IsCancellationRequested)
            {
                var bdc = resp.ReadChunk(cancellationToken);
                // Video is tested first, so a type containing both "video" and "audio" goes to the
                // video parser. A type with neither word is read and dropped without error.
                if (resp.ContentType.Contains("video") || resp.ContentType.Contains("h264"))
                {
                    PushVfToParser( bdc);
                }
                else if (resp.ContentType.Contains("audio"))
                {
                    if (resp.ContentType.Contains("PCMU"))
                    {
                        _audioParser.PushPayload(bdc, new AudioSampleSettings());
                    }
                    else if (resp.ContentType.Contains("adpcm"))
                    {
                        // GetFieldValue gets "audio" with '/' and 'k' as delimiters, and its
                        // result is multiplied by 1000, so "32" yields 32000. Text that is not an
                        // integer makes int.Parse throw.
                        string dataRate = ResponseParser.GetFieldValue(resp.ContentType, "audio", new char[] { '/' }, new char[] { 'k' });
                        _audioParser.PushPayload(bdc, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.Msb, 8000));
                    }
                    else
                    {
                        // Any other audio type ends LoopBody with a SubStreamException that names
                        // the content type.
                        throw new SubStreamException("Unknown audio codec " + resp.ContentType);
                    }
                }
            }
        }
        else
        {
            // Without sound, no content type is checked and this loop tests only cancellation, not
            // isRunning.
            var response = frameAssembler.CreateParser<ChunkReader2>(frameSource);
            while (!cancellationToken.IsCancellationRequested)
            {
                var bytesReceived = response.ReadChunk(cancellationToken);
                PushVfToParser(bytesReceived);
            }
        }
    }

    protected override IChunkSource CreateRtpParser()
    {
        // The same three-byte sequence is passed as both the leading and the trailing border.
        var iFrameFlag = new byte[] { 0, 0, 1 };
        return new BorderPattern(this.stream, iFrameFlag, iFrameFlag, IncomingBorder.First);
    }

    #endregion

    /// <summary>
    /// The buffer is one byte longer than the chunk. For example, a 100-byte chunk gives 101 bytes:
    /// a 0 at Offset, then the chunk starting at Offset+1. The using block disposes the referenced
    /// bytes as soon as Submit returns.
    /// </summary>
    private void PushVfToParser( ByteDataChunk dataChunk)
    {
        using (IReferencedBytes bytes = memoryManager.CreateReferencedBytes(dataChunk.Length + 1))
        {
            bytes.Buffer[bytes.Offset] = 0;
            System.Buffer.BlockCopy(dataChunk.Buffer, dataChunk.BeginOffset, bytes.Buffer, bytes.Offset + 1, dataChunk.Length);
            _parser.Submit(bytes.Buffer, bytes.Offset, bytes.Length, true, MpegParser);
        }
    }
}

/// <summary>
/// The MediaReader path is always used here, whatever IsSoundOn says, and CreateRtpParser is not
/// overridden.
/// </summary>
public abstract class JpegStreamBase : CommonCameraStream
{
    private ArchiveFrameDecoder _parser;
    private SoundDepacketizer _audioParser;
    private readonly EncoderSettings JpegParser = new ChunkForwarder();

    public JpegStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #region overriding

    protected override void LoopBody(CancellationToken cancellationToken)
    {
        _parser = new ArchiveFrameDecoder(memoryManager);
        _parser.FrameReceived += PushFrame;

        _audioParser = new SoundDepacketizer(memoryManager);
        _audioParser.FrameReceived += PushSecondaryFrame;

        var resp = new MediaReader(stream);
        // Image types are checked before audio. Chunks of any other content type are read and
        // ignored.
        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            var bdc = resp.ReadChunk(cancellationToken);
            if (resp.ContentType.Contains("jpeg") || resp.ContentType.Contains("image"))
            {
                PushVfToParser(bdc);
            }
            else if (resp.ContentType.Contains("audio"))
            {
                PushAfToParser(bdc, resp);
            }
        }
    }

    #endregion

    private void PushVfToParser(ByteDataChunk dataChunk)
    {
        _parser.Submit(dataChunk, true, JpegParser);
    }

    /// <summary>
    /// PCMU is checked first, then adpcm with its rate parsed from the content type. Anything else
    /// throws a SubStreamException.
    /// </summary>
    private void PushAfToParser(ByteDataChunk dataChunk, MediaReader resp)
    {
        if (resp.ContentType.Contains("PCMU"))
        {
            _audioParser.PushPayload(dataChunk, new AudioSampleSettings());
            return;
        }
        if (resp.ContentType.Contains("adpcm"))
        {
            string dataRate = ResponseParser.GetFieldValue(resp.ContentType, "audio", new char[] { '/' }, new char[] { 'k' });
            _audioParser.PushPayload(dataChunk, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.Msb, 8000));
            return;
        }

        throw new SubStreamException("Unknown audio codec " + resp.ContentType);
    }
}

/// <summary>
/// Video chunks pass through a ChunkBuffer codec. An audio decoder exists only while IsSoundOn is
/// set.
/// </summary>
public abstract class Mpeg4StreamBase : CommonCameraStream
{
    /// <summary>
    /// These are the leading and trailing sequences handed to BorderPattern in CreateRtpParser.
    /// </summary>
    private static readonly byte[] H264IFrameTitle = new byte[] { 0, 0, 1, 182 };
    private static readonly byte[] H264PFrameTitle = new byte[] { 0, 0, 1, 178, 67 };

    private readonly EncoderSettings MpegParser = new ChunkBuffer();
    private ArchiveFrameDecoder _parser;
    private SoundDepacketizer _audioParser;

    protected Mpeg4StreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #region virtual functions overriding

    protected override void LoopBody(CancellationToken cancellationToken)
    {
        _parser = new ArchiveFrameDecoder(memoryManager);
        _parser.FrameReceived += PushFrame;

        // The audio decoder is created only on this branch, which is also the only branch that
        // calls PushAfToParser.
        if (conParams.IsSoundOn)
        {
            _audioParser = new SoundDepacketizer(memoryManager);
            _audioParser.FrameReceived += PushSecondaryFrame;

            var resp = new MediaReader(stream);
            while (!isRunning && !cancellationToken.IsCancellationRequested)
            {
                var bdc = resp.ReadChunk(cancellationToken);
                if (resp.ContentType.Contains("video") || resp.ContentType.Contains("mpeg4"))
                {
                    PushVfToParser(bdc);
                }
                else if (resp.ContentType.Contains("audio"))
                {
                    PushAfToParser(bdc, resp);
                }
            }
        }
        else
        {
            var response = frameAssembler.CreateParser<ChunkReader2>(frameSource);
            while (!cancellationToken.IsCancellationRequested)
            {
                var bytesReceived = response.ReadChunk(cancellationToken);
                PushVfToParser(bytesReceived);
            }
        }
    }

    protected override IChunkSource CreateRtpParser()
    {
        // Unlike the H.264 base, this passes different leading and trailing sequences.
        return new BorderPattern(stream, H264IFrameTitle, H264PFrameTitle, IncomingBorder.First);
    }

    #endregion
    private void PushVfToParser(ByteDataChunk dataChunk)
    {
        _parser.Submit(dataChunk, true, MpegParser);
    }
    private void PushAfToParser(ByteDataChunk dataChunk, MediaReader resp)
    {
        if (resp.ContentType.Contains("PCMU"))
        {
            _audioParser.PushPayload(dataChunk, new AudioSampleSettings());
            return;
        }
        if (resp.ContentType.Contains("adpcm"))
        {
            string dataRate = ResponseParser.GetFieldValue(resp.ContentType, "audio", new char[] { '/' }, new char[] { 'k' });
            _audioParser.PushPayload(dataChunk, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.Msb, 8000));
            return;
        }

        throw new SubStreamException("Unknown audio codec " + resp.ContentType);
    }
}
