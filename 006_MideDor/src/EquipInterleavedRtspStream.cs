using System.Windows;
using Basic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Utils;
using Gardalor.RealTimeFrameProviding.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtp.Depacketizers.Mpeg4.Rfc3640;

using Gardalor.IpDevices;
using Gardalor.IpDevices.Cameras;
using Gardalor.IpDevices.Transport;
using Basic.Protocols.RtspRtp.Rtp;

using System.IO;

//////////////////////////////////////////////////
/// <summary>
/// Базовый класс, позволяющий создать RTSP-соединение и выполнять 
/// обработку передаваемого потока видеоданных.
/// </summary>
internal class EquipInterleavedRtspStream :
    RtspStreamBase
{
    #region .ctors

    public EquipInterleavedRtspStream(
		ConnectionParameters conParams,
		SubStreamParameters  subParams) :
            base(conParams, subParams)
	{
        // приоритет видов подключения к потоку
        this.ConnectionTypes =
            new System.Collections.Generic.List<ConnectionType>
                { ConnectionType.InterleavedTcpUnicast, ConnectionType.UdpUnicast }; // приоритетный список

	} // EquipInterleavedRtspStream

    #endregion .ctors

    #region rtsp func

    //////////////////////////////////////////////////
    /// <Summary>Возвращает медиапуть к потоку видео устройства Honeywell</Summary>
    /// <returns></returns>
    protected override string GetMediaPath()
    {
        switch (subParams.StreamFormat)
        {
            case VideoStreamFormats.MPEG4:
                return "/mpeg4";
            case VideoStreamFormats.H264:
                return "/h264";
            case VideoStreamFormats.MJPEG:
                return "/mjpeg";
            default:
                ErrorLogger.LogWarning(
                    "Используется поток по умолчанию по медиапути: \"../mpeg4\"");

                return "/mpeg4";
        }
    } // GetMediaPath

    protected override int GetRtspPort(ConnectionType connType)
    {
        return 554;
    } // GetRtspPort

    //////////////////////////////////////////////////
    /// <Summary>
    /// Метод, создающий rtsp-подключение по interleaved
    /// </Summary>
    /// <param name="callback"></param>
    /// <returns>ArchiveReaderBase</returns>
    protected override ArchiveReaderBase CreateInterleavedConnection(
        ArchiveRequestParameters callback)
    {
        ErrorLogger.LogWarning(
            "Подключение Honeywell EQUIP Series по interleaved. Функции тревожных входов и" +
            " детекции движения могут работать некорректно!");
        
        EquipRtspConnection connection =
            new EquipRtspConnection(callback, TcpClientFactory);

        return connection;
    } // CreateInterleavedConnection


    //////////////////////////////////////////////////
    /// <Summary>
    /// Метод, создающий стандартное rtsp-подключение
    /// </Summary>
    /// <param name="callback"></param>
    /// <returns>ArchiveReaderBase</returns>
    protected override ArchiveReaderBase CreateStandardConnection(
        ArchiveRequestParameters callback)
    {
        PlainRtspConnection connection =
            new PlainRtspConnection(callback, TcpClientFactory);

        return connection;
    } // CreateStandardConnection


    //////////////////////////////////////////////////
    /// <Summary>Создает сессию</Summary>
    /// <returns>RtspSession</returns>
    protected override RtspSession CreateConnection()
    {
        // 1. Interleaved-соединение (TCP)
        if (this.GetCurrentConnectionType() == ConnectionType.InterleavedTcpUnicast)
        {
            InterleavedRtspConnection interleavedConnection = 
                ComponentFactory.Create<InterleavedRtspConnection>( // Создание экземпляра interleaved-подключения
                    this.ConnectionContext);
            interleavedConnection.ConnectionParameters = this.conParams;            
                // делегат: передает изменение состояния подключения
            interleavedConnection.StatusChanged +=
                this.OnConnectionStatus;
                // делегат: передает результат подключения
            interleavedConnection.ConnectionCompleted +=
                this.OnConnectionResult;
            // возвращаем interleaved-подключение
            return interleavedConnection;
        } // if (...) {...}
        
        // 2. UDP-соединение
        if (this.GetCurrentConnectionType() ==
            ConnectionType.UdpUnicast)
        {
            RtpRtspConnection rtpConnection =
                ComponentFactory.Create<RtpRtspConnection>( // Создание экземпляра RTP-подключения
                    this.ConnectionContext);
            rtpConnection.ConnectionParameters = this.conParams;
                // делегат: передает изменение состояния подключения
            rtpConnection.StatusChanged +=
                this.OnConnectionStatus;
                // делегат: передает результат подключения
            rtpConnection.ConnectionCompleted +=
                this.OnConnectionResult;
            // возвращаем RTP-подключение
            return rtpConnection;
        } // if (...) {...}

        // 3. Другой метод()
        return base.CreateConnection();
    } // CreateConnection


    //////////////////////////////////////////////////
    /// <Summary>
    /// Обработчик изменения состояния подключения
    /// </Summary>
    public void OnConnectionStatus(
        object sender,
        ConnectionStatusEventArgs e)
    {   
        this.ReportStatus(0, e.Status);
    } // OnConnectionStatus


    //////////////////////////////////////////////////
    /// <summary>Обработчик результата подключения к устройству.</summary>
    /// <param name="sender">Отправитель события ответа.</param>
    /// <param name="e">Аргумнты события.</param>
    private void OnConnectionResult(object sender, ConnectionResultEventArgs e)
    {
        if (e.Succeeded)
        {
            this.OnConnectionEstablished(this.fullFrameRegions);
        }
        else
        {
            this.OnConnectionFailed();
        }
    } // OnConnectionResult

    // Набор областей, передаваемый при успешном подключении
    private readonly System.Windows.Rect[] fullFrameRegions =
        new System.Windows.Rect[]
        { 
            new System.Windows.Rect( // Инициализирует структуру Rect указанными значениями Location и Size
				new System.Windows.Point(0, 0),
				new System.Windows.Size(1, 1)
            )
        };
	#endregion rtsp func
} // class EquipInterleavedRtspStream : RtspStreamBase 
