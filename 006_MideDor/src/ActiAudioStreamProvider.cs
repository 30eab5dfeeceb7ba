/*
 * Sends sound frames to the camera over a TCP control connection. OpenStream must run first: it
 * opens the connection, sends a 128-byte login block and accepts the session only if a full
 * 128-byte reply comes back. PushSoundFrame adds incoming frames to a shared queue. PlaybackLoop
 * takes frames from that queue and writes two blocks for each frame: a fixed announcement, then
 * the fixed audio header followed by the frame bytes. ClearSources closes the client.
 */
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;

using Basic.Queues;

using System;
using System.Net.Sockets;
using System.Threading;

using MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.IO;
using System.Text;

public class ActiAudioStreamProvider : CameraStreamBase
{
    //Сервисная деятельность камеры
    private readonly CameraConfigReader _configReader;

    //Параметры настройки камеры
    private TcpClient _tcpClient;
    private NetworkStream _stream;
    /// <summary>
    /// Shared by the producer PushSoundFrame and the consumer PlaybackLoop, which run on separate
    /// callers; constructed with the argument 15.
    /// </summary>
    private readonly OutputSoundQueue _soundQueue = new OutputSoundQueue(15);

    //Массивы для описания звукового потока
    private readonly byte[] _authBuffer = new byte[128];
    /// <summary>
    /// Written unchanged ahead of every frame in PlaybackLoop.
    /// </summary>
    private readonly byte[] _frameAnnouncement = {
                                                               0x41, 0x43, 0x54, 0x69, 0x30, 0x00, 0x00, 0x00, 
                                                               0x00, 0x00, 0x00, 0x00
        																   };

    //Заголовок пакета, определяющего переход на мониторинг аудио
    private readonly byte[] _audioPacketHeader = {
                                                               0x41, 0x43, 0x54, 0x69, 0x37, 0x00, 0x00, 0x00, 
                                                               0x00, 0x10, 0x00, 0x00
        																 };

    public ActiAudioStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _configReader = new CameraConfigReader(conParams);
    }

    #region Реализация абстрактных методов(Общий алгоритм)

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        //Рассчитаем время на соединение
        SetServerAndPort(80);

        //получим порт подключения к сетевому интерфейсу камеры
        _tcpClient = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);

        // An externally defined mapping stored under key 6001 overrides the control port from the
        // camera configuration.
        var listeningPort = ConParams.ExternalNetworkPortStorage[6001].IsExternallyDefined
            ? ConParams.ExternalNetworkPortStorage[6001].PortValue
            : _configReader.GetControlPort();

        _tcpClient.Connect(ipAddress, listeningPort);
        // PlaybackLoop writes to this stream, so it must be set before PlaybackLoop starts.
        _stream = _tcpClient.GetStream();

        //Сформируем пакет авторизации
        var userNameBytes = Encoding.ASCII.GetBytes(credentials.UserName);
        var userPasswordBytes = Encoding.ASCII.GetBytes(credentials.Password);

        // Login block layout: user name from offset 0, password from offset 64, and byte 32 set
        // after the name is copied.
        Buffer.BlockCopy(userNameBytes, 0, _authBuffer, 0, userNameBytes.Length);
        Buffer.BlockCopy(userPasswordBytes, 0, _authBuffer, 64, userPasswordBytes.Length);
        _authBuffer[32] = 0x02; //Запрос к порту

        _stream.Write(_authBuffer, 0, _authBuffer.Length);

        //Считаем подтверждение от сервера
        // The reply may arrive over several reads; only a full 128-byte reply counts as success.
        var resultCode = 0;
        int readCount;
        // The request buffer is reused for the reply. For example, reads of 100 and then 28 bytes
        // give 128 and success, while 100 bytes followed by a zero-length read end the loop with
        // 100 and a failed open.
        while (resultCode < 128 && (readCount = _stream.Read(_authBuffer, resultCode, 128 - resultCode)) > 0)
            resultCode += readCount;
        return resultCode == _authBuffer.Length;
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Holds the 12-byte header followed by 4096 payload bytes. The header is copied once,
        // before the loop, because it does not change between frames.
        byte[] sendBuffer = new byte[_audioPacketHeader.Length + 4096];

        //Подготовим массив для отправки кадра на сервер
        Buffer.BlockCopy(_audioPacketHeader, 0, sendBuffer, 0, _audioPacketHeader.Length);

        while (!cancellationToken.IsCancellationRequested)
        {
            var tmpfr = _soundQueue.Dequeue();
            
            // When the queue yields nothing, the loop goes round again, so cancellation is checked
            // on every pass.
            if (tmpfr == null)
                continue;
            
            //Отправим серверу сообщение об отправке кадра
            _stream.Write(_frameAnnouncement, 0, _frameAnnouncement.Length);

            //Скопируем данные кадра, чтоби обойтись без 2-го вызова отправки
            Buffer.BlockCopy(tmpfr.UndecodedRefData.Buffer,
                             0,
                             sendBuffer,
                             _audioPacketHeader.Length,
                             tmpfr.UndecodedRefData.Buffer.Length);

            // Отправим данные на сервер
            _stream.Write(sendBuffer, 0, sendBuffer.Length);
        }
    }

    protected override void PushSoundFrame(RawSoundFrame tmpFrame)
    {
        // Only queues the frame; the network write happens later in PlaybackLoop.
        _soundQueue.Enqueue(tmpFrame);
    }

    #endregion

    #region Подготовка провайдера

    protected override void ClearSources()
    {
        _tcpClient.CloseSafely();
        // Clearing the field makes the next OpenStream build a new client.
        _tcpClient = null;
    }

    #endregion
}
