/*
 * Reads a length-prefixed packet stream from a camera, rebuilds video frames and dispatches them
 * with motion and digital-input data. It also drives relay outputs and polls digital inputs
 * through CGI requests. StreamPacketReader.ReadLoop fills a shared read buffer and reads a
 * two-byte length. It waits until the whole packet is buffered, then either delivers a complete
 * frame or appends a fragment until a closing fragment arrives. RelayController2 sends one
 * setdo.cgi request per output change, and DigitalInputProvider fetches getdi.cgi each second and
 * reports only inputs that changed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Parsing.TransportLevel;


/// <summary>
/// Every handler and callback is invoked synchronously from ReadLoop on the thread that calls it.
/// </summary>
public class StreamPacketReader : IParserInitializer
{

    /// <summary>
    /// Each unit receives the payload of frames whose channel id is in its Channels list, so
    /// several units can receive the same frame.
    /// </summary>
    List<ParserTraversalUnit> _unitsList_;
    /// <summary>
    /// Queried only when the watchdog interval has expired; a false result ends ReadLoop.
    /// </summary>
    Func<bool> _DataTakerIsAlive_;
    /// <summary>
    /// Receives the motion blocks of each delivered frame whose MotionDataFlag is not 1.
    /// </summary>
    Action<MotionBlock[]> _doDataHandler_;
    /// <summary>
    /// Receives the input states of every delivered frame.
    /// </summary>
    Action<byte[]> _diDataHandler_;

    public override ParserType GetParserType()
    {
        return ParserType.CM005;
    }
    public StreamPacketReader(Stream dataSource, List<ParserTraversalUnit> unitsList, Func<bool> dataTakerIsAlive,
                          Action<MotionBlock[]> doDataHandler, Action<byte[]> diDataHandler)
    {
        _inStream_ = dataSource;
        _unitsList_ = unitsList;
        _headerSize_ = PacketHeader2.HeaderSize;

        _DataTakerIsAlive_ = dataTakerIsAlive;
        _doDataHandler_ = doDataHandler;
        _diDataHandler_ = diDataHandler;
    }

    /// <summary>
    /// Returns when Read reports end of stream, whether between packets or while waiting for the
    /// rest of a packet, or when the watchdog finds the data taker no longer alive; a length field
    /// below the header size throws InvalidDataException.
    /// </summary>
    public void ReadLoop()
    {
        const int readBlockSize = 102400;
        const double tout = 25000;// таймаут 25000 мс

        // Counts bytes gathered for a frame sent in fragments; it is reset only after a closing
        // fragment of type 2.
        int frameEffectiveLength = 0;// длина результирующего байт-массива

        // The fragment buffer starts at the size of the local read buffer and is passed by ref to
        // EnsureBufferCapacity, which can therefore replace the array.
        int _MaxFrameLength = _SizeOfLocalBuffer_;
        byte[] _frame = new byte[_MaxFrameLength];

        PacketHeader2 parsedChunk;

        // inited is true once the next packet's length is in dataLen but the packet is not yet
        // consumed; the two phases alternate for every packet.
        bool inited = false;
        Nullable<int> watchdogMark = null;
        int dataLen = 0;
        int readLen = 0;

        // Each read appends after the bytes already buffered, so a packet split across reads is
        // joined in place.
        while ((readLen = _inStream_.Read(_ReadTempBuffer_, _bytesCountInReadBuffer, readBlockSize)) > 0)
        {
            _bytesCountInReadBuffer += readLen;
            _bytesLeftInReadBuffer = _bytesCountInReadBuffer - _parsePositionInReadBuffer;

            if (readLen <= 0) { throw new Exception("Ошибка чтения из сокета 1"); }
            if (_bytesLeftInReadBuffer < PacketHeader2.HeaderSize)// заведомо мало данных для идентификации
            {
                continue;
            }

            // Parsing goes on while at least a header's worth is unparsed; a shorter remainder is
            // kept and moved to the front below.
            while (_bytesLeftInReadBuffer >= PacketHeader2.HeaderSize)
            {
                if (inited)// определена длина блока
                {
                    // A packet longer than the buffered bytes is completed here by reading more at
                    // once; end of stream at this point ends ReadLoop and drops the partial
                    // packet.
                    while (_bytesLeftInReadBuffer < dataLen)// доступно недостаточно байтов
                    {
                        // When too little free space is left for a block read, the unparsed tail
                        // moves to offset 0; for example, 1000 unparsed bytes at offset 5000 move
                        // to 0..999 and the next read writes at 1000.
                        if ((_SizeOfLocalBuffer_ - _bytesCountInReadBuffer) < readBlockSize)// смещение
                        {
                            Buffer.BlockCopy(_ReadTempBuffer_, _parsePositionInReadBuffer, _ReadTempBuffer_, 0, _bytesLeftInReadBuffer);
                            _parsePositionInReadBuffer = 0;
                            _bytesCountInReadBuffer = _bytesLeftInReadBuffer;
                        }
                        EnsureBufferCapacity(readBlockSize);
                        readLen = _inStream_.Read(_ReadTempBuffer_, _bytesCountInReadBuffer, readBlockSize);
                        if (readLen <= 0) { return; }
                        _bytesCountInReadBuffer += readLen;
                        _bytesLeftInReadBuffer = _bytesCountInReadBuffer - _parsePositionInReadBuffer;
                    }

                    // The packet is built from its own start over dataLen bytes, length field
                    // included, so dataLen counts the whole packet.
                    parsedChunk = new PacketHeader2(_ReadTempBuffer_, _parsePositionInReadBuffer, dataLen);
                    _parsePositionInReadBuffer += dataLen;// сдвигаем смещение в массиве
                    _bytesLeftInReadBuffer = _bytesCountInReadBuffer - _parsePositionInReadBuffer;

                    // Types 1 and 3 append the payload to the fragment buffer, and type 2 appends
                    // and then delivers the assembled frame. Type 0 delivers its own payload and
                    // leaves pending fragments untouched, and any other type is dropped.
                    byte chunkType = parsedChunk.ChunkType;
                    switch (chunkType)
                    {
                        case 0:
                            ParsedFrame fullframe = new ParsedFrame(parsedChunk.Payload, 0, parsedChunk.Payload.Length, parsedChunk.Attributes);

                            foreach (ParserTraversalUnit unit in _unitsList_)
                            {
                                if (unit.Channels.Contains(fullframe.ChannelId))
                                {
                                    unit.Handler(fullframe.Payload, fullframe.ChannelId);
                                }
                            }
                            if (fullframe.MotionDataFlag != 1)
                            {
                                _doDataHandler_(fullframe.MotionBlocks);
                            }
                            _diDataHandler_(fullframe.InputStates);

                            break;
                        case 1:// PartofFrame
                            EnsureBufferCapacity(ref _frame, _MaxFrameLength, frameEffectiveLength, parsedChunk.Payload.Length);
                            Buffer.BlockCopy(parsedChunk.Payload, 0, _frame, frameEffectiveLength, parsedChunk.Payload.Length);
                            frameEffectiveLength += parsedChunk.Payload.Length;
                            break;
                        case 2:// PartofFrameAndBlockEnd

                            EnsureBufferCapacity(ref _frame, _MaxFrameLength, frameEffectiveLength, parsedChunk.Payload.Length);
                            Buffer.BlockCopy(parsedChunk.Payload, 0, _frame, frameEffectiveLength, parsedChunk.Payload.Length);
                            frameEffectiveLength += parsedChunk.Payload.Length;

                            // The assembled frame takes the attributes of the closing fragment
                            // only.
                            fullframe = new ParsedFrame(_frame, 0, frameEffectiveLength, parsedChunk.Attributes);

                            foreach (ParserTraversalUnit unit in _unitsList_)
                            {
                                if (unit.Channels.Contains(fullframe.ChannelId))
                                {
                                    unit.Handler(fullframe.Payload, fullframe.ChannelId);
                                }
                            }
                            if (fullframe.MotionDataFlag != 1)
                            {
                                _doDataHandler_(fullframe.MotionBlocks);
                            }
                            _diDataHandler_(fullframe.InputStates);

                            frameEffectiveLength = 0;
                            break;
                        case 3:
                            EnsureBufferCapacity(ref _frame, _MaxFrameLength, frameEffectiveLength, parsedChunk.Payload.Length);
                            Buffer.BlockCopy(parsedChunk.Payload, 0, _frame, frameEffectiveLength, parsedChunk.Payload.Length);
                            frameEffectiveLength += parsedChunk.Payload.Length;
                            break;
                    }
                    // Whatever the type, the next pass reads a fresh length field.
                    inited = false;
                }
                else // ищем блок с константным размером определения
                {
                    // The length is big-endian in the packet's first two bytes: 0x01 0x2C gives
                    // 256 + 44 = 300. The position is not advanced, so these bytes stay part of
                    // the packet taken in the next pass.
                    dataLen = ((_ReadTempBuffer_[_parsePositionInReadBuffer] << 8) & 0xFF00) | (_ReadTempBuffer_[_parsePositionInReadBuffer + 1] & 0xFF);
                    // A length below the header size cannot hold a header, and a zero length would
                    // keep the position from moving.
                    if (dataLen < PacketHeader2.HeaderSize) { throw new InvalidDataException("Некорректная длина пакета"); }
                    inited = true;
                }
            }

            if (_bytesLeftInReadBuffer != 0) // если есть недопрочитаные данные
            {
                Buffer.BlockCopy(_ReadTempBuffer_, _parsePositionInReadBuffer, _ReadTempBuffer_, 0, _bytesLeftInReadBuffer); // сдвигаем в начало
            }
            // Compacting after every pass leaves the parse position at 0, so the next outer read
            // appends right after the kept remainder.
            _parsePositionInReadBuffer = 0;
            _bytesCountInReadBuffer = _bytesLeftInReadBuffer;
            EnsureBufferCapacity(readBlockSize);

            // The liveness callback is consulted only when the 25-second watchdog reports expiry.
            if (Watchdog.IsExpired(ref watchdogMark, tout, false))
            {
                if (!_DataTakerIsAlive_()) { return; }
            }
        }

    }

}

/// <summary>
/// Sets camera relay outputs with one page request per change, using the host and credentials held
/// by the base class.
/// </summary>
public class RelayController2 : DigitalOutputsControllerBase
{
    public RelayController2(ConnectionParameters conParams)
        : base(conParams)
    {
    }


    /// <summary>
    /// Drives output 1 low on each reinitialization and marks impulse mode as unsupported.
    /// </summary>
    public override void Reinitialization()
    {
        HttpHelper3.LoadPageFromHost(_networkCredential, String.Format("http://{0}{1}", _hostAddress, "/cgi-bin/setdo.cgi?do1=L"));

        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int doNumber, int doMode)
    {
        // For example, SetOutput(2, 1) requests /cgi-bin/setdo.cgi?do2=H.
        HttpHelper3.LoadPageFromHost(_networkCredential, String.Format("http://{0}{1}", _hostAddress, String.Format("/cgi-bin/setdo.cgi?do{0}={1}", doNumber, _OutputHighLowMode(doMode))));
    }

    /// <summary>
    /// Any value other than 1, such as 2 or a negative number, maps to low.
    /// </summary>
    private string _OutputHighLowMode(int value)// 0 - L, 1 - H
    {
        return (value == 1) ? "H" : "L";
    }
}

/// <summary>
/// Reports digital-input changes by polling a CGI page and comparing each fetch with the last
/// reported levels.
/// </summary>
public class DigitalInputProvider : FrameProviderBase9
{
    /// <summary>
    /// lastStates holds the last reported level per input key, and currentStates holds the latest
    /// fetch, which is cleared after each comparison.
    /// </summary>
    protected Dictionary<string, string> lastStates;
    protected Dictionary<string, string> currentStates;
    protected bool isPolling;

    public DigitalInputProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        lastStates = new Dictionary<string, string>();
        currentStates = new Dictionary<string, string>();
    }

    /// <summary>
    /// The fetch made through GetHasInputsText fills lastStates as the baseline, and polling is
    /// enabled only when that fetch returned at least one input.
    /// </summary>
    protected override bool TryConnect()
    {

        Host = conParams.Address.GetAddressPart(AddressPart.Host, conParams.Address);
        Port = Int32.Parse(conParams.Address.GetAddressPart(AddressPart.Port, "80"));
        Path = @"/cgi-bin/getdi.cgi";
        ContentBase = String.Format(@"http://{0}:{1}{2}", Host, Port, Path);

        // The bool from RefreshDataSource goes through ToString and Boolean.Parse, so "True" or
        // "False" turns back into the same value.
        return isPolling = Boolean.Parse(GetHasInputsText());
    }

    /// <summary>
    /// Clearing isPolling ends PollDigitalInputs after its current sleep.
    /// </summary>
    protected override void ResetState()
    {
        isPolling = false;
        lastStates.Clear();
        currentStates.Clear();
    }

    /// <summary>
    /// Each pass fetches, raises a change for each key whose value differs from lastStates, then
    /// sleeps 1000 ms; an unchanged input raises nothing.
    /// </summary>
    protected override void PollDigitalInputs()
    {
        while (isPolling)
        {
            currentStates = HttpHelper3.LoadPageFromHostWithBasicAuth(CameraCredentials, ContentBase, currentStates);

            foreach (string key in currentStates.Keys)
            {
                if (lastStates[key] != currentStates[key])
                {
                    lastStates[key] = currentStates[key];

                    // For example, a key ending in "2" that switches to "H" raises
                    // OnConditionalChange(1, 1).
                    OnConditionalChange(RecieveImpulseNumAdaptively(key.Substring(key.Length - 1, 1)), GetIntMode(lastStates[key]));
                }
            }

            currentStates.Clear();
            ThreadHelper.Sleep(1000);
        }

    }

    private bool RefreshDataSource()
    {
        lastStates = HttpHelper3.LoadPageFromHostWithBasicAuth(CameraCredentials, ContentBase);
        if (lastStates.Count > 0) { return true; }
        else { return false; }
    }

    /// <summary>
    /// Both hooks fetch again and replace lastStates, so calling either resets the baseline used
    /// for change detection.
    /// </summary>
    protected override string GetHasInputsText() { return RefreshDataSource().ToString(); }

    protected override string GetHasInputsLabel() { return RefreshDataSource().ToString(); }

    private int GetIntMode(string fromStringMode)// 0 - L, 1 - H
    {
        return (fromStringMode == "H") ? 1 : 0;
    }

    /// <summary>
    /// TryParse writes 0 when the character is not a digit, overwriting the initial 1, so such a
    /// key gives -1; a digit d gives d - 1.
    /// </summary>
    private int RecieveImpulseNumAdaptively(string inStringNum)
    {
        int num = 1;

        Int32.TryParse(inStringNum, out num);

        return num = num - 1;
    }
}





/// <summary>
/// Constructor arguments map in order to Kind, Mode, Level, X, Y, Width and Height.
/// </summary>
public class MotionBlock
{
    public readonly byte Kind;
    public readonly byte Mode;
    public readonly byte Level;

    public readonly int X;
    public readonly int Y;
    public readonly int Width;
    public readonly int Height;

    public MotionBlock(byte b, byte c, byte d, int f, int m, int p, int s)
    {
        Kind = b;
        Mode = c;
        Level = d;
        X = f;
        Y = m;
        Width = p;
        Height = s;
    }
}
