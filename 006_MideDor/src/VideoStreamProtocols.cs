/*
 * Rebuilds camera media frames from a packet stream. Each packet is parsed with CustomHeader and
 * its sequence number checked for gaps, and its payload is scanned for the 00 00 01 sync pattern,
 * whose next byte gives the frame type. A length header beside that byte says how far the payload
 * reaches. Payload bytes collect in PendingBytes across packets until the next sync, and then
 * SendFrame hands them to the video decoder or the G.711 audio dispatcher. Calls run OpenStream,
 * which starts the session, then PlaybackLoop, then ClearSources.
 */
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Utils.Structure;
using NalUnitValidator = H264VideoCodec;
using System;
using System.Net.Sockets;
using System.Threading;

internal class FrameStreamProvider
  : CameraStreamBase
{
    #region BufferItemType
    /// <summary>
    /// Values are the byte after the sync pattern. The two Conventional kinds are renamed to IFrame
    /// and PFrame once their header is found. InformationFrame is parsed like PFrame, but SendFrame
    /// passes it to no source.
    /// </summary>
    public enum FrameType
    {
        IFrame = 252,
        PFrame = 253,
        InformationFrame = 249,
        ConventionalIFrame = 103,
        ConventionalPFrame = 97,
        G711Frame = 250
    }
    #endregion

    #region Fields

    private const Int32 BackFrameCounterMaxFaults = 5;

    protected VideoStreamDecoder VideoSource;
    protected AudioFrameDispatcher SoundSource;
    protected DvripSession Connection;
    /// <summary>
    /// Kind of the frame being gathered; while null, bytes up to the next sync are dropped.
    /// </summary>
    protected FrameType? CurrentFrameType;

    private readonly VideoCodec2 FrameValidator;
    private Int32? BackFrameCounter;
    /// <summary>
    /// Payload of the open frame, built up across packets.
    /// </summary>
    protected readonly ByteStreamBuffer PendingBytes = new ByteStreamBuffer(10);
    private readonly CodecBase SoundCodec = new G711ACodec();
    private readonly PayloadLengthReader LengthReader = new PayloadLengthReader();

    #endregion

    #region Constuctors

    public FrameStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
    {
        Boolean validation = GetAdditionalParam("usenalunitvalidation", false);
        FrameValidator = new NalUnitValidator(validation);
    }
    public FrameStreamProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
      : base(conParams, archiveSubParams)
    {
        FrameValidator = new NalUnitValidator(false);
    }

    #endregion

    protected override bool OpenStream(CancellationToken token)
    {
        // Cleared so the first packet of a reopened stream is not compared with the old stream's
        // last packet and reported as lost.
        BackFrameCounter = null;
        CreateStream();

        this.Connection.Start();

        return true;
    }

    protected virtual void CreateStream()
    {
        this.Connection = new DvripSession(ConParams, SubParams);
    }

    protected override void ClearSources()
    {
        if (Connection != null)
        {
            this.Connection.Close();
            Connection = null;
        }
    }

    protected override ParserParameters CreateRtpParser()
    {
        return new CustomStreamParser(this.Connection.MediaStream, null);
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        PendingBytes.Clear();
        CreateVideoSource();

        // SoundSource stays null unless sound is on; SendFrame checks the same flag before using
        // it.
        if (this.conParams.IsSoundOn == true)
        {
            SoundSource = new AudioFrameDispatcher(memoryManager);
            SoundSource.FrameReceived += new Action<RawSoundFrame>(PushSecondaryFrame);
        }

        var tr = new SingleParser();
        ((IParser)tr).InitializeParameters(frameSource);
        tr.PacketHandler += new PacketHandler(OnHeaderReceived);

        tr.ProcessPackets<CustomHeader>(token);
    }

    protected virtual void CreateVideoSource()
    {
        VideoSource = new VideoStreamDecoder(memoryManager);
        VideoSource.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(PushFrame);
    }

    protected bool CheckSequence(Int32 cnt)
    {
        // Example: last 41, now 42 gives 1 and passes. Now 44, or a repeated 41, stores the new
        // number, raises the packet-lost event and returns false. The first packet only stores its
        // number.
        if (BackFrameCounter != null)
        {
            var nnn = cnt - BackFrameCounter;
            if (nnn != 1)
            {
                BackFrameCounter = cnt;
                SendPacketLostBuildInEvent();
                return false;
            }
        }
        BackFrameCounter = cnt;

        return true;
    }

    protected virtual void OnHeaderReceived(CustomHeaderBase header, ByteDataChunk data)
    {
        Int32 cntResult = ((CustomHeader)header).Sequence;

        // After a gap the partial frame is dropped, but this packet's data is still scanned, since
        // it may start a new frame.
        if (!CheckSequence(cntResult))
        {
            BadFrame();
        }

        while (data.Length > 0)
        {
            if (StartsWithSync(data))
            {
                // A sync pattern ends the previous frame, so its gathered bytes are sent first.
                if (this.CurrentFrameType.HasValue)
                {
                    SendFrame();
                }

                Int32 frameBeginOffset = data.BeginOffset + SyncPattern.Length;
                // After the ++ the offset points just past the type byte, where the header of the
                // IFrame, PFrame and InformationFrame kinds begins.
                this.CurrentFrameType = (FrameType)data.Buffer[frameBeginOffset++];
                switch (this.CurrentFrameType)
                {
                    case FrameType.G711Frame:
                        {
                            ParseG711Payload(data, frameBeginOffset);
                        }
                        break;

                    case FrameType.IFrame:
                    case FrameType.PFrame:
                    case FrameType.InformationFrame:
                        {
                            ProcessSeachMpeg4Frame(data, frameBeginOffset);
                        }
                        break;

                    case FrameType.ConventionalIFrame:
                        {
                            this.CurrentFrameType = FrameType.IFrame;
                            // From BeginOffset + 4, minus 17 gives BeginOffset - 13, so the
                            // 12-byte header is read from bytes before the sync, ending at
                            // BeginOffset - 2. A negative offset drops the frame.
                            ProcessSeachMpeg4Frame(data, frameBeginOffset - 17);
                        }
                        break;

                    case FrameType.ConventionalPFrame:
                        {
                            this.CurrentFrameType = FrameType.PFrame;
                            // Same idea for the 4-byte length header: it is read from BeginOffset
                            // - 5 to BeginOffset - 2.
                            ProcessSeachMpeg4Frame(data, frameBeginOffset - 9);
                        }
                        break;
                    default:
                        {
                            // CurrentFrameType keeps the undefined value here, so later
                            // continuation bytes are skipped as well.
                            SkipToSync(data, frameBeginOffset);
                        }
                        break;
                }
            }
            else
            {
                // Data that doesn't start with sync continues the open frame, unless none is open
                // or its type is undefined.
                Boolean isIncorrectFrameBegin =
                    !this.CurrentFrameType.HasValue
                 || Enum.IsDefined(typeof(FrameType), this.CurrentFrameType) == false;

                if (isIncorrectFrameBegin == true)
                {
                    SkipToSync(data, data.BeginOffset);
                }
                else
                {
                    // With both offsets at the chunk start, everything before the first sync in
                    // the chunk joins the frame.
                    AppendSegment(data, data.BeginOffset, data.BeginOffset);
                }
            }
        }

        this.Connection.KeepAliveIfDue();
    }

    /// <summary>
    /// Reads the length header at offset, 12 bytes for key frames and 4 otherwise, and passes the
    /// frame end to AppendSegment. Example: BeginOffset 0, Length 1000, a PFrame header at 4..7
    /// holding 500 gives end 4 + 4 + 500 = 508. Bytes from 8 are gathered up to the first sync at
    /// or after 508. A length of 2000 is cut to 1000, so all of 8..999 is gathered and the frame
    /// goes on in later packets.
    /// </summary>
    private void ProcessSeachMpeg4Frame(ByteDataChunk data, Int32 offset)
    {
        Byte[] tmpBuf;
        Int32 length;
        Int32 frameEnd;
        Int32 maxLen;
        Int32 minLen;

        if (this.CurrentFrameType == FrameType.IFrame)
        {
            tmpBuf = new Byte[12];
            length = 12;
        }
        else
        {
            tmpBuf = new Byte[4];
            length = 4;
        }

        maxLen = data.BeginOffset + data.Length;

        if (offset < 0 || offset + length > maxLen)
        {
            DiscardFrame(data);
            return;
        }

        System.Buffer.BlockCopy(data.Buffer, offset, tmpBuf, 0, length);

        Int32 payloadLength;
        if (this.CurrentFrameType == FrameType.IFrame)
        {
            var pp = ReadVideoHeader(tmpBuf);
            payloadLength = pp.PayloadLength;
        }
        else
        {
            var mpeg4Fotter = new FrameLengthHeader(tmpBuf, LengthReader);
            payloadLength = mpeg4Fotter.PayloadLength;
        }

        // Summed in 64 bits and capped at Int32.MaxValue, so a huge length can't wrap to a small
        // or negative end.
        Int64 frameEndLong = (Int64)payloadLength + length + offset;
        if (payloadLength < 0 || frameEndLong <= data.BeginOffset)
        {
            DiscardFrame(data);
            return;
        }

        frameEnd = (Int32)Math.Min(frameEndLong, (Int64)Int32.MaxValue);
        minLen = Math.Min(frameEnd, maxLen);

        Int32 newOffset = offset + length;

        AppendSegment(data, newOffset, minLen);
    }
    /// <summary>
    /// Same steps as the video path with a fixed 4-byte header whose 16-bit length starts at its
    /// third byte. For example, offset 10 and length 160 give an end of 174 and payload gathered
    /// from 14.
    /// </summary>
    protected void ParseG711Payload(ByteDataChunk data, Int32 offset)
    {
        Byte[] tmpBuf = new Byte[4];

        Int32 maxLen = data.BeginOffset + data.Length;

        if (offset < 0 || offset + 4 > maxLen)
        {
            DiscardFrame(data);
            return;
        }

        System.Buffer.BlockCopy(data.Buffer, offset, tmpBuf, 0, 4);

        AudioFrameHeader2 g711Footer = new AudioFrameHeader2(tmpBuf, LengthReader);
        if (g711Footer.PayloadLength < 0)
        {
            DiscardFrame(data);
            return;
        }

        Int32 length = (Int32)Math.Min((Int64)g711Footer.PayloadLength + 4 + offset, (Int64)Int32.MaxValue);

        Int32 minLen = Math.Min(length, maxLen);

        Int32 newOffset = offset + 4;

        AppendSegment(data, newOffset, minLen);
    }

    /// <summary>
    /// The sync search starts only at EndFrame, so sync-like bytes inside the payload don't split
    /// the frame. With none found, newOffset to the chunk end is gathered and the chunk is used up.
    /// Otherwise the bytes up to the sync are gathered and the chunk is moved to start at it, so
    /// the next pass in OnHeaderReceived sees a frame start.
    /// </summary>
    protected void AppendSegment(ByteDataChunk data, Int32 newOffset, Int32 EndFrame)
    {
        Int32 len = data.BeginOffset + data.Length;

        Int32 tmpLength = len - EndFrame;

        Int32 offset =
            ByteSearch.IndexOf2(
                data.Buffer
              , SyncPattern
              , EndFrame
              , tmpLength
            );

        if (offset == -1)
        {
            Int32 nnn = len - newOffset;

            this.PendingBytes.Append(data.Buffer, newOffset, nnn);

            data.Length = 0;
        }
        else
        {
            Int32 nnn = offset - newOffset;

            this.PendingBytes.Append(data.Buffer, newOffset, nnn);

            data.Length = len - offset;
            data.BeginOffset = offset;
        }
    }

    protected virtual Mpeg4IFrame ReadVideoHeader(Byte[] data)
    {
        var cb = new Mpeg4IFrame(data, LengthReader);
        return cb;
    }

    protected static Boolean StartsWithSync(ByteDataChunk data)
    {
        return ByteSearch.RangeEquals(
            data.Buffer
          , data.BeginOffset
          , SyncPattern.Length
          , SyncPattern
          , 0
          , SyncPattern.Length
        );
    }
    /// <summary>
    /// Marks each frame record; the byte after it is a FrameType value.
    /// </summary>
    protected readonly static Byte[] SyncPattern = new Byte[] { 0, 0, 1 };

    protected void SendFrame()
    {
        var tmpBuf = this.PendingBytes.GetChunk();
        // Only I- and P-frames reach the video decoder; G.711 goes to SoundSource only with sound
        // on, because it exists only then.
        if (this.CurrentFrameType == FrameType.IFrame || this.CurrentFrameType == FrameType.PFrame)
        {
            this.VideoSource.Submit(tmpBuf, true, FrameValidator);
        }
        else if (this.conParams.IsSoundOn)
        {
            if (this.CurrentFrameType == FrameType.G711Frame)
            {
                this.SoundSource.PushPayload(tmpBuf, this.SoundCodec);
            }
        }
    }

    /// <summary>
    /// Clearing the type makes OnHeaderReceived skip bytes up to the next sync instead of adding
    /// them to a frame whose start was lost.
    /// </summary>
    private void BadFrame()
    {
        CurrentFrameType = null;
        this.PendingBytes.Clear();
        this.VideoSource.Flush();
    }

    private void DiscardFrame(ByteDataChunk data)
    {
        BadFrame();
        // The search starts past the current sync so the same frame start isn't found again.
        SkipToSync(data, data.BeginOffset + SyncPattern.Length);
    }

    private static void SkipToSync(ByteDataChunk data, Int32 newOffset)
    {
        Int32 len = data.BeginOffset + data.Length;

        Int32 tmpLength = len - newOffset;

        Int32 offset =
            ByteSearch.IndexOf2(
                data.Buffer
              , SyncPattern
              , newOffset
              , tmpLength
            );

        if (offset == -1)
        {
            data.Length = 0;
            return;
        }

        data.Length = len - offset;
        data.BeginOffset = offset;
    }
}

