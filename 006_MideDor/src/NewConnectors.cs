using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Queues;
using Basic.Utils.Network;

/// <summary>
/// Фрейм с меткой времени
/// </summary>
public class TimedFrame
{
    /// <summary>
    /// Capture time in archive mode, receipt time in UTC for live streams.
    /// </summary>
    public readonly DateTime Timestamp;

    public readonly IReferencedBytes Bytes;

    public TimedFrame( DateTime timestamp, IReferencedBytes bytes )
    {
        Timestamp = timestamp;
        Bytes = bytes;
    }
}

/// <summary>
/// Считыватель HTTP-потока с камеры Pinetron
/// </summary>
public class StreamReceiver
{
    #region КОНСТАНТЫ

    // длина начального заголовка потока
    private const int PRIMARY_HEADER_LENGTH = 1144;
    // размер стека потока опроса
    private const int THREAD_STACK_SIZE = 102400;
    // время ожидания завершения потока опроса
    private const int TIMEOUT_MILLIS = 5000;
    // максимальная пауза при воспроизведении архива
    private const int THREAD_SLEEP_TIME = 1000;

    #endregion

    #region ПОЛЯ

    // клиент HTTP
    private HttpWebRequest _webRequest;
    // ответ HTTP-сервера
    private HttpWebResponse _webResponse;
    private Stream _stream;
    private Thread _pollingThread;
    // True - происходит проигрывание архива
    private bool _archiveMode;

    // признак остановки получения данных
    public volatile bool Stopped = false;
    private bool _isInitialized = false;

    // время предыдущего архивного фрейма
    private DateTime? _startTime;
    // фактор ускорения проигрывания архивных записей
    private double _Speed;
    private IBytesMemoryManager _byteMemoryManager;
    private int _timeBegin = Environment.TickCount;

    // получатели фреймов
    private Dictionary<Guid, ChannelSubscription> _streamReceivers = new Dictionary<Guid, ChannelSubscription>();

    #endregion

    #region ИНТЕРФЕЙСНЫЕ МЕТОДЫ

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="byteMemoryManager">Объект, обеспечивающий выделение памяти под входной видеопоток. При получении сообщения от камеры должна быть выделена память, в которую камера запишет сообщение</param>
    /// <param name="archiveMode">True - происходит проигрывание архива</param>
    /// <param name="speed">Скорость воспроизведения архива</param>
    public StreamReceiver( IBytesMemoryManager byteMemoryManager, bool archiveMode, double speed )
    {
        _byteMemoryManager = byteMemoryManager;
        _archiveMode = archiveMode;
        _Speed = speed;
    }

    /**************************************************************
    * Добавить получателя фреймов с камеры                        *
    * id              : ID подпотока, который будет использовать  *
    * 					 данный объект-получатель                 *
    * channel         : Номер канала                              *
    * requestQueue    : Очередь объектов-получателей данных       *
    **************************************************************/
    public void Subscribe( Guid id, int channel, DataQueue<TimedFrame> requestQueue )
    {
        lock ( _streamReceivers )
        {
            // Connect must succeed before subscribing. Dictionary.Add throws if the id is already
            // subscribed.
            if ( !_isInitialized )
            {
                throw new SubStreamException( "PinetronDataReceiver не проинициализирован" );
            }

            ChannelSubscription receiver = new ChannelSubscription( channel, requestQueue );
            _streamReceivers.Add( id, receiver );
            // This does nothing if the polling thread is already running.
            StartPollingThread();
        }
    }

    /// <summary>
    /// Удалить получателя фреймов с камеры
    /// </summary>
    public void UnsetFrameReceiver( Guid id )
    {
        lock ( _streamReceivers )
        {
            _streamReceivers.Remove( id );

            // Removing the last subscriber stops polling and closes the connection. Removing an
            // unknown id changes nothing. The thread is stopped outside the lock, which it takes to
            // hand on each frame.
            if ( _streamReceivers.Count != 0 )
            {
                return;
            }
        }
        StopPollingThread();
    }

