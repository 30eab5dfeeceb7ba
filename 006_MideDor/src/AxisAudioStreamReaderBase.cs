using System.Linq;
using System.Text;
using Gardalor.Frames.Sound;
using Basic.Parsing.TransportLevel.Pattern;
using Gardalor.RealTimeFrameProviding;

public abstract class AxisAudioStreamReaderBase : HttpStreamSourceBase
{
    private SoundFrameAssembler _frameAssembler;
    protected AxisAudioStreamReaderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// The loop has no exit and ends only through an exception.
    /// </summary>
    protected override void ReceiveAudioFrames()
    {
        _frameAssembler = new SoundFrameAssembler(ReferencedBytes);
        _frameAssembler.FrameReady += OnSoundFrame;
        // "noBoundary" is used when Content-Type carries no boundary parameter.
        string boundary = "noBoundary";
        var contentType = Response.Headers[System.Net.HttpResponseHeader.ContentType];
        if (contentType != null)
        {
            var parts = contentType.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                if (part.Trim().StartsWith("boundary", System.StringComparison.OrdinalIgnoreCase))
                {
                    // This takes the text after the first '=', and any quotes around it are kept.
                    boundary = part.Split(new[] { '=' })[1];
                }
            }
        }
        // Parts are split on CR LF followed by the bare boundary text, without a "--" prefix.
        byte[] firstBoundaryBuffer = new byte[] { 13, 10 };
        byte[] nextBoundaryBuffer = firstBoundaryBuffer.Concat(Encoding.ASCII.GetBytes(boundary)).ToArray();
        var parseParams = new BorderPatternMatcher(DataStream,
            firstBoundaryBuffer, nextBoundaryBuffer, IncomingBorder.NONECHANGE);

        var handler = new MultipartStreamParser();
        ((IParserInitializer)handler).InitializeParameters(parseParams);
        while (true)
        {
            var bdc = handler.ReadChunk();
            // The header checks run in order and the first match wins. Chunks of any other type
            // are dropped.
            if (handler.CurrentHeader.Contains("mpeg"))
            {
                // config is read as hexadecimal, while the lengths are read as decimal.
                var config = int.Parse(ConfigParser.ExtractValue(handler.CurrentHeader, "config", new[] { '=' }, new[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                var sizeLength = int.Parse(ConfigParser.ExtractValue(handler.CurrentHeader, "SizeLength", new[] { '=' }, new[] { ';' }));
                var indexLength = int.Parse(ConfigParser.ExtractValue(handler.CurrentHeader, "IndexLength", new[] { '=' }, new[] { ';' }));
                var deltaLength = int.Parse(ConfigParser.ExtractValue(handler.CurrentHeader, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                int ratio;
                // bitrate is optional; if it is missing or unreadable, ratio stays 0.
                int.TryParse(ConfigParser.ExtractValue(handler.CurrentHeader, "bitrate", new[] { '=' }, new[] { ';' }), out ratio);
                _frameAssembler.AddChunk(bdc, new AacAudioFormat(config, deltaLength, indexLength, sizeLength, ratio));
            }
            else if (handler.CurrentHeader.Contains("G723"))
            {
                _frameAssembler.AddChunk(bdc, new TimedAudioFormat(24000, GBitOrder.InAudio, 8000));
            }
            else if (handler.CurrentHeader.Contains("G726"))
            {
                int ratio;
                // This reads the digits after "726-" up to the line end. For example, "G726-32"
                // gives 32, and an unreadable value gives 0.
                int.TryParse(ConfigParser.ExtractValue(handler.CurrentHeader, "726", new[] { '-' }, new[] { '\r', '\n' }), out ratio);
                _frameAssembler.AddChunk(bdc, new TimedAudioFormat(ratio, GBitOrder.InAudio, 8000));
            }
            else if (handler.CurrentHeader.Contains("ADPCM"))
            {
                _frameAssembler.AddChunk(bdc, new TimedAudioFormat(32000, GBitOrder.InAudio, 8000));
            }
            else if (handler.CurrentHeader.Contains("basic"))
            {
                _frameAssembler.AddChunk(bdc, new BasicSoundFormat());
            }
        }
    }
}
