using Gardalor;
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.Aebell.Models.BL_Series;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

public class StreamSession
{
    #region fields

    private int? _frameRate;
    private bool _isRunning;
    private int _channelIndex;
    private StreamTypes _streamType;

    /// <summary>
    /// Signalled when a frame is ready.
    /// </summary>
    public ManualResetEvent FrameReady;

    #endregion

    /// <summary>
    /// Requested frame rate.
    /// </summary>
    public int? FrameRate {
        get {
            return _frameRate;
        }
        set {
            _frameRate = value;
        }
    }

    /// <summary>
    /// Признак работы сеанса.
    /// </summary>
    public bool IsRunning {
        get {
            return _isRunning;
        }
        set {
            _isRunning = value;
        }
    }

    /// <summary>
    /// Индекс канала.
    /// </summary>
    public int ChannelIndex {
        get {
            return _channelIndex;
        }
        private set {
            _channelIndex = value;
        }
    }

    /// <summary>
    /// Type of the stream.
    /// </summary>
    public StreamTypes StreamType {
        get {
            return _streamType;
        }
        private set {
            _streamType = value;
        }
    }

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="b"></param>
    public StreamSession(
        StreamKey b)
    {
        FrameRate = null;

        _channelIndex = b.ChannelIndex;
        _streamType = b.StreamType;

        // Created unsignalled; being a manual-reset event, once set it stays set until reset.
        FrameReady = new ManualResetEvent(false);

        IsRunning = false;
    }
}

public class StreamKey
{
    #region fields

    private int _channelIndex;
    private StreamTypes _streamType;

    #endregion

    #region public members

    /// <summary>
    /// Parameter of channel: int
    /// </summary>
    public int ChannelIndex {
        get {
            return _channelIndex;
        }
        private set {
            _channelIndex = value;
        }
    }

    /// <summary>
    /// Type of the stream.
    /// </summary>
    public StreamTypes StreamType {
        get {
            return _streamType;
        }
        private set {
            _streamType = value;
        }
    }

    #endregion

    #region public methods

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    public StreamKey(
        StreamTypes a,
        int b)
    {
        _streamType = a;
        _channelIndex = b;

    }

    /// <summary>
    /// Использовать совместно с переопределением Equals.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Must stay consistent with Equals: both use only the stream type and the channel index.
        // The XOR lets different pairs collide, which only costs speed in hash lookups.
        return _streamType.GetHashCode() ^ _channelIndex;
    }

    /// <summary>
    /// Two keys are the same, when they have
    /// the same stream type and channel index.
    /// </summary>
    /// <param name="b"></param>
    /// <returns></returns>
    public override bool Equals(object b)
    {
        if (b == null)
            return false;

        StreamKey vt;
        // Objects of any other type are never equal to a key.
        if ((vt = b as StreamKey) == null)
            return false;


        bool b_result =
            (_streamType == vt._streamType)
         && (_channelIndex == vt._channelIndex);

        return b_result;
    }

    #endregion
}

/// <summary>
/// Общие соединения с серверами, доступные различным потокам.
/// </summary>
public static class ConnectionRegistry
{
    /// <summary>
    /// Соединения по адресу сервера.
    /// Хранится в одном экземпляре.
    /// </summary>
    public static Dictionary<string, StreamConnection> Connections;

    /// <summary>
    /// A lock for the connections.
    /// </summary>
    public static object SyncRoot;

    /// <summary>
    /// .ctor
    /// </summary>
    static ConnectionRegistry()
    {
        SyncRoot = new Object();
        Connections = new Dictionary<string, StreamConnection>();
    }
}

/// <summary>
/// A transfer of a frame data of a specific channel
/// through one shared server connection.
/// </summary>
public class StreamClient
{
    #region fields

    /// <summary>
    /// User for login.
    /// </summary>
    private readonly NetworkCredential _credential;

    /// <summary>
    /// Server host.
    /// </summary>
    private readonly string _host;

    /// <summary>
    /// Server address "host:port", the key of the shared connection.
    /// </summary>
    private readonly string _address;

    /// <summary>
    /// Server port.
    /// </summary>
    private readonly int _port;

    /// <summary>
    /// A shared connection via which this instance receives data.
    /// Multiple instances of this class can share it.
    /// </summary>
    private StreamConnection _connection;

    /// <summary>
    /// Describes what frame data will be obtained.
    /// </summary>
    public readonly StreamKey Channel;

