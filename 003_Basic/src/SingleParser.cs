/*
 * Splits a stream into packets described by a header type T. ReadPacket repeats three steps until
 * it finds a valid packet: it reads up to the header's signature, parses the header at
 * StartOffset, and checks its lengths. It then waits until the whole packet is buffered and
 * exposes the payload as an offset and length in Buffer. InitializeParameters must run before
 * InitializeHeader or ProcessPacketsCore, because those write to the _packet it creates.
 * ProcessPackets calls ReadPacket until cancellation and passes each header and payload to
 * PacketHandler. Other failures are wrapped with the buffer positions and then either rethrown or
 * logged, depending on the state's SuppressExceptions setting.
 */
using Gardalor.IpDevices.Exceptions;
using System;
using System.IO;
using System.Threading;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Data;


/// <summary>
/// Парсер, который разделяет входной буфер на пакеты(фреймы) с помощью пользовательского распознавания
/// </summary>
public partial class SingleParser : FrameParserBase
{
    /// <summary>
    /// Caps how many incorrect headers are logged; the counter is never reset, so after 10 no more
    /// are logged.
    /// </summary>
    private const int MaxIncorrectHeaderCount = 10;

    private readonly RateLimitedLogger _log;
    private PacketHandler _packetHandler;
    private CustomStreamParser _settings;
    private HeaderedChunk _packet;
    private CustomHeaderBase _header;
    private bool _headerCorrect;
    private int _incorrectHeaderCount;
    /// <summary>
    /// When true, a wrapped exception is logged at debug level and ProcessPackets returns instead
    /// of throwing, which ends processing.
    /// </summary>
    private bool _suppressParserExceptions;

    public SingleParser()
    {
        _log = new RateLimitedLogger(1800000, false);
    }

    public override ParserType ParserType => ParserType.SingleParserV3;

    public PacketHandler PacketHandler
    {
        get { return _packetHandler; }
        set { _packetHandler = value; }
    }

    public override void InitializeParameters(ParserParameters parameters)
    {
        base.InitializeParameters(parameters);

        // The header stays null until InitializeHeader or ProcessPacketsCore sets it.
        _packet = new HeaderedChunk(null, DataChunk);
        _settings = parameters as CustomStreamParser;
        // Without a CustomStreamParser that carries a State, exceptions are never suppressed.
        if (_settings != null && _settings.State != null)
        {
            _state = _settings.State;
            _stateData = _state.Data;
            _suppressParserExceptions = _state.SuppressExceptions;
        }
    }

    public virtual void InitializeHeader<T>() where T : CustomHeaderBase, new()
    {
        _header = new T();
        _packet.Header = _header;
        RequiredLength = _header.MinRecievedBytes;
    }

    public virtual void ProcessPackets<T>(CancellationToken token) where T : CustomHeaderBase, new()
    {
        try
        {
            ProcessPacketsCore<T>(token);
        }
        catch (UnauthorizedException)
        {
            // Unauthorized and end-of-stream exceptions pass through unwrapped and are never
            // suppressed.
            throw;
        }
        catch (EndOfStreamException)
        {
            throw;
        }
        catch (Exception exception)
        {
            // StartOffset, dataRecievedCount and DataEnd are recorded to show where in the buffer
            // the failure happened.
            var parserException = new CustomParserException(exception, StartOffset, dataRecievedCount, DataEnd);
            if (!_suppressParserExceptions)
                throw parserException;
            LogFacade.LogDebugException(parserException, "{4EE880A5-20F3-4D43-9EA7-C88FDB70E2E6}");
        }
    }

    protected virtual void ProcessPacketsCore<T>(CancellationToken token) where T : CustomHeaderBase, new()
    {
        _header = new T();
        _packet.Header = _header;
        RequiredLength = _header.MinRecievedBytes;
        while (!token.IsCancellationRequested)
        {
            // The handler receives the reused header object and a payload that points into Buffer,
            // which a later read may compact or overwrite.
            _packet = ReadPacket();
            if (PacketHandler != null)
                PacketHandler.Invoke(_packet.Header, _packet.Data);
        }
    }

    public virtual HeaderedChunk ReadPacket()
    {
        _headerCorrect = false;
        while (!_headerCorrect)
        {
            ReadUntilDelimiter(_header.Signature);
            _header.Initialize(Buffer, StartOffset);
            // A packet longer than BufferCapacity is rejected because it could never be fully
            // buffered; for example, HeaderLength 8 and PayloadLength 100 need a PacketLength of
            // at least 108.
            _headerCorrect = _header.IsCorrect()
                             && _header.PacketLength > 0
                             && _header.PacketLength <= BufferCapacity
                             && _header.HeaderLength >= 0
                             && _header.PayloadLength >= 0
                             && _header.HeaderLength + _header.PayloadLength <= _header.PacketLength;

            if (_headerCorrect)
            {
                while (dataRecievedCount < _header.PacketLength)
                {
                    // Moves the packet to index 0 when fewer than ChunkSize bytes are free; since
                    // PacketLength does not exceed BufferCapacity, the packet then fits.
                    if (BufferCapacity - DataEnd < ChunkSize)
                    {
                        System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, dataRecievedCount);
                        StartOffset = 0;
                        DataEnd = dataRecievedCount;
                    }
                    ReadFromStream(ChunkSize);
                }
                // Example: StartOffset 40, HeaderLength 8, PayloadLength 100 and PacketLength 108
                // give a payload at 48 with length 100, and the next search starts at 148.
                _packet.Data.BeginOffset = StartOffset + _header.HeaderLength;
                _packet.Data.Length = _header.PayloadLength;
                StartOffset += _header.PacketLength;
            }
            else
            {
                // Only the signature is skipped, so a real signature inside the falsely matched
                // bytes is still found.
                StartOffset += _header.Signature.Length;

                if (_incorrectHeaderCount < MaxIncorrectHeaderCount)
                {
                    _log.ThrottledDebug("IncorrectHeader", "Обнаружен пакет с неверным заголовком", false);
                    _incorrectHeaderCount++;
                }
            }

            dataRecievedCount = DataEnd - StartOffset;
        }
        return _packet;
    }
}
