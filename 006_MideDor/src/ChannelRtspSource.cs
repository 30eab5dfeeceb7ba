using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

/// <summary>
/// Чтение потока RTSP с выбором канала устройства.
/// </summary>
internal class ChannelRtspSource : RtspStreamBase2
{
    // значение по умолчанию
    public const int RtspPort = 5445;
    
    // *** Конструктор ***

    /// <summary>
    /// .
    /// </summary>
    public ChannelRtspSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    /// <summary>
    /// Для основного потока используется сессия с поддержкой keep-alive
    /// </summary>
    protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings settings)
    {
        RtspConnectionBase request = subParams.StreamType == Gardalor.StreamTypes.Main
            ? new RtspKeepAliveSession(settings, tcpClientFactory, memoryManager)
            : base.CreateTcpTransport(settings);
        return request;
    }

    /// <summary>
    /// Данные транслируются через TCPInterleaved.
    /// Поэтому указываем данный тип
    /// </summary>
    /// <returns></returns>
    // No hook of the built base asks for the transport (its GetStreamType is the media kinds): the constructor's
    // ConnectionOrder = OnlyTCP sets it, so this is no override.
    protected NetworkStreamType GetNetworkStreamType()
    {
        return NetworkStreamType.TCPInterleaved;
    }

    /// <summary>
    /// Порт по умолчанию.
    /// </summary>
    protected override int GetTcpPort()
    {
        return RtspPort;
    }

    // *********************************************************
    // Connection URI - номера каналов на устройстве идут с 0
    protected override string GetMediaPath()
    {
        string format = (subParams.StreamType == Gardalor.StreamTypes.Main) ? "/Live/Channel={0}" : "/Stream1/Channel={0}";
        string path = string.Format(format, conParams.ChannelNum - 1);
        return path;
    }

}
