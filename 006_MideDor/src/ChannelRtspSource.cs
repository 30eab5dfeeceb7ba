using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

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
        ConnectionTypes = new List<ConnectionType> { ConnectionType.TCPInterleaved };
    }

    /// <summary>
    /// Для основного потока используется сессия с поддержкой keep-alive
    /// </summary>
    protected override RtspRequest CreateFrameParser(ArchiveStreamSettings settings)
    {
        RtspRequest request = subParams.StreamType == StreamTypes.High
            ? new RtspKeepAliveSession(settings, DeviceConnector, ReferencedBytesFactory)
            : base.CreateFrameParser(settings);
        return request;
    }

    /// <summary>
    /// Данные транслируются через TCPInterleaved.
    /// Поэтому указываем данный тип
    /// </summary>
    /// <returns></returns>
    protected override NetworkStreamType GetNetworkStreamType()
    {
        return NetworkStreamType.TCPInterleaved;
    }

    /// <summary>
    /// Порт по умолчанию.
    /// </summary>
    protected override int GetDefaultPort()
    {
        return RtspPort;
    }

    // *********************************************************
    // Connection URI - номера каналов на устройстве идут с 0
    protected override string BuildUri_Path()
    {
        string format = (subParams.StreamType == StreamTypes.High) ? "/Live/Channel={0}" : "/Stream1/Channel={0}";
        string path = string.Format(format, conParams.ChannelNum - 1);
        return path;
    }

}