internal class CustomHeader
  : CustomHeaderBase
{
    #region Fields

    private readonly StructureDeserializer<CameraRawFrameHeader> parser = new StructureDeserializer<CameraRawFrameHeader>();

    private Boolean _IsColored;
    private Int32 _FrameCounter;

    #endregion

    public override Int32 MinRecievedBytes
    {
        get { return parser.UnmanagedSize; }
    }

    public override Byte[] Signature
    {
        get { return signature; }
    }

    public override Boolean IsCorrect()
    {
        return true;
    }

    private static readonly Byte[] signature = new Byte[] { 255, 0x1 };

    public Boolean IsColored
    {
        get { return _IsColored; }
    }

    public Int32 Sequence
    {
        get { return this._FrameCounter; }
        private set { _FrameCounter = value; }
    }

    /// <summary>
    /// The archive playback's mark that the record file's data ended (ArchiveSubStream4 then claims the next file):
    /// nothing gives its bit, so a packet without payload is taken as it.
    /// </summary>
    public Boolean IsNewFileFrame
    {
        get { return this.PayloadLength == 0; }
    }

    /// <summary>
    /// Header length is the structure size. The payload length comes from ValueD, the sequence from
    /// ValueC and the color flag from bit 0x100 of ShortA.
    /// </summary>
    protected override void _Initialize(Byte[] data, Int32 offset)
    {
        var res = this.parser.Deserialize(data, offset, parser.UnmanagedSize);

        this.HeaderLength = parser.UnmanagedSize;
        this.PayloadLength = res.ValueD;
        this.PacketLength = this.HeaderLength + this.PayloadLength;

        Sequence = res.ValueC;
        _IsColored = (res.ShortA & 0x100) != 0;
    }
}