    /// <summary>
    /// Инициализация видеопотока, отправка запроса по HTTP парсинг запроса
    /// </summary>
    public bool Connect( string url, NetworkCredential credentials, int readWriteTimeout )
    {
        try
        {
            lock ( this )
            {
                // A receiver shared by several streams connects only once; later callers reuse the
                // open stream.
                if ( _isInitialized )
                {
                    return true;
                }

                _webRequest = (HttpWebRequest)WebRequest.Create( url );
                _webRequest.Method = "GET";
                _webRequest.UserAgent = QueryStringBuilder.DefaultUserAgent;
                _webRequest.Timeout = readWriteTimeout;
                _webRequest.ReadWriteTimeout = readWriteTimeout;

                if ( QueryStringBuilder.ShouldBypassProxy() )
                {
                    _webRequest.Proxy = null;
                }

                // Digest credentials are registered only when a login or password is given. They
                // are keyed to the scheme, host and port, so they apply to any path on that host.
                if ( !string.IsNullOrEmpty( credentials.UserName ) || !string.IsNullOrEmpty( credentials.Password ) )
                {
                    Uri uri = new Uri( url );
                    CredentialCache cache = new CredentialCache();
                    cache.Add( new Uri( uri.GetLeftPart( UriPartial.Authority ) ), "Digest", credentials );
                    _webRequest.Credentials = cache;
                }

                Logger.Write( "Установка HTTP-соединения с хостом. GET-запрос: " + url );

                _webResponse = (HttpWebResponse)_webRequest.GetResponse();
                _stream = _webResponse.GetResponseStream();
                // читаем начальный заголовок потока - отрезаем заголовок
                byte[] bbb = new byte[PRIMARY_HEADER_LENGTH];
                int num = 0;
                int read;
                while ( ( num < PRIMARY_HEADER_LENGTH ) && ( ( read = _stream.Read( bbb, num, PRIMARY_HEADER_LENGTH - num ) ) > 0 ) )
                {
                    num += read;
                }
                // If the stream ends before the whole header, the receiver stays uninitialized and
                // Connect returns false. Null credentials or HTTP errors end in the catch and also
                // return false.
                if ( num < PRIMARY_HEADER_LENGTH )
                {
                    _webResponse.Close();
                    return false;
                }

                _isInitialized = true;

                return true;
            }
        }
        catch ( Exception e )
        {
            Logger.Write( e.Message );
            if ( _webResponse != null )
            {
                _webResponse.Close();
            }
            return false;
        }
    }

    /// <summary>
    /// Запуск потока опроса видеопотока
    /// </summary>
    private void StartPollingThread()
    {
        if ( ( _pollingThread != null ) && _pollingThread.IsAlive )
        {
            return;
        }

        _pollingThread = new Thread( new ThreadStart( PollingFrames ), THREAD_STACK_SIZE );
        _pollingThread.Name = "PinetronDataReceiver";
        _pollingThread.IsBackground = true;
        _pollingThread.Start();
    }

    /// <summary>
    /// Остановка потока опроса видеопотока
    /// </summary>
    private void StopPollingThread()
    {
        Stopped = true;

        if ( _pollingThread == null )
        {
            return;
        }

        // Closing the response unblocks a Read waiting on the stream, so the thread can end within
        // the 5 s join.
        if ( _webResponse != null )
        {
            _webResponse.Close();
        }

        ThreadHelper.Interrupt( _pollingThread );
        _pollingThread.Join( TIMEOUT_MILLIS );
        _pollingThread = null;
    }

    #endregion

    #region МЕТОДЫ

    /// <summary>
    /// Поток чтения данных с камеры
    /// </summary>
    private void PollingFrames()
    {
        try
        {
            StreamPacketParser stream = new StreamPacketParser( _stream, FrameReceived );
            stream.Parse();
        }
        catch ( ThreadAbortException ) 
        { 
        }
        catch ( Exception exc )
        {
            Logger.Write( exc.Message );
        }

        // Whether the stream ended, failed or was aborted, the receiver is marked unconnected and
        // every stream using it is told to stop.
        _isInitialized = false;
        // The handler is copied to a local so an unsubscribe between the check and the call cannot
        // leave it null.
        EventHandler h = ConnectionLost;
        if ( h != null )
        {
            h( this, new EventArgs() );
        }
    }

