/*
 * Reads a multipart HTTP audio stream that the base class has already opened. The boundary is
 * taken from the response Content-Type. The body is split into parts by a border parser and a
 * chunk parser. Each part is passed to a SoundFrameSource together with a codec or AAC
 * configuration chosen from that part's own content type. Decoded frames come back through
 * FrameReceived to OnFrameReceived. The loop runs until the token is cancelled.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Gardalor.Frames.Sound;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;


    public abstract class MultipartAudioStreamBase : LegacyHttpCameraStream
    {
        private SoundFrameSource soundFrameSource;

        protected MultipartAudioStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override void PlaybackLoop(CancellationToken b)
        {
            soundFrameSource = new SoundFrameSource(ReferencedBytesFactory);
            soundFrameSource.FrameReceived += OnFrameReceived;


            // Used as the boundary text when the header is missing or has no boundary parameter.
            var boundaryLine = "noBoundary";
            var contentTypeStr = response.Headers[HttpResponseHeader.ContentType];
            if (contentTypeStr != null)
            {
                var boundaryValues = contentTypeStr.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var boundaryValue in boundaryValues)
                {
                    if (boundaryValue.Trim().StartsWith("boundary", StringComparison.OrdinalIgnoreCase))
                    {
                        // For "multipart/x-mixed-replace; boundary=xyz" the entry " boundary=xyz"
                        // matches after trimming, and the text after '=' gives "xyz"; a later
                        // matching entry overwrites an earlier one.
                        boundaryLine = boundaryValue.Split('=')[1]; 
                    }
                }
            }

            var lineBreakBytes = new byte[] { 13, 10 };
            // The delimiter is CRLF followed by the boundary text, so a boundary is recognised
            // only at the start of a line.
            var boundaryBytes = ByteArrayJoiner.Concat2(lineBreakBytes, Encoding.ASCII.GetBytes(boundaryLine)).ToArray();
            var pattern = new MultipartBorderParser(stream, lineBreakBytes, boundaryBytes, default(IncomingBorder));
            var chunkParser = new HttpBodyChunkParser();
            ((IChunkReaderInit)chunkParser).InitializeParameters(pattern);

            while (!b.IsCancellationRequested)
            {
                var dataChunk = chunkParser.GetNextChunk(b);

                // TryParse sets bitrate to 0 when a field does not parse, and that 0 is passed on.
                int bitrate;
                // The checks run in order and the first match wins; a part matching none of them
                // is read and dropped.
                if (chunkParser.ContentType.Contains("mpeg"))
                {
                    var config = chunkParser.ContentType.GetFieldValue("config", new[] { '=' }, new[] { ';' });
                    // These three lengths are parsed with Int32.Parse and throw on bad text, while
                    // bitrate is optional.
                    var sizeLength = Int32.Parse(chunkParser.ContentType.GetFieldValue("SizeLength", new[] { '=' }, new[] { ';' }));
                    var indexLength = Int32.Parse(chunkParser.ContentType.GetFieldValue("IndexLength", new[] { '=' }, new[] { ';' }));
                    var indexDeltaLength = Int32.Parse(chunkParser.ContentType.GetFieldValue("IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                    Int32.TryParse(chunkParser.ContentType.GetFieldValue("bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
                    soundFrameSource.ProcessChunk(dataChunk, new AacConfig(config, indexDeltaLength, indexLength, sizeLength, bitrate));
                }
                else if (chunkParser.ContentType.Contains("G723"))
                {
                    // Passes a fixed 24000 in the same position where the G726 branch passes the
                    // parsed bitrate.
                    soundFrameSource.ProcessChunk(dataChunk, new G726Codec(24000, default(GBitOrder), 8000));
                }
                else if (chunkParser.ContentType.Contains("G726"))
                {
                    // The bitrate is read from the text after "726" and a '-' separator, up to the
                    // line end.
                    Int32.TryParse(chunkParser.ContentType.GetFieldValue("726", new[] { '-' }, new[] { '\r', '\n' }), out bitrate);
                    soundFrameSource.ProcessChunk(dataChunk, new G726Codec(bitrate, default(GBitOrder), 8000));
                }
                else if (chunkParser.ContentType.Contains("ADPCM"))
                {
                    soundFrameSource.ProcessChunk(dataChunk, new G726Codec(32000, default(GBitOrder), 8000));
                }
                else if (chunkParser.ContentType.Contains("basic"))
                {
                    soundFrameSource.ProcessChunk(dataChunk, new G711UCodec());
                }
            }
        }
    }
