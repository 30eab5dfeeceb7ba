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

public abstract class SoundAndVideoStreamBase: CommonCameraStream
{
    private readonly EncoderSettings MpegParser;
    private ArchiveFrameDecoder _parser;
    private SoundDepacketizer _audioParser;

    protected SoundAndVideoStreamBase(ConnectionParameters conParams, SubStreamParameters subParams): 
        base(conParams, subParams)
    {
        // Read once at construction; if the property is absent, false is used.
        var skipInvalidNalUnits = GetProperty("usenalunitvalidation", false);
        MpegParser = new NalUnitValidator(skipInvalidNalUnits);
    }

    #region overriding

    protected override void LoopBody(CancellationToken cancellationToken)
    {
        _parser = new SeiFilteringParser(ByteRefFactory);
        _parser.OnSomeFrameParsed += Handle;

        _audioParser = new SoundDepacketizer(ByteRefFactory);
        _audioParser.FrameReceived += Handle;

        //loop startLogic body
        if (conParams.IsSoundOn)
        {
            var resp = new MediaReader(resp_stream);
            while (!ProcessingIsBroken && !cancellationToken.IsCancellationRequested)
            {
                var bdc = resp.ReadMPEGFrame(cancellationToken);
                // Parts whose content type is neither video nor audio are read and then dropped.
                if (resp.GetContentType().Contains("video") || resp.GetContentType().Contains("h264"))
                {
                    PushVfToParser( bdc);
                }
                else if (resp.GetContentType().Contains("audio"))
                {
                    if (resp.GetContentType().Contains("PCMU"))
                    {
                        _audioParser.PushPayload(bdc, new AudioSampleSettings());
                    }
                    else if (resp.GetContentType().Contains("adpcm"))
                    {
                        // The text between "audio/" and the next 'k' is read as kbit/s, so "32"
                        // gives a rate of 32000. The sample rate is always 8000.
                        string dataRate = ResponseParser.BetweenStrings(resp.GetContentType(), "audio", new char[] { '/' }, new char[] { 'k' });
                        _audioParser.PushPayload(bdc, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.MSB, 8000));
                    }
                    else
                    {
                        // An unknown audio codec throws and ends the loop, so one bad part stops
                        // the whole stream.
                        throw new SubStreamException("Unknown audio codec " + resp.GetContentType());
                    }
                }
            }
        }
        else
        {
            var response = ChunkReaderFactory.Create<ChunkReader2>(camResponse);
            while (!cancellationToken.IsCancellationRequested)
            {
                var bytesReceived = response.ReadMPEGFrame(cancellationToken);
                PushVfToParser(bytesReceived);
            }
        }
    }

    protected override IChunkSource GetBytesParserFactory()
    {
        // Chunk borders on this stream are set by the three-byte start code, used as both the
        // start and the end pattern.
        var iFrameFlag = new byte[] { 0, 0, 1 };
        return new BorderPattern(this.resp_stream, iFrameFlag, iFrameFlag, IncomingBorder.Header);
    }

    #endregion

    private void PushVfToParser( ByteDataChunk dataChunk)
    {
        // The buffer is one byte longer than the chunk. The extra leading zero turns a chunk that
        // begins 00 00 01 into 00 00 00 01.
        using (IReferencedBytes bytes = ByteRefFactory.CreateReferencedBytes(dataChunk.Length + 1))
        {
            bytes.Buffer[bytes.Offset] = 0;
            System.Buffer.BlockCopy(dataChunk.Buffer, dataChunk.BeginOffset, bytes.Buffer, bytes.Offset + 1, dataChunk.Length);
            _parser.CopyVideo(bytes.Buffer, bytes.Offset, bytes.Length, false, MpegParser);
        }
    }
}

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
        _parser = new ArchiveFrameDecoder(ByteRefFactory);
        _parser.OnSomeFrameParsed += Handle;

        _audioParser = new SoundDepacketizer(ByteRefFactory);
        _audioParser.FrameReceived += Handle;

        var resp = new MediaReader(resp_stream);
        while (!ProcessingIsBroken && !cancellationToken.IsCancellationRequested)
        {
            var bdc = resp.ReadMPEGFrame(cancellationToken);
            // Video parts are matched by "jpeg" or "image" first. Audio parts are checked only
            // when neither matches.
            if (resp.GetContentType().Contains("jpeg") || resp.GetContentType().Contains("image"))
            {
                PushVfToParser(bdc);
            }
            else if (resp.GetContentType().Contains("audio"))
            {
                PushAfToParser(bdc, resp);
            }
        }
    }

    #endregion

    private void PushVfToParser(ByteDataChunk dataChunk)
    {
        _parser.CopyVideo(dataChunk, true, JpegParser);
    }

    private void PushAfToParser(ByteDataChunk dataChunk, MediaReader resp)
    {
        if (resp.GetContentType().Contains("PCMU"))
        {
            _audioParser.PushPayload(dataChunk, new AudioSampleSettings());
            return;
        }
        if (resp.GetContentType().Contains("adpcm"))
        {
            // For a content type with "audio/32k", the rate is 32 × 1000 = 32000. int.Parse throws
            // if no number is found.
            string dataRate = ResponseParser.BetweenStrings(resp.GetContentType(), "audio", new char[] { '/' }, new char[] { 'k' });
            _audioParser.PushPayload(dataChunk, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.MSB, 8000));
            return;
        }

        throw new SubStreamException("Unknown audio codec " + resp.GetContentType());
    }
}