    private void FrameReceived( ByteDataChunk chunk, int channel, DateTime time )
    {
        // Null or empty chunks are skipped before delivery and pacing.
        if ( ( chunk == null ) || ( chunk.Length == 0 ) )
        {
            return;
        }

        // раздаём фрейм получателям
        lock ( _streamReceivers )
        {
            foreach ( ChannelSubscription receiver in _streamReceivers.Values )
            {
                if ( receiver.ChannelNum == channel )
                {
                    // Archive frames keep the camera's capture time, while live frames are stamped
                    // with the current UTC time on receipt. Each matching subscriber gets its own
                    // IReferencedBytes object.
                    receiver.Queue.Enqueue( new TimedFrame( _archiveMode ? time : DateTime.UtcNow, _byteMemoryManager.CreateReferencedBytesFrom( chunk.Buffer, chunk.BeginOffset, chunk.Length ) ) );
                }
            }
        }

        // синхронизация доставки данных в архиве
        if ( _archiveMode )
        {
            // The first archive frame only sets the reference time and is delivered without a
            // pause.
            if ( !_startTime.HasValue )
            {
                _startTime = time;
                return;
            }

            // вычисляем правильный интервал для паузы в зависимости от скорости
            double lag = Math.Abs( ( time - _startTime.Value ).TotalMilliseconds ) / _Speed;
            _startTime = time;

            int newTickCount = Environment.TickCount;
            int elapsed = Math.Abs( newTickCount - _timeBegin );

            int delay = ( int )( lag - elapsed );
            if ( delay > 0 )
            {
                // One pause never exceeds 1 s, so a long gap in the recording cannot stall
                // delivery.
                if ( delay > THREAD_SLEEP_TIME )
                {
                    delay = THREAD_SLEEP_TIME;
                }

                // The sleep runs on the polling thread outside the subscriber lock, so it slows
                // reading from the stream while subscribers can still be added or removed.
                ThreadHelper.Sleep( delay );
            }

            _timeBegin = Environment.TickCount;
        }
    }

    /// <summary>
    /// Класс для хранения информации о подписке на канал
    /// </summary>
    private class ChannelSubscription
    {
        #region ПОЛЯ

        /// <summary>
        /// Номер канала видеонаблюдения
        /// </summary>
        public readonly int ChannelNum;

        /// <summary>
        /// Очередь, получающая данные
        /// </summary>
        public readonly DataQueue<TimedFrame> Queue;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="channel">Номер подпотока</param>
        /// <param name="queue">Очередь</param>
        public ChannelSubscription( int channel, DataQueue<TimedFrame> queue )
        {
            ChannelNum = channel;
            Queue = queue;
        }
    }

    #region СОБЫТИЯ

    /// <summary>
    /// Уведомление об обрыве соединения с камерой
    /// </summary>
    public event EventHandler ConnectionLost;

    #endregion

    #endregion
}

/// <summary>
/// Базовый класс для получения HTTP-потока с камер Pinetron
/// </summary>
public abstract class CameraStreamBase : FrameProviderBase9
{
    #region КОНСТАНТЫ

    // размер очереди полученных фреймов
    private const int REQUEST_QUEUE_SIZE = 32;
    // таймаут ожидания фрейма в очереди
    private const int DEQUEUE_TIMEOUT = 100;

    #endregion

    #region ПОЛЯ

    protected int timeoutMilliseconds;

    private FrameAssembler3 _parser = null;

    // номер канала камеры
    private int _channel;

    // признак остановки получения данных
    private bool _stopFlag;

    // получатель потока данных с камеры
    private StreamReceiver _streamReceiver = null;

    // время текущего фрейма
    private DateTime _current;

    private double _timeout;

    private Guid _reference = Guid.NewGuid();

    private readonly IFrameContext _frameContext = new H264VideoCodec(false);

    /// <summary>
    /// Holds at most 32 frames between the polling thread and ProcessFrames.
    /// </summary>
    private DataQueue<TimedFrame> _requestQueue = new DataQueue<TimedFrame>( REQUEST_QUEUE_SIZE, false, false );

    #endregion

    #region ИНТЕРФЕЙСНЫЕ МЕТОДЫ

    /// <summary>
    /// Конструктор живого потока
    /// </summary>
    /// <param name="conParams">Интерфейс подключения</param>
    /// <param name="subParams">Параметры подпотока</param>
    public CameraStreamBase( ConnectionParameters conParams, SubStreamParameters subParams )
        : base( conParams, subParams )
    {
        Initialize( conParams );
    }

