/*
 * Turns a multipart HTTP audio response into sound frames. PlaybackLoop reads the part boundary
 * from the response Content-Type, splits the response stream on that boundary, and reads one body
 * part on each pass. Each part's own content type picks an audio format. The payload goes with
 * that format to a SoundFrameAssembler, whose finished frames are forwarded to PushFrame until the
 * token is cancelled.
 */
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
    /// The loop ends at the stop (the parser returns at the cancellation).
    /// </summary>
    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        _frameAssembler = new SoundFrameAssembler(ReferencedBytesFactory);
        _frameAssembler.FrameReceived += PushFrame;
        // Used when the header is absent or has no boundary parameter.
        string boundary = "noBoundary";
        var contentType = response.Headers[System.Net.HttpResponseHeader.ContentType];
        if (contentType != null)
        {
            var parts = contentType.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                if (part.Trim().StartsWith("boundary", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Keeps the text after the first '=', so 'boundary=myb' yields 'myb'. A later
                    // boundary part overwrites an earlier one.
                    boundary = part.Split(new[] { '=' })[1];
                }
            }
        }
        byte[] firstBoundaryBuffer = new byte[] { 13, 10 };
        // The matcher gets a bare CR LF and also CR LF followed by the boundary, for example bytes
        // 13,10 and then 'myb'.
        byte[] nextBoundaryBuffer = firstBoundaryBuffer.Concat(Encoding.ASCII.GetBytes(boundary)).ToArray();
        var parseParams = new BorderPatternMatcher(responseStream,
            firstBoundaryBuffer, nextBoundaryBuffer, IncomingBorder.NoBorders);

        var handler = new HttpBodyChunkParser();
        ((IParser)handler).InitializeParameters(parseParams);
        while (!token.IsCancellationRequested)
        {
            var bdc = handler.Read(token);
            // These tests are substring matches tried in this order, so a type containing both
            // 'mpeg' and 'basic' takes the mpeg branch. A part that matches none of them is read
            // and dropped.
            if (handler.ContentType.Contains("mpeg"))
            {
                // Config is parsed as hex and printed again with at least four uppercase digits,
                // so 'a' becomes 10 and then '000A'.
                var config = int.Parse(ConfigParser.ExtractValue(handler.ContentType, "config", new[] { '=' }, new[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                var sizeLength = int.Parse(ConfigParser.ExtractValue(handler.ContentType, "SizeLength", new[] { '=' }, new[] { ';' }));
                var indexLength = int.Parse(ConfigParser.ExtractValue(handler.ContentType, "IndexLength", new[] { '=' }, new[] { ';' }));
                var deltaLength = int.Parse(ConfigParser.ExtractValue(handler.ContentType, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                int ratio;
                // Bitrate may fail to parse, which leaves ratio at 0. The fields above use
                // int.Parse and throw instead.
                int.TryParse(ConfigParser.ExtractValue(handler.ContentType, "bitrate", new[] { '=' }, new[] { ';' }), out ratio);
                _frameAssembler.PushPayload(bdc, new AacConfigCodec(config.ToString("X4"), sizeLength, indexLength, deltaLength, ratio));
            }
            else if (handler.ContentType.Contains("G723"))
            {
                _frameAssembler.PushPayload(bdc, new TimedAudioFormat(24000, GBitOrder.Msb, 8000));
            }
            else if (handler.ContentType.Contains("G726"))
            {
                int ratio;
                // The rate is the text after '726-' up to a line break, so a type containing
                // 'G726-32' gives 32. Text that does not parse gives 0.
                int.TryParse(ConfigParser.ExtractValue(handler.ContentType, "726", new[] { '-' }, new[] { '\r', '\n' }), out ratio);
                _frameAssembler.PushPayload(bdc, new TimedAudioFormat(ratio, GBitOrder.Msb, 8000));
            }
            else if (handler.ContentType.Contains("ADPCM"))
            {
                _frameAssembler.PushPayload(bdc, new TimedAudioFormat(32000, GBitOrder.Msb, 8000));
            }
            else if (handler.ContentType.Contains("basic"))
            {
                _frameAssembler.PushPayload(bdc, new BasicSoundFormat());
            }
        }
    }
}