    /// <summary>
    /// Getting of frame data
    /// in asynchronous way (an event + a delegate).
    /// https://stackoverflow.com/a/21594332/11837434.
    /// https://stackoverflow.com/a/311139/11837434.
    /// </summary>
    private Action<ByteDataChunk> _frameHandler;

    /// <summary>
    /// Passed to the connection on creation.
    /// </summary>
    private readonly bool _isControlRecord;

    /// <summary>
    /// Passed to the connection on creation.
    /// </summary>
    private readonly bool _isCallbackMode;

    /// <summary>
    /// https://www.macroscop.com/support/index.php?title=%D0%9E%D0%BF%D0%B8%D1%81%D0%B0%D0%BD%D0%B8%D0%B5_%D0%B1%D0%B8%D0%BD%D0%B0%D1%80%D0%BD%D0%BE%D0%B3%D0%BE_%D0%BF%D1%80%D0%BE%D1%82%D0%BE%D0%BA%D0%BE%D0%BB%D0%B0_HTTP-%D0%BF%D0%BE%D1%82%D0%BE%D0%BA%D0%B0_%D0%BF%D0%B5%D1%80%D0%B5%D0%B4%D0%B0%D1%87%D0%B8_%D0%B2%D0%B8%D0%B4%D0%B5%D0%BE_%D1%81_%D1%81%D0%B5%D1%80%D0%B2%D0%B5%D1%80%D0%BE%D0%B2_%D0%BD%D0%B0_%D0%BA%D0%BB%D0%B8%D0%B5%D0%BD%D1%82%D1%81%D0%BA%D0%B8%D0%B5_%D0%BC%D0%BE%D0%B4%D1%83%D0%BB%D0%B8_1.4-2
    /// </summary>
    private Nullable<uint> _currentFrameIndex;

    /// <summary>
    /// Holds the most recently finished frame, the one just passed to the handler.
    /// </summary>
    private ByteDataChunk _frame;

    /// <summary>
    /// The connection is shared by reference instead of
    /// registering a channel.
    /// </summary>
    private readonly bool _useMessageQueue;

    /// <summary>
    /// Накопитель фрагментов текущего кадра.
    /// </summary>
    private readonly ChecksumCalculator _frameCollector
        = new ChecksumCalculator(10);

    #endregion

    #region public methods

    /// <summary>
    /// Implementaion of reading from http-stream of server.
    /// </summary>
    /// <param name="b"></param>
    /// <param name="c"></param>
    /// <param name="e"></param>
    /// <param name="f"></param>
    public StreamClient(
        NetworkCredential b,
        string c,
        int e,
        StreamTypes f,
        bool m,
        int p = 0,
        bool s = false, // _isCallbackMode
        bool t = false) // _useMessageQueue
    {
        _isControlRecord = m;

        _host = c;
        _port = e;
        _credential = b;
        _address = String.Format(
            "{0}:{1}", _host, _port);

        // The channel index defaults to 0 when none is passed.
        Channel
            = new StreamKey(
                f
              , p);

        _isCallbackMode = s;
        _useMessageQueue = t;
    }

    /// <summary>
    /// Stream containing a content of video of specific
    /// camera.
    /// </summary>
    public Stream DataStream
    {
        get
        {
            // Valid only after a successful Connect; before that the connection is null.
            return _connection.DataStream;
        }
    }

