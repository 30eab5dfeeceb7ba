/*
 * Reads an H.264 byte stream from a camera, cuts it at NAL start codes and drops SEI units before
 * frames reach OnNewVideFrameReceived. Each ProcessFrame call builds a new SeiFilteringParser,
 * subscribes to its FrameReceived event, then reads chunks until the token is cancelled. It passes
 * each chunk to Parse together with the validator fixed at construction. Whenever the decoder asks
 * for a packet parser, it gets a SeiPacketFilter whose callback is the decoder's own
 * DropCurrentUnit. The constructor sets the request URL and the validator switch once.
 */
using System;
using System.Globalization;
using System.Threading;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;
using Basic.Parsing.TransportLevel;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

internal class SeiPacketFilter : PathFinderByPattern
{
    private readonly Action _cbNotifySeiFound;

    public SeiPacketFilter(IBytesMemoryManager proposedBuf, Action cbNotifySeiFound)
        : base(proposedBuf)
    {
        this._cbNotifySeiFound = cbNotifySeiFound;
    }

    protected override bool AcceptPacket(byte[] buffer, int firstIndex, int length)
    {
        //buffer[firstIndex]&0x1f==6 - NAL unit of type SEI.
        byte h = buffer[firstIndex];
        // The low five bits of an H.264 NAL header hold the unit type; for example, header 0x06
        // masks to 6 and is treated as SEI, while 0x65 masks to 5 and is accepted.
        if ((h & 0x1f) == 6)
        {
            // Notifies the owner before rejecting, so SeiFilteringParser runs DropCurrentUnit for
            // the unit it is building.
            _cbNotifySeiFound();
            return false;
        }
        else
        {
            return true;
        }
    }
}

internal class SeiFilteringParser : ArchiveFrameDecoder
{
    public SeiFilteringParser(IBytesMemoryManager proposedMem)
        : base(proposedMem)
    {
    }

    protected override PathFinderByPattern CreateParser(bool initial)
    {
        SeiPacketFilter filter = new SeiPacketFilter(ByteRefFactory, DropCurrentUnit);
        return filter;
    }
}

public class SeiFilteredH264Stream : CameraStreamBase
{
    #region Private fields

    private readonly EncoderSettings _nalUnitValidator;
    private ArchiveFrameDecoder _parser;

    #endregion

    public SeiFilteredH264Stream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.ParseHostAndPort(conParams.Address, (AddressPart)0, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.ParseHostAndPort(conParams.Address, (AddressPart)1, "80"));
        // Stream type 0 requests /image1 and any other type requests /image2.
        _pathTail = "/image" + (subParams.StreamType == (StreamTypes)0 ? 1 : 2).ToString(CultureInfo.InvariantCulture);
        _queryUrl = string.Format("http://{0}:{1}{2}", _address, controlPort, _pathTail);
        bool useNalUnitValidation = GetBoolParameter("usenalunitvalidation", false);
        _nalUnitValidator = new NalUnitValidator(useNalUnitValidation);
    }

    protected override void ProcessFrame(CancellationToken ct)
    {
        _parser = new SeiFilteringParser(ByteRefFactory);
        _parser.FrameReceived += OnNewVideFrameReceived;

        ChunkReader2 reader = ChunkReaderFactory.Create<ChunkReader2>(Connection);
        while (!ct.IsCancellationRequested)
        {
            ByteDataChunk segment = reader.Read(ct);
            _parser.Parse(segment, false, _nalUnitValidator);
        }
    }

    protected override IChunkSource CreatePattern()
    {
        return new BorderPattern(PatternMemory, PathFinderByPattern.NalStartCode, PathFinderByPattern.NalStartCode, (IncomingBorder)1);
    }
}
