/*
 * Reads H.264 data over HTTP from /image1 or /image2 and parses it so that any SEI NAL unit counts
 * as a stream break. ReadLoop builds a SeiAwareParser, subscribes the frame-created handler, and
 * pulls chunks from the reader registered for HttpSource until cancellation. SeiAwareParser swaps
 * in SeiNalFilter as its NAL filter, and the filter calls the parser's ReportStreamBreak for each
 * SEI unit and drops it. The border pattern uses empty start and end patterns and matches from the
 * start border.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network.Security;
using Basic.Utils.Network;
using Basic.Parsing.DataFormat;
using Basic.Utils.Math;
using Basic.ServiceModel.Utils;
using Basic.Data;
using Basic.Parsing;

internal class SeiNalFilter : ByteBufferReaderBaseSecondary
{
    /// <summary>
    /// The callback runs once for each rejected SEI unit and is supplied by the owning parser.
    /// </summary>
    readonly Action _terminalAction;
    public SeiNalFilter(IBytesMemoryManager memoryManager, Action terminalAction)
        : base(memoryManager)
    {
        _terminalAction = terminalAction;
    }
    protected override bool AcceptNal(byte[] buffer, int offset, int count)
    {
        // In H.264 the low five bits of the NAL header byte give nal_unit_type, and type 6 is SEI.
        // Header 0x06 gives 6, and so does 0x66, since 0x66 & 0x1F = 6.
        if ((buffer[offset] & 0x1F) == 6)
        {
            _terminalAction();
            // Returning false drops the SEI unit once the break has been reported, so it never
            // reaches frame assembly.
            return false;
        }
        else
        {
            return true;
        }
    }
}
internal class SeiAwareParser : VideoFrameSource
{
    public SeiAwareParser(IBytesMemoryManager memoryManager)
        : base(memoryManager)
    {
    }
    protected override ByteBufferReaderBaseSecondary CreateNalFilter(bool nonId)
    {
        // The nonId flag is ignored. Each call makes a new filter bound to this parser's
        // ReportStreamBreak.
        SeiNalFilter res = new SeiNalFilter(ReferencedBytesFactory, new Action(base.ReportStreamBreak));
        return res;
    }
}

public class ImageStreamClient : GardalorPullFrameProvider
{
    private readonly CameraSettings _getParserWrapper;
    private VideoFrameSource _decoder;
    public ImageStreamClient(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Main streams use "/image1" and any other stream type uses "/image2". The invariant
        // culture keeps the digit plain ASCII whatever the thread culture.
        Path2 = "/image" + (subParams.StreamType == StreamTypes.Main ? 1 : 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
        ContentBase = string.Format("http://{0}:{1}{2}", host, _port, Path2);
        // The "usenalunitvalidation" parameter defaults to false and sets up the validator passed
        // with every chunk in ReadLoop.
        bool useNalValidation = base.GetBoolParameter("usenalunitvalidation", false);
        _getParserWrapper = new NalUnitValidator(useNalValidation);
    }
    protected override void ReadLoop(System.Threading.CancellationToken ct)
    {
        // A fresh parser and event subscription are made on each ReadLoop call, so no parser state
        // carries over from an earlier loop.
        _decoder = new SeiAwareParser(ReferencedBytesFactory);
        _decoder.CurrentFrameCreated += new Action<RawVideoFrame>(_decoder_CurrentFrameCreated);
        ChunkReader3 sourse = ServiceLocator.Get<ChunkReader3>(HttpSource);
        while (!ct.IsCancellationRequested)
        {
            ByteDataChunk dataChunk = sourse.GetData(ct);
            _decoder.ParseBytes(dataChunk, false, _getParserWrapper);
        }
    }
    protected override TransportPattern GetBorderPattern()
    {
        return new MultipartBorderParser(_patternSource, ByteBufferReaderBaseSecondary.EmptyPattern, ByteBufferReaderBaseSecondary.EmptyPattern, IncomingBorder.Start);
    }
}
