using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

/// <summary>
/// <para>Доступ к "селекторам", применяемым для фильтра, для отображения в группах и для отправки команд IP-устветв,</para> 
/// <para>к "селекторам", селекторам параметрами, меняемыми в рантайме, к идентификатору группы</para>
/// </summary>
public interface IChannelConfig
{
    /// <summary>
    /// Channel parameters shared by filtering, grouping and IP device commands.
    /// </summary>
    IServerInfo ServerInfo { get; }
    IChannelRuntimeSettings RuntimeSettings { get; }

    /// <summary>
    /// Write-only; the group id is read through ServerInfo.GroupId.
    /// </summary>
    Guid GroupId { set; }

    /// <summary>
    /// Together with Ip this forms IpWithChannelNum; IPv6 addresses are converted to URL form.
    /// </summary>
    int ChannelNum { get; set; }
    bool IsMultiChannelServer { get; set; }
    bool IsExternallyAvailable { get; set; } //реальная внешняя доступность сервера и настроек
    string Ip { get; set; }
    string IpWithChannelNum { get; } //ServerIp:ChNum, т.к. ipUtils.IpV6ToUrlString для IpV6
    string Login { get; set; }
    string Password { get; set; }
    OnvifSettings OnvifSettings { get; set; }
    bool? IsEnabled { get; set; }
    bool? IsProxyActive { get; set; }
    bool? IsUseAlternativeDecoder { get; set; }
    bool? IsUseDXVA { get; set; } //Direct3D
    bool? IsSecureConnectionEnabled { get; set; }
    Dictionary<int, ExternalNetworkPortInfo> ExternalNetworkPorts { get; set; }

    /// <summary>
    /// The connection parameters carry no channel id.
    /// </summary>
    ConnectionParameters ExtractConnectionParameters(); //конфигурация селекторов, но без Guid
    SubStreamParameters[] ExtractSubStreamParameters();
    /// <summary>
    /// Each count method returns the number of channels with that option on, for mixed-state
    /// display.
    /// </summary>
    int GetCountOfChannelsWithAltDecoderIsActive();
    int GetCountOfChannelsWithDxvaIsActive();
    int GetCountOfChannelsWithProxyIsActive();
}
