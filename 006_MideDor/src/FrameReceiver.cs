using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;
using System;
using System.Net;
using Gardalor;
using MideDor.DevCon.Aebell.Models.BL_Series;

/// <summary>
/// Получает кадры потока с сервера.
/// </summary>
public class FrameReceiver
{
    /// <summary>
    /// Размер буфера для клиента сервера
    /// </summary>
    private const int BufferSize = 20480;

    /// <summary>
    /// Данные авторизации
    /// </summary>
    private readonly NetworkCredential _credential;

    /// <summary>
    /// Адрес сервера
    /// </summary>
    private readonly string _address;

    /// <summary>
    /// Порт сервера
    /// </summary>
    private readonly int _port;

    /// <summary>
    /// Строка идентификатора подключения
    /// </summary>
    private readonly string _connectionKey;

    /// <summary>
    /// Индекс канала для передачи
    /// </summary>
    private readonly int _channelIndex;

    /// <summary>
    /// Тип потока для передачи
    /// </summary>
    private StreamTypes _streamType;

    /// <summary>
    /// Подключение к серверу
    /// </summary>
    private StreamConnection _connection;

    /// <summary>
    /// Пара индекса канала и типа потока
    /// </summary>
    private StreamKey2 _streamKey;

    /// <summary>
    /// <see cref="byte"/>  сообщение пришедшее от сервера
    /// </summary>
    private Action<ByteDataChunk> _frameHandler;

    /// <summary>
    /// Сборщик кадров из фрагментов
    /// </summary>
    private readonly FrameAssembler _frameAssembler = new FrameAssembler(10);

    /// <summary>
    /// Признак передачи аудио потока
    /// </summary>
    private bool _retranslateAudio;

    /// <summary>
    /// True, нужны ли данные для начальной повторной передачи сервером
    /// </summary>
    private bool _sendStartRetranslate;

    /// <summary>
    /// Индекс текущего кадра
    /// </summary>
    private uint? _currentFrameIndex;

    /// <summary>
    /// Кадр полный
    /// </summary>
    private ByteDataChunk _currentFrame;

    /// <summary>
    /// Начальный конструктор
    /// </summary>
    /// <param name="authorizationInfo">Данные авторизации</param>
    /// <param name="address">Адрес сервера</param>
    /// <param name="port">Порт сервера</param>
    /// <param name="streamType">Тип потока для передачи</param>
    /// <param name="retranslateAudio">Признак передачи аудио потока</param>
    /// <param name="channelIndex">Индекс канала для передачи</param>
    /// <param name="doSendStartRetranslate">True, нужны ли данные для начальной повторной передачи сервером</param>
    public FrameReceiver(NetworkCredential authorizationInfo, string address, int port, StreamTypes streamType, bool retranslateAudio, int channelIndex = 0, bool doSendStartRetranslate = false)
    {
        _retranslateAudio = retranslateAudio;
        _address = address;
        _port = port;
        _credential = authorizationInfo;
        _channelIndex = channelIndex;
        // Address, port, credentials and audio setting form the key, so receivers with other
        // credentials or audio settings get their own cached connection for that server.
        _connectionKey = $"{_address}:{_port}:{_credential?.Domain}:{_credential?.UserName}:{_credential?.Password}:{_retranslateAudio}";
        _streamType = streamType;
        _streamKey = new StreamKey2(_streamType, _channelIndex);
        _sendStartRetranslate = doSendStartRetranslate;
    }

