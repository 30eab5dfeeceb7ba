/*
 * Represents one protocol message as a 32-byte big-endian header followed by an optional UTF-8 XML
 * body. Each header property setter writes its value into the header buffer as well as its field,
 * so the buffer always holds the last values set. ParseBuffer checks and reads an incoming
 * datagram. BuildResponse fills this instance as a reply to an already parsed request. Serialize
 * then writes the body length and returns the header alone or the header joined with the body.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;

internal class TrueIpPacket
{
    private TI_6000WD_MessageType messageType;

    private IPAddress remoteAddress;

    private int remotePort;

    private XDocument content;

    private bool isReady;

    private uint sequenceNumber;

    private byte flags;

    private TI_6000WD_ActionMagicId actionId;

    private byte headerFlagA;

    private byte headerFlagB;

    private TI_6000WD_MethodType method;

    private uint senderId;

    private uint receiverId;

    private int contentLength;

    public const int HeaderSize = 32;

    public const int ProtocolVersion = 2;

    protected const int ActionIdOffset = 28;

    /// <summary>
    /// Header bytes, HeaderSize long. Bytes 0–3 come from DefaultHeader, and each other slot is
    /// written by its setter. Bytes 24–26 and 30–31 are never written, so they stay zero.
    /// </summary>
    protected readonly byte[] buffer;

    private const int PortSuffixOffset = 27;

    private const int SequenceNumberOffset = 20;

    private const int SenderIdOffset = 16;

    private const int ReceiverIdOffset = 12;

    private const int FlagsOffset = 11;

    private const int MethodOffset = 10;

    private const int HeaderFlagBOffset = 9;

    private const int HeaderFlagAOffset = 8;

    private const int ContentLengthOffset = 4;

    public TI_6000WD_MessageType MessageType
    {
        get
        {
            return messageType;
        }
        private set
        {
            messageType = value;
        }
    }

    public IPAddress RemoteAddress
    {
        get
        {
            return remoteAddress;
        }
        private set
        {
            remoteAddress = value;
        }
    }

    public int RemotePort
    {
        get
        {
            return remotePort;
        }
        private set
        {
            remotePort = value;
        }
    }

    public XDocument Content
    {
        get
        {
            return content;
        }
        private set
        {
            content = value;
        }
    }

    public bool IsReady
    {
        get
        {
            return isReady;
        }
        set
        {
            isReady = value;
        }
    }

    public uint SequenceNumber
    {
        get
        {
            return sequenceNumber;
        }
        set
        {
            sequenceNumber = value;
            // Also copies the number into the first cseq element of the body, so its effect
            // depends on whether Content has already been assigned.
            EndianBitConverter.WriteBigEndian(buffer, SequenceNumberOffset, 4, sequenceNumber);
            if (Content != null && Content.Descendants("cseq").Any())
            {
                Content.Descendants("cseq").First().Value = sequenceNumber.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    public byte Flags
    {
        get
        {
            return flags;
        }
        set
        {
            flags = value;
            buffer[FlagsOffset] = flags;
        }
    }

    public TI_6000WD_ActionMagicId ActionId
    {
        get
        {
            return actionId;
        }
        set
        {
            actionId = value;
            EndianBitConverter.WriteBigEndian(buffer, ActionIdOffset, 2, (ushort)actionId);
        }
    }

    public byte HeaderFlagA
    {
        get
        {
            return headerFlagA;
        }
        private set
        {
            headerFlagA = value;
            buffer[HeaderFlagAOffset] = headerFlagA;
        }
    }

    public byte HeaderFlagB
    {
        get
        {
            return headerFlagB;
        }
        private set
        {
            headerFlagB = value;
            buffer[HeaderFlagBOffset] = headerFlagB;
        }
    }

    public TI_6000WD_MethodType Method
    {
        get
        {
            return method;
        }
        private set
        {
            method = value;
            buffer[MethodOffset] = (byte)method;
        }
    }

    public uint SenderId
    {
        get
        {
            return senderId;
        }
        set
        {
            senderId = value;
            EndianBitConverter.WriteBigEndian(buffer, SenderIdOffset, 4, senderId);
        }
    }

    public uint ReceiverId
    {
        get
        {
            return receiverId;
        }
        set
        {
            receiverId = value;
            EndianBitConverter.WriteBigEndian(buffer, ReceiverIdOffset, 4, receiverId);
        }
    }

    protected int ContentLength
    {
        get
        {
            return contentLength;
        }
        private set
        {
            contentLength = value;
            EndianBitConverter.WriteBigEndian(buffer, ContentLengthOffset, 4, (uint)contentLength);
        }
    }

    protected readonly BigEndianReader codec = new BigEndianReader();

    public TrueIpPacket()
    {
        IsReady = false;
        // The buffer is allocated once here. Serialize may hand it out directly, so later setters
        // change bytes a caller already holds.
        buffer = new byte[HeaderSize];
        Buffer.BlockCopy(DefaultHeader, 0, buffer, 0, DefaultHeader.Length);
        ActionId = TI_6000WD_ActionMagicId.None;
    }

    public void ParseBuffer(IPAddress address, int port, byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        if (data.Length < HeaderSize)
        {
            throw new ArgumentException("Packet is shorter than the message header.", "data");
        }
        // Read as a signed value. A negative length passes the check below and is treated like
        // zero, so the packet becomes a keep-alive.
        int length = codec.ReadInt32(data, ContentLengthOffset);
        // Example: a 100-byte datagram allows at most 68 content bytes. Any bytes after the
        // declared content are ignored.
        if (length > data.Length - HeaderSize)
        {
            throw new ArgumentOutOfRangeException("data", "Content length exceeds the packet size.");
        }
        // All checks run before Reset, so a rejected datagram leaves the previous state of this
        // instance untouched.
        Reset();
        RemoteAddress = address;
        RemotePort = port;
        ContentLength = length;
        ReceiverId = codec.ReadUInt32(data, ReceiverIdOffset);
        SenderId = codec.ReadUInt32(data, SenderIdOffset);
        HeaderFlagA = data[HeaderFlagAOffset];
        HeaderFlagB = data[HeaderFlagBOffset];
        Method = (TI_6000WD_MethodType)data[MethodOffset];
        Flags = data[FlagsOffset];
        if (ContentLength > 0)
        {
            MessageType = TI_6000WD_MessageType.Content;
            string text = Encoding.UTF8.GetString(data, HeaderSize, ContentLength);
            // If the XML is malformed, the exception propagates before IsReady is set to true.
            Content = XDocument.Parse(text);
        }
        else
        {
            MessageType = TI_6000WD_MessageType.KeepAlive;
            Content = null;
        }
        // Set after Content is parsed, so the body's cseq element is rewritten to match the
        // header's sequence number.
        SequenceNumber = codec.ReadUInt32(data, SequenceNumberOffset);
        IsReady = true;
    }

    /// <summary>
    /// Addressing, ids, method and flags are copied from the request. The two header flag bytes are
    /// swapped, and ActionId stays None after Reset. The length stays zero until Serialize measures
    /// the body.
    /// </summary>
    public void BuildResponse(TI_6000WD_MessageType type, TrueIpPacket request, XDocument body = null)
    {
        Reset();
        MessageType = type;
        RemoteAddress = request.RemoteAddress;
        RemotePort = request.RemotePort;
        HeaderFlagA = request.HeaderFlagB;
        HeaderFlagB = request.HeaderFlagA;
        ReceiverId = request.ReceiverId;
        SenderId = request.SenderId;
        Method = request.Method;
        Flags = request.Flags;
        Content = body;
        // Assigned after the body, so the body's cseq element takes the request's sequence number.
        SequenceNumber = request.SequenceNumber;
        ContentLength = 0;
        IsReady = true;
    }

    /// <summary>
    /// Replaces the parsed body with the supplied one and marks the packet as Content even if the
    /// header declared no body. The new body's cseq is not updated, because SequenceNumber was set
    /// during parsing.
    /// </summary>
    public void ParseBufferWithContent(IPAddress address, int port, byte[] data, XDocument body)
    {
        ParseBuffer(address, port, data);
        MessageType = TI_6000WD_MessageType.Content;
        Content = body;
    }

    public virtual byte[] Serialize()
    {
        // Byte 27 is written only for non-zero message types. Otherwise it keeps whatever value it
        // last held.
        if (MessageType != 0)
        {
            buffer[PortSuffixOffset] = CallUtils.ModuloHundred(RemotePort);
        }
        // Cleared first, so a packet with no body, or one that encodes to no bytes, goes out with
        // length zero.
        ContentLength = 0;
        if (Content != null)
        {
            // The XML declaration is prepended, then every CRLF pair is removed, including any
            // inside text values.
            string @string = string.Format("{0}\r\n{1}", Content.Declaration, Content.ToString(SaveOptions.DisableFormatting)).Replace("\r\n", "");
            byte[] bytes = Encoding.UTF8.GetBytes(@string);
            ContentLength = bytes.Length;
            if (ContentLength > 0)
            {
                // This branch returns a new array. The fallback below returns the internal buffer
                // itself.
                return ByteArrayJoiner.Concat2(buffer, bytes);
            }
        }
        return buffer;
    }

    /// <summary>
    /// Clears through the setters, so the matching header bytes are zeroed too. MessageType,
    /// IsReady and byte 27 are left as they were.
    /// </summary>
    private void Reset()
    {
        RemoteAddress = null;
        RemotePort = 0;
        ActionId = TI_6000WD_ActionMagicId.None;
        SenderId = 0u;
        ReceiverId = 0u;
        ContentLength = 0;
        HeaderFlagA = 0;
        HeaderFlagA = 0;
        SequenceNumber = 0u;
        Content = null;
        Method = TI_6000WD_MethodType.None;
        Flags = 0;
    }

    /// <summary>
    /// Copied into the first four header bytes of each new instance. No setter writes those
    /// offsets, so they stay as given.
    /// </summary>
    public static readonly byte[] DefaultHeader = new byte[4]
    {
        238, 0, 0, 40
    };
}