    /// <summary>
    /// Wether the connection for this instance is established.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            return _connection.IsConnected;
        }
    }

    /// <summary>
    /// Gets or creates the shared connection for the server
    /// and registers the channel on it.
    /// </summary>
    /// <returns></returns>
    public bool Connect()
    {
        lock (ConnectionRegistry.SyncRoot)
        {
            // A missing entry or a dropped connection both lead to a new connection, which
            // replaces the old entry for this address. The lock keeps two clients of one server
            // from opening two connections.
            if (!ConnectionRegistry.Connections.TryGetValue(
                _address, out _connection)
                || !_connection.IsConnected)
            {
                _connection =
                    new StreamConnection(_credential, _host
                                                      , _port, _isControlRecord
                                                      , _isCallbackMode);

                // On a failed open nothing is stored in the registry and no channel is registered,
                // so the caller can try again.
                if (!_connection.Open())
                    return false;

                ConnectionRegistry.Connections[_address] = _connection;
            }
        }

        // Регистрация канала в очереди сообщений.
        if (_useMessageQueue)
        {
            _connection.AddReference();
        }
        else
        {
            // Registration happens outside the registry lock; a false result leaves the shared
            // connection in the registry without this channel.
            if (!_connection.RegisterChannel(
                Channel))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Снимает регистрацию канала и удаляет соединение из словаря,
    /// если его регистрации сняты.
    /// </summary>
    public void Disconnect()
    {
        // Return in case the connection was never made.
        if (_connection == null)
            return;

        // (1)
        if (_useMessageQueue)
        {
            // Clients with the message queue flag hold a reference instead of a subscription, so
            // they release the reference; the others stop receiving fragments.
            _connection.RemoveReference();
        }
        else
        {
            _connection.FrameReceived
                -= OnFrameReceived;
        }

        // (2)
        bool b = _connection.UnregisterChannel(Channel);

        // (2.1)
        if (!b)
        {
            // Короткий лок, так как многие активные потоки обрабатывают словарь.
            lock (ConnectionRegistry.SyncRoot)
            {
                // Only this client's own connection is removed; a newer connection stored under the
                // same address stays.
                StreamConnection stored;
                if (ConnectionRegistry.Connections.TryGetValue(_address, out stored)
                    && ReferenceEquals(stored, _connection))
                    ConnectionRegistry.Connections.Remove(_address);
            }
        }
    }

    /// <summary>
    /// Subscribes to the connection and blocks until it is terminated.
    /// </summary>
    /// <param name="b"></param>
    public void StartReceiving(Action<ByteDataChunk> b)
    {
        // The handler must be set before subscribing, because a fragment may arrive as soon as the
        // event is attached.
        _frameHandler = b;

        // We are waiting for calls from the connection this StreamClient is connected with.

        _connection.FrameReceived 
            += OnFrameReceived;

        // Blocks the calling thread without a timeout until the connection signals its end; frames
        // are delivered on the connection's side meanwhile.
        _connection.Terminated.WaitOne(-1);
    }
    #endregion

    #region private methods



    /// <summary>
    /// Frame rate of the channel.
    /// </summary>
    public Nullable<int> GetFrameRate()
    {
        if (Channel == null)
            return default(Nullable<int>);

        // Asks the shared connection for the frame rate of this client's own key.
        return _connection.GetFrameRate(Channel);
    }

    /// <summary>
    /// Internal responding on a chunk of data.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFrameReceived(
        object sender,
        FrameReceivedEventArgs2 e)
    {
        // Only BLSeries headers are considered.
        MideDor.DevCon.Aebell.Models.BL_Series.Aebell_BL_Series_Header header_BLSeries;
        // Fragments with another header type are logged and dropped, since their channel and
        // stream type cannot be read.
        if ((header_BLSeries = e.Header as Aebell_BL_Series_Header) == null)
        {
            ErrorLogger.LogError("{C91AF6FF-0CCD-48B6-A73C-8CCB3B5F98ED}");
            return;
        }

        StreamKey token_VT = new StreamKey(
            header_BLSeries.StreamType, header_BLSeries.ChannelIndex);

        // The connection is shared and raises every fragment for every channel; only fragments
        // whose type and channel match this client's key go on to assembly.
        if (token_VT.Equals(Channel))
        {
            // Pass the header and the data.
            ProcessChunk(e.Data,
                e.Header);
        }
    }

    /// <summary>
    /// Collects chunks into frames and passes each finished frame on.
    /// </summary>
    private void ProcessChunk(ByteDataChunk b, CustomHeaderBase c)
    {
        // The first chunk seen sets the current index, so the comparison below does not flush an
        // empty collector on start.
        if (!_currentFrameIndex.HasValue)
            _currentFrameIndex = c.FrameIndex;

        // A change of frame index marks the end of the previous frame: the collected chunks are
        // flushed and handed on, so a frame is delivered only when the first chunk of the next one
        // arrives, and the last frame waits until another index shows up.
        if (c.FrameIndex != _currentFrameIndex.Value)
        {
            _frame
                 = _frameCollector.Flush();

            // Next frame begins.
            _frameHandler(_frame);

            _currentFrameIndex = c.FrameIndex;
        }

        // The chunk is appended after any flush, so it opens the new frame instead of closing the
        // old one.
        _frameCollector.Append(b);
    }
    #endregion
}

public class FrameReceivedEventArgs2 : EventArgs
{
    public CustomHeaderBase Header;
    public ByteDataChunk Data;

    public FrameReceivedEventArgs2(
        CustomHeaderBase customHeader,
        ByteDataChunk dataChunk)
    {
        Header = customHeader;
        Data = dataChunk;
    }
}