    /// <summary>
    /// Конструктор архивного потока
    /// </summary>
    /// <param name="conParams">Интерфейс подключения</param>
    /// <param name="subParams">Параметры подпотока</param>
    public CameraStreamBase( ConnectionParameters conParams, ArchiveSubStreamParameters subParams )
        : base( conParams, subParams )
    {
        // For archive streams this field holds the playback speed passed to StreamReceiver.
        _timeout = subParams.Speed;
        Initialize( conParams );
    }

    private void Initialize( ConnectionParameters conParams )
    {
        _channel = conParams.ChannelNum;
        // NB! Номер канала ( начиная с 1 ) приходит к нам через интерфейс, значит преобразуем в битовую маску
        if ( conParams.IsMultiChannelServer )
        {
            // The interface numbers channels from 1, but the bit index starts at 0. Values below 1
            // are clamped to bit 0.
            _channel--;
            if ( _channel < 0 )
            {
                _channel = 0;
            }
        }

        // таймаут чтения данных с устройства ( в милисекундах )
        timeoutMilliseconds = 15000;            
        // The read timeout is 15000 ms, tripled to 45000 ms for real-time streams.
        if ( IsRealTimeStreamRequested() )
        {
            timeoutMilliseconds *= 3;
        }
    }

    /// <summary>
    /// Передача собранного фрейма с временем, полученным с камеры
    /// </summary>
    /// <param name="frame">Фрейм с камеры</param>
    protected virtual void ApplyTimestamp( RawVideoFrame frame )
    {
        //подменяю родное время на время из фрейма
        frame.TimeStamp = _current;
        // The assembled frame replaces its own time with the time from TimedFrame (capture time in
        // archive mode, receipt time live) before it is passed on.
        base.RaiseFrameReceived( frame );
    }

    #endregion

    #region МЕТОДЫ

    private void OnConnectionLost( object sender, EventArgs e )
    {
        _stopFlag = true;
    }

    protected void MarkStopRequested()
    {
        _stopFlag = true;
    }

    private int GetChannelsCount()
    {
        int result = -1;

        try
        {
            string url = string.Format( "http://{0}/info.cgi", conParams.Address );
            string[] lines = HttpHelper3.GetHtmlContent( CameraCredentials, url );
            if ( ( lines != null ) && ( lines.Length > 0 ) )
            {
                for ( int i = 0; i < lines.Length; i++ )
                {
                    if ( lines[ i ].Contains( "CameraCount" ) )
                    {
                        // Only the first line containing CameraCount is used. If int.TryParse
                        // fails, it sets result to 0.
                        int.TryParse( ConfigParser.ExtractValue( lines[ i ], ":", new char[] { ' ' }, new char[] { ' ' } ), out result );
                        break;
                    }
                }
            }
        }
        catch ( Exception exc )
        {
            Logger.Write( "Не удалось определить количество каналов. " + exc.Message );
        }

        return result;
    }

    private static readonly Dictionary<string, Tuple<object, int>> _Sync = new Dictionary<string, Tuple<object, int>>();

    private static readonly Dictionary<string, StreamReceiver> _Receivers = new Dictionary<string, StreamReceiver>();

