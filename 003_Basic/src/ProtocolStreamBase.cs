/*
 * Opens an RTSP play session by reading the lowercased additional-parameters string as a query
 * string, trying each transport in priority order until one connects, and remembering which
 * transport won. The additional parameters set keep-alive flags, the RTP block size and the
 * transport order. TryOpenConnection must run before CreateMediaTransport and CreateFrameSource,
 * because both read the recorded connection type: UDP gets an RTP reader and extra session streams
 * taken from the UDP client, and every other type gets a TCP reader.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RawMediaProcessing.H264;
using Gardalor.RawMediaProcessing.H265;
using Gardalor.Service.Manager;
using Basic.Data;
using Basic.Event;
using Basic.Exceptions;
using Basic.Log;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Timing;
using System.Web;
using Macroscop;
using UPnP.UPnPDeviceIdentifying;

public abstract class RtspConnectionBase : RtspStreamProviderBase
{
    private ConnectionType connectionType;

    protected ConnectionType ConnectionType
    {
        get { return this.connectionType; }
    }

    /// <summary>
    /// Default order used when the additional parameters give no usable connectionorder, or when
    /// HTTP conversion is enabled.
    /// </summary>
    protected IEnumerable<ConnectionType> PriorityConnectionTypes = new List<ConnectionType>
        {
            ConnectionType.Tcp, ConnectionType.Http, ConnectionType.Udp
        };

    /// <summary>
    /// When true, a connectionorder from the additional parameters is ignored and the current
    /// priority list is kept.
    /// </summary>
    protected bool HttpConversionEnabled;

    protected RtspConnectionBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Returns false only when every transport in the priority list fails to open; a missing host
    /// or media path throws before any attempt is made.
    /// </summary>
    protected override bool TryOpenConnection()
    {
        var additionalParams = this.subParams.AdditionalParams;
        if (additionalParams != null)
        {
            // Lowercasing here is why the query keys and the connectionorder pattern are matched
            // in lower case further on.
            additionalParams = additionalParams.ToLowerInvariant();
            RtspOptionsParsing(additionalParams);
        }
        this.ConnectionSettings.RtspOverTcpPriority = this.GetRtspOverTcpPriority();
        this.ConnectionSettings.RemoteHost = this.IpForPlay;
        if (string.IsNullOrEmpty(this.ConnectionSettings.RemoteHost))
            throw new ConnectionException("Отсутствует IP-адрес для подключения");
        this.ConnectionSettings.RtspMediaPath = this.GetRtspMediaPath();
        if (this.ConnectionSettings.RtspMediaPath == null)
            throw new ConnectionException("Отсутствует RTSP медиапуть для подключения");

        // A null parameters string yields an empty list, so the default order stays in force.
        var priorityConnectionTypes = ConnectionAttemptsPriorities(additionalParams);
        if (!this.HttpConversionEnabled && priorityConnectionTypes.Any())
            this.PriorityConnectionTypes = priorityConnectionTypes;

        bool res = false;
        // Each attempt rebuilds the port and the connection object for that transport, so a failed
        // attempt leaves nothing behind for the next one.
        foreach (var transportType in this.PriorityConnectionTypes)
        {
            this.SetPlaySessionConnectionParams(transportType);
            res = this.Connection.Open();
            if (res)
            {
                this.Channels = this.GetConnectionSpecString(this.Connection.SessionId);
                this.connectionType = transportType;
                break;
            }
        }
        return res;
    }

    private void RtspOptionsParsing(string options)
    {
        RtpMediaBlockSizeParsing(options);
        var paramsCollection = HttpUtility.ParseQueryString(options);
        // Order matters: the catch-all flag is applied first, so the specific RTSP and RTCP flags
        // below can override it. For example, rtspuseanykeepalive=false&usertspkeepalive=true
        // first disables all keep-alives, then re-enables RTSP keep-alive and sets the
        // any-keep-alive flag back to true.
        CheckQueryParameterValue(paramsCollection, "RtspUseAnyKeepAlive", value =>
        {
            this.ConnectionSettings.RtspOverTcpUseAnyKeepAlive = value;
            this.ConnectionSettings.DisableRtspKeepAlive = !value;
            this.ConnectionSettings.DisableRtcpKeepAlive = !value;
            this.ConnectionSettings.DisableRtpBasedRtcpKeepAlive = !value;
        }, true);
        CheckQueryParameterValue(paramsCollection, "UseRtspKeepAlive", value =>
        {
            if (value)
                ConnectionSettings.RtspOverTcpUseAnyKeepAlive = true;
            ConnectionSettings.DisableRtspKeepAlive = !value;
        }, true);
        CheckQueryParameterValue(paramsCollection, "UseRtcpKeepAlive", value =>
        {
            if (value)
                ConnectionSettings.RtspOverTcpUseAnyKeepAlive = true;
            ConnectionSettings.DisableRtcpKeepAlive = !value;
            ConnectionSettings.DisableRtpBasedRtcpKeepAlive = !value;
        }, true);
        CheckQueryParameterValue(paramsCollection, "RtspUseOneConnectionPerRequest", value=>this.ConnectionSettings.RtspUseOneConnectionPerRequest = value, true);
    }

    /// <summary>
    /// Takes the first run of digits after RtpMediaBlockSize=; with no match the setting is left
    /// unchanged.
    /// </summary>
    private void RtpMediaBlockSizeParsing(string options)
    {
        const string pattern = @"RtpMediaBlockSize=(?<rtpMediaBlockSize>\d+)";
        var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        var match = regex.Match(options);
        if(!match.Success)
            return;
        var rtpMediaBlockSizeString = match.Groups["rtpMediaBlockSize"].Value;
        int rtpMediaBlockSize;
        // If the digits overflow int, TryParse fails and 0 is stored.
        int.TryParse(rtpMediaBlockSizeString, out rtpMediaBlockSize);
        this.ConnectionSettings.RtpMediaBlockSize = rtpMediaBlockSize;

    }

    private void SetPlaySessionConnectionParams(ConnectionType connType)
    {
        // The well-known port for the transport (554 for RTSP, 80 for HTTP) is only a key into the
        // external port storage, not necessarily the port used.
        int protocolPort = 554;
        switch(connType)
        {
            case ConnectionType.Tcp:
                protocolPort = 554;
                break;
            case ConnectionType.Udp:
                protocolPort = 554;
                break;
            case ConnectionType.Http:
                protocolPort = 80;
                break;
        }
        // An externally defined mapping for that key wins; otherwise GetRtspPort picks the port
        // for the transport.
        this.ConnectionSettings.RtspPort = this.conParams.ExternalNetworkPortStorage[protocolPort].IsExternallyDefined ? this.conParams.ExternalNetworkPortStorage[protocolPort].PortValue : GetRtspPort(connType);
        this.Connection = GetPlayManager(this.ConnectionSettings, connType);
    }

    /// <summary>
    /// HTTP uses the device network port; every other transport falls back to the parameterless
    /// GetRtspPort.
    /// </summary>
    protected virtual int GetRtspPort(ConnectionType connType)
    {
        switch(connType)
        {
            case ConnectionType.Http:
                return this.NetworkPort;
            default:
                return GetRtspPort();
        }
    }

    protected override MediaTransport CreateMediaTransport()
    {
        if (this.connectionType == ConnectionType.Udp)
            return ComponentResolver.Create<RtpStreamReader>(this.MediaSource);
        return ComponentResolver.Create<TcpStreamReader>(this.MediaSource);
    }

    protected override FrameSource CreateFrameSource()
    {
        var session = (RtspRtpSession) base.CreateFrameSource();
        session.IsEnabled = this.AllowLogDelays;

        // Only UDP sessions need the extra streams, which exist only on the UDP client; this cast
        // relies on TryOpenConnection having opened a UdpRtspClient for UDP.
        if (this.connectionType != ConnectionType.Udp)
            return session;

        var udpClient = (UdpRtspClient)this.Connection;
        session.ReceiveStream = udpClient.AudioStream2;
        session.SendStream = udpClient.AudioRtcpStream;
        session.CacheStream = udpClient.BackchannelStream;
        session.LogStream = udpClient.BackchannelRtcpStream;
        return session;
    }

    /// <summary>
    /// Video, audio and metadata channels each get their own data handler, and channels of any
    /// other type get none; every channel still gets the non-RTCP outbound callback.
    /// </summary>
    protected override void SetServerSpecificParamsForStreams(IEnumerable<RtpChannel> setParams, ChannelSetupContext serverParams)
    {
        foreach (var serverSpecificStreamParamse in setParams)
        {
            if (serverSpecificStreamParamse.RtpChannelType == RtpChannelType.Video)
            {
                serverSpecificStreamParamse.ServerSpecificRtspSetParams = new DataChunkHandler(this.OnDataReceived);
            }
            else if (serverSpecificStreamParamse.RtpChannelType == RtpChannelType.Audio)
            {
                serverSpecificStreamParamse.ServerSpecificRtspSetParams = new DataChunkHandler(this.ProcessStreamOnAudioOut);
            }
            else if (serverSpecificStreamParamse.RtpChannelType == RtpChannelType.Metadata)
            {
                serverSpecificStreamParamse.ServerSpecificRtspSetParams = new DataChunkHandler(this.ProcessStreamOnData);
            }
            serverSpecificStreamParamse.OnNonRtcpDataOut = this.SendNonRtcpDataToServer;
        }
    }

    /// <summary>
    /// Example: "connectionorder=udp|http|tcp" yields [Udp, Http, Tcp];
    /// "connectionorder=udp|udp|foo" yields [Udp], because names that fail to parse are skipped and
    /// repeats are dropped.
    /// </summary>
    protected internal static List<ConnectionType> ConnectionAttemptsPriorities(string options)
    {
        var regex = new Regex(@"connectionorder=((?<connType>\w+)\|?)+");

        //Пример значения options: rtspusetcpkeepalive=false&rtspusehttpkeepalive=true&connectionorder=udp|http|tcp
        //В регулярном выражении не учитываем регистр, поэтому значение connType может быть:
        //udp, tcp, http, Udp, Tcp, Http, UDP, TCP, HTTP
        var list = new List<ConnectionType>();
        // Null or empty options, or no connectionorder entry, give an empty list, which callers
        // treat as keep the default order.
        if (string.IsNullOrEmpty(options))
            return list;
        var match = regex.Match(options);
        if (!match.Success)
            return list;
        //На выходе получим список вида: list[0]="udp", list[1]="http", list[2]="tcp"
        foreach (var connTypeString in match.Groups["connType"].Captures.OfType<Capture>().Select(m=>m.Value))
        {
            ConnectionType connectionType;
            // Each repeated capture of the group is one name; ignoreCase lets the lowercased names
            // match the enum members.
            if (Enum.TryParse(connTypeString, true, out connectionType)
                && !list.Contains(connectionType))
                list.Add(connectionType);
        }
        return list;
    }

    private static void CheckQueryParameterValue(NameValueCollection paramsCollection, string paramName,
        Action<bool> paramValueSetFunction, bool defaultValue)
    {
        // Keys are lowercased because the query string was built from lowercased options.
        paramName = paramName.ToLowerInvariant();
        if(paramsCollection.AllKeys.Contains(paramName))
            paramValueSetFunction(paramsCollection[paramName].ToBoolean(defaultValue));
    }
}

internal static class BoolStringExtensions
{
    /// <summary>
    /// bool.TryParse accepts true or false in any letter case; anything else, including null, gives
    /// defaultValue, so for example rtspuseanykeepalive=yes acts as true.
    /// </summary>
    public static bool ToBoolean(this string str, bool defaultValue)
    {
        bool boolValue;
        return bool.TryParse(str, out boolValue) ? boolValue : defaultValue;
    }
}