    /// <summary>
    /// Подключается к серверу
    /// </summary>
    /// <returns>
    ///   <c>True</c>, если подключение прошло успешно, иначе <c>False</c>
    /// </returns>
    public bool Connect()
    {
        // The lookup, connect and add run under one lock so two receivers cannot both open and
        // register a connection for the same key.
        lock (ConnectionCache.SyncRoot)
        {
            if (ConnectionCache.Connections.ContainsKey(_connectionKey))
            {
                _connection = ConnectionCache.Connections[_connectionKey];
            }
            else
            {
                _connection = new StreamConnection(_credential, _address, _port, _retranslateAudio, _sendStartRetranslate);
                // A failed connection is never added to the cache, so a later call tries to
                // connect again.
                if (!_connection.Connect())
                {
                    return false;
                }
                ConnectionCache.Connections.Add(_connectionKey, _connection);
            }
        }

        // Registration runs outside the lock; if it fails, the connection stays cached, including
        // one this call just opened.
        if (!_connection.AddStream(_streamKey))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Отключается от сервера
    /// </summary>
    public void Disconnect()
    {
        if (_connection != null)
        {
            // Unsubscribing first keeps fragments from reaching this receiver once its stream is
            // removed.
            _connection.DataReceived -= OnDataReceived;
            var remainingUsers = _connection.RemoveStream(_streamKey);
            // A false result drops the shared connection from the cache, so the next Connect for
            // this server opens a new one.
            if (!remainingUsers)
            {
                lock (ConnectionCache.SyncRoot)
                {
                    ConnectionCache.Connections.Remove(_connectionKey);
                }
            }
        }
    }

    /// <summary>
    /// Передает байт данных пришедших с сервера
    /// </summary>
    /// <param name="handleWithByteData">Делегат, делегат, метод обработки байта данных, полученных с сервера</param>
    public void StartReceiving(Action<ByteDataChunk> handleWithByteData)
    {
        _frameHandler = handleWithByteData;

        // Must follow a successful Connect, because _connection is null until then. The wait below
        // has no timeout and blocks the caller until the connection signals.
        _connection.DataReceived += OnDataReceived;
        _connection.ConnectedSignal.WaitOne(-1);
    }

    /// <summary>
    /// Возвращает частоту кадров потока
    /// </summary>
    /// <returns>
    /// Частота кадров.
    /// </returns>
    public int? GetFrameRate()
    {
        // The key is always set in the constructor, so in practice this returns the connection's
        // rate for this receiver's stream.
        if (_streamKey == null)
        {
            return null;
        }

        return (_connection.GetFrameRate(_streamKey));
    }

    /// <summary>
    /// Метод для передачи потока, вызывается событием
    /// </summary>
    /// <param name="sender">Ссылка на объект, который вызвал событие</param>
    /// <param name="elisionEcentType">Данные события</param>
    private void OnDataReceived(object sender, DataReceivedEventArgs elisionEcentType)
    {
        // Headers of any other type are logged and dropped instead of throwing.
        var header = elisionEcentType.Header as Aebell_BL_Series_Header;

        if (header == null)
        {
            ErrorLogger.Log("{C91AF6FF-0CCD-48B6-A73C-8CCB3B5F98ED}");
            return;
        }

        var streamEntry = new StreamKey2(header.StreamType, header.ChannelIndex);
        // The connection is shared, so every subscriber sees every fragment and must drop those
        // for other channels or stream types.
        if (!streamEntry.Equals(_streamKey))
        {
            return;
        }

        ProcessChunk(elisionEcentType.Data, elisionEcentType.Header);
    }

    /// <summary>
    /// Получает сообщение пришедшие от сервера, дополняет фрагменты до полного кадра или nal unit, отправляет его клиенту
    /// </summary>
    /// <param name="dataChunk">Байт данных полученных с сервера</param>
    /// <param name="tcsHeader">Поддерживаемый заголовок сообщения</param>
    private void ProcessChunk(ByteDataChunk dataChunk, CustomHeaderBase tcsHeader)
    {
        // The first fragment received sets the current frame index, so nothing is emitted until a
        // later frame begins.
        if (!_currentFrameIndex.HasValue)
        {
            _currentFrameIndex = tcsHeader.FrameIndex;
        }

        // A frame is treated as complete only when a fragment with a different index arrives. For
        // example, fragments 7,7,7,8 emit frame 7 when the first 8 arrives, and the last frame is
        // never emitted.
        if (tcsHeader.FrameIndex != _currentFrameIndex.Value)
        {
            _currentFrame = _frameAssembler.GetFrame();
            _frameHandler(_currentFrame);
            _currentFrameIndex = tcsHeader.FrameIndex;
        }

        _frameAssembler.AddChunk(dataChunk);
    }
}
