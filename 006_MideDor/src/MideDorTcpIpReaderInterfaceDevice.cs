/*
 * Watches a camera's motion-monitor HTTP feed and turns its lines into motion sections. The stream
 * connects to control.cgi with msubmenu=motion, reads chunks in an endless loop, and uses each
 * chunk's first byte to open or close a single whole-frame section. MessageHeader and
 * ChunkHandlerEntry decode a fixed-size binary header and pair a chunk handler with a channel.
 */
using System;
using System.Net.Sockets;
using Basic;
using Basic.Parsing.ComplexTransportLevelProvideer;
using Basic.Parsing.MediaParsing;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Transport.TCP;
using Basic.Data;
using Basic.Utils.Graphics;
using Basic.Utils.Network;
using Basic.Interfaces.MediaParsing;
using System.Windows;

public class MotionFrameStream : FrameStreamBase2
{
    private bool _sectionStarted = false;
    /// <summary>
    /// The single section reported for each motion event covers the rectangle (0,0) to (1,1).
    /// </summary>
    private readonly Rect[] _sectionWindow = new[] {new Rect(0, 0, 1, 1)};
    public MotionFrameStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) :
        base(conParams, subParams)
    {}

    protected override bool InitializeConnection()
    {
        // _proto holds the host part of the address, falling back to the whole address. The port
        // defaults to 80 when the address has none.
        _proto = NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Host, conParams.Address);
        _port = int.Parse(NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Port, "80"));
        _uri = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";
        _url = String.Format("http://{0}:{1}{2}", _proto, _port, _uri);
        // Cleared on each connection so a section left open before a reconnect is not closed on
        // the new stream.
        _sectionStarted = false;
        return base.InitializeConnection();
    }
    protected override void ReceiveLoop()
    {
        ByteChunkReader transport = ParserFactory.AllocateTransport<ByteChunkReader>(_stream);

        // Runs until ReadChunk or ProccessFrame throws; there is no other exit.
        while (true)
        {
            ByteDataChunk frameData = transport.ReadChunk();
            ProccessFrame(frameData);
        }
    }

    protected override FrameParserBase CreateIncomingPattern()
    {
        // The prefix is the ASCII text "motion:" (0x3a is ':'), and each message ends at CRLF.
        byte[] prefix = new byte[] { (byte)'m', (byte)'o', (byte)'t', (byte)'i', (byte)'o', (byte)'n', 0x3a };
        byte[] postfix = new byte[] { (byte)'\r', (byte)'\n' };


        return new IncomingPattern(Owner, prefix, postfix, IncomingBorder.MessagePrefix);
    }

    private void ProccessFrame(ByteDataChunk frameData)
    {
        // A chunk starting with 'H' opens a section, and NewSections is called again for each
        // consecutive 'H'. Any other first byte closes the section, but only once after it was
        // opened.
        if (frameData[0] == (byte) 'H')
        {
            _sectionStarted = true;
            NewSections(_sectionWindow);
        }
        else
        {
            if (_sectionStarted)
            {
                _sectionStarted = false;
                CloseSections();
            }
        }
    }
}


public class MessageHeader
{ 
    public readonly int Marker;
    public readonly byte[] MarkerBytes;
    public readonly int PayloadLength;
    public readonly byte Channel;
    public readonly int Sequence;
    /// <summary>
    /// Reads the header at startIndex: byte 0 is the marker, bytes 1 and 2 are a little-endian
    /// length, byte 3 is the channel and bytes 5 and 6 are a little-endian sequence. Byte 4 is not
    /// read.
    /// </summary>
    public MessageHeader(byte[] pattern, int startIndex, int patternLen)
    {
        Marker = pattern[startIndex];
        MarkerBytes = new byte[1];
        MarkerBytes[0] = pattern[startIndex];
        // PayloadLength includes the 23-byte header. For example, length bytes 0x10 and 0x00 give
        // 16 + 23 = 39.
        PayloadLength = (((pattern[startIndex + 1]) | (pattern[startIndex + 2] << 8))) + HeaderSize;
        Channel = pattern[startIndex + 3];
        Sequence = pattern[startIndex + 5] | (pattern[startIndex + 6] << 8);
    }

    public static readonly int HeaderSize = 23;
    public static readonly int ProtocolVersion = 1;
    public static readonly byte[] ProtocolVersionBytes = new byte[] { 1 };
}

public class ChunkHandlerEntry
{
    public Action<ByteDataChunk> Handler;
    public byte Channel;
    public ChunkHandlerEntry(Action<ByteDataChunk> handler, byte channel)
    {
        Handler = handler;
        Channel = channel;
    }
}