    protected override bool TryConnect()
    {
        // ключ получателя потока данных ( живой поток устройства используется совместно )
        string id;
        if ( _archiveMode )
        {
            id = Guid.NewGuid().ToString();
        }
        else
        {
            // Live streams of the same host, port and path share one receiver and one HTTP
            // connection. Archive streams get a fresh key, so each has its own connection and
            // pacing.
            id = Host + Port + Path;
        }

        // получаем количество каналов для данной камеры
        int channelsCount;
        object deviceLock;

        lock ( _Sync )
        {
            Tuple<object, int> tpl;
            if ( !_Sync.TryGetValue( Host + Port, out tpl ) || ( tpl == null ) )
            {
                channelsCount = -1;
                tpl = new Tuple<object, int>( new object(), channelsCount );
                _Sync[ Host + Port ] = tpl;
            }
            deviceLock = tpl.Item1;
        }

        // Channel-count queries to one device run one at a time under that device's lock object.
        // Different devices do not block each other.
        lock ( deviceLock )
        {
            channelsCount = GetChannelsCount();
            lock ( _Sync )
            {
                if ( ( channelsCount > 0 ) && !_Sync.ContainsKey( Host + Port ) )
                {
                    _Sync.Add( Host + Port, new Tuple<object, int>( new object(), channelsCount ) );
                }
            }
        }

        // A failed or unparsable info.cgi answer gives -1 or 0, and then no connection is
        // attempted.
        if ( channelsCount <= 0 )
        {
            return false;
        }

        int channelBitmask = 0;
        // Live mode asks for every channel, so four channels give mask 0xF ("Channel=F"). Archive
        // mode asks only for this camera's channel, so _channel 2 gives 1<<2 = 4 ("Channel=4").
        if ( !_archiveMode )
        {
            // Собираем битмаск всех каналов, которые есть
            for ( int i = 0; i < channelsCount; i++ )
            {
                channelBitmask |= ( 1 << i );
            }
        }
        else
        {
            // Передаем битмаск, с номером именно канала нашей камеры
            channelBitmask |= ( 1 << _channel );
        }

        // строка запроса, выполняемого по протоколу HTTP
        ContentBase = string.Format( "http://{0}:{1}{2}",
            Host,
            Port,
            Path + "Channel=" + channelBitmask.ToString( "X" ) );

        lock ( _Receivers )
        {
            // An already assigned receiver is kept. Otherwise the one registered under this key is
            // reused, or a new one is created and registered.
            if ( ( _streamReceiver == null ) && !_Receivers.TryGetValue( id, out _streamReceiver ) )                
            {
                _streamReceiver = new StreamReceiver(
                    ReferencedBytes,
                    _archiveMode,
                    _timeout );
                _Receivers.Add( id, _streamReceiver );
            }

            _streamReceiver.ConnectionLost += OnConnectionLost;
        }

        // The flag is cleared before connecting so ProcessFrames can run after a previous stop.
        _stopFlag = false;
        if ( !_streamReceiver.Connect( ContentBase, CameraCredentials, timeoutMilliseconds ) )
        {
            return false;
        }

        _streamReceiver.Subscribe( _reference, _channel, _requestQueue );

        return true;
    }

    protected override void Disconnect()
    {
        _stopFlag = true;
        lock ( _Receivers )
        {
            if ( _streamReceiver != null )
            {
                _streamReceiver.UnsetFrameReceiver( _reference );
                _streamReceiver.ConnectionLost -= OnConnectionLost;

                string id = null;
                foreach ( KeyValuePair<string, StreamReceiver> kvp in _Receivers )
                {
                    // The receiver is dropped from the shared map only after its polling has been
                    // stopped, so remaining subscribers keep using it.
                    if ( kvp.Value == _streamReceiver && _streamReceiver.Stopped )
                    {
                        id = kvp.Key;
                        break;
                    }
                }

                if ( !string.IsNullOrEmpty( id ) )
                {
                    _Receivers.Remove( id );
                }

                _streamReceiver = null;
            }
        }
    }

    protected override void ProcessFrames()
    {
        _parser = new FrameAssembler3( ReferencedBytes );
        _parser.FrameReceived += ApplyTimestamp;

        while ( !_stopFlag )
        {
            // The 100 ms wait makes the loop recheck _stopFlag regularly even when no frames
            // arrive.
            TimedFrame so = _requestQueue.Dequeue( DEQUEUE_TIMEOUT );

            if ( so != null )
            {
                // This must be set before parsing, because ApplyTimestamp stamps assembled frames
                // with it.
                _current = so.Timestamp;

                // The frame's bytes are disposed once they have been handed to the assembler.
                using ( IReferencedBytes bytes = so.Bytes )
                {
                    _parser.Submit( bytes.Buffer, bytes.Offset, bytes.Length, true, _frameContext );                    
                }
            }
        }
    }

    #endregion
}

public class CameraStream2 : CameraStreamBase
{
    public CameraStream2( ConnectionParameters conParams, SubStreamParameters subParams )
        : base( conParams, subParams )
    {
        Host = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Host, conParams.Address );
        // The port defaults to 7000 when the address has none. int.Parse throws on a non-numeric
        // port.
        Port = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "7000" ) );
        // The trailing "?" lets TryConnect append "Channel=" directly.
        Path = "/monitor.cgi?";            
    }

    public static void SetCameraSettings( ConnectionParameters conParams, SubStreamParameters subParams )
    {
        NetworkCredential credentials = new NetworkCredential( conParams.Login, conParams.Password );
        string host = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Host, conParams.Address );
        int port = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "80" ) );
    }
}