public abstract class Mpeg4StreamBase : CommonCameraStream
{
    /// <summary>
    /// Frame borders are found by the first pattern as the start and the second as the next border.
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
        _parser = new ArchiveFrameDecoder(ByteRefFactory);
        _parser.OnSomeFrameParsed += Handle;

        if (conParams.IsSoundOn)
        {
            // The audio parser exists only when sound is on, because PushAfToParser is reached
            // only on that path.
            _audioParser = new SoundDepacketizer(ByteRefFactory);
            _audioParser.FrameReceived += Handle;

            var resp = new MediaReader(resp_stream);
            while (!ProcessingIsBroken && !cancellationToken.IsCancellationRequested)
            {
                var bdc = resp.ReadMPEGFrame(cancellationToken);
                if (resp.GetContentType().Contains("video") || resp.GetContentType().Contains("mpeg4"))
                {
                    PushVfToParser(bdc);
                }
                else if (resp.GetContentType().Contains("audio"))
                {
                    PushAfToParser(bdc, resp);
                }
            }
        }
        else
        {
            // With sound off there is no content type to check, so every chunk goes to the video
            // parser.
            var response = ChunkReaderFactory.Create<ChunkReader2>(camResponse);
            while (!cancellationToken.IsCancellationRequested)
            {
                var bytesReceived = response.ReadMPEGFrame(cancellationToken);
                PushVfToParser(bytesReceived);
            }
        }
    }

    protected override IChunkSource GetBytesParserFactory()
    {
        return new BorderPattern(resp_stream, H264IFrameTitle, H264PFrameTitle, IncomingBorder.Header);
    }

    #endregion
    private void PushVfToParser(ByteDataChunk dataChunk)
    {
        _parser.CopyVideo(dataChunk, true, MpegParser);
    }
    private void PushAfToParser(ByteDataChunk dataChunk, MediaReader resp)
    {
        if (resp.GetContentType().Contains("PCMU"))
        {
            _audioParser.PushPayload(dataChunk, new AudioSampleSettings());
            return;
        }
        if (resp.GetContentType().Contains("adpcm"))
        {
            string dataRate = ResponseParser.BetweenStrings(resp.GetContentType(), "audio", new char[] { '/' }, new char[] { 'k' });
            _audioParser.PushPayload(dataChunk, new AdpcmDecoder((int.Parse(dataRate) * 1000), GBitOrder.MSB, 8000));
            return;
        }

        throw new SubStreamException("Unknown audio codec " + resp.GetContentType());
    }
}
