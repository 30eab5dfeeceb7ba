/*
 * RTSP provider that, on each Connect, resets frame assembly, makes fresh stream and metadata IDs
 * and picks the stream path: /ch1-s1 for the main stream and /ch1-s2 for the extra one. Picking
 * the path also queries the camera's HTTP parameter script, whose SERVER.ListenPort value replaces
 * the port. This happens before ContentBase and the client are built, so both use the new port.
 * Connect also registers a substream queue keyed by _streamId and then connects an
 * RtspFrameSource. CloseConnection removes that queue and closes the client; sound data is passed
 * on only when sound is on.
 */
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Queues;
using Basic.Utils.Network;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
// Its client RtspFrameSource stands on the built Acumen RTSP source, whose stream types these are.
using RtspStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType;

/// <summary>
/// Класс для извлечения видеокадров камеры по протоколу RTSP.
/// </summary>
public class RtspStreamProvider7 : RtspFrameProviderBase4
{
    public RtspStreamProvider7(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // This value reaches RtspFrameSource as its isIgnoreChannelAudioEnables argument.
        IsAudioEnabled = false;
    }

    protected override bool Connect(CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.First, conParams.Address);
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Second, "80"));

        Assembler.Reset();
        StreamId = System.Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = System.Guid.NewGuid();
        MetadataTimestamp = 0;

        // For any other stream type, Path2 keeps its earlier value and no HTTP port query runs.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            Path2 = GetVideoUrlPath();
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            Path2 = GetAudioUrlPath();

        ContentBase = string.Format(@"rtsp://{0}:{1}{2}", host, _port, Path2);

        // AddIfNotExists keeps any queue already registered under this key, so a reconnect does
        // not replace it.
        SubStreamExchangePlace<System.Guid, DataQueue<string>>.AddIfNotExists(_streamId, new DataQueue<string>(30, false, false));

        RtspStreamType rtspStType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            rtspStType = RtspStreamType.VideoAndAudio;
        else
            rtspStType = RtspStreamType.VideoOnly;

        RtspClient = new RtspFrameSource(
                                                conParams.Login,
                                                conParams.Password,
                                                rtspStType,
                                                host, _port, Path2,
                                                conParams.IsNarrow, IsAudioEnabled, _streamId, conParams.IsIpv6Enabled);

        // The result of the RTSP client's Connect is returned as the outcome of this Connect.
        return RtspClient.Connect();
    }

    /// <summary>
    /// Audio still arrives when sound is off; it is dropped here rather than handled by the base.
    /// </summary>
    protected override void HandleSoundData(byte[] b, bool c)
    {
        if (conParams.IsSoundOn)
            base.HandleSoundData(b, c);
    }

    protected override string GetVideoUrlPath()
    {
        _GetMedPort();
        return @"/ch1-s1";
    }

    protected override string GetAudioUrlPath()
    {
        _GetMedPort();
        return @"/ch1-s2";
    }

    /// <summary>
    /// Runs as a side effect of both path getters.
    /// </summary>
    private void _GetMedPort()
    {
        var webResponse = CameraHttpClient3.GetParameters(Credentials2, string.Format(@"http://{0}{1}", conParams.Address,
                    @"/cgi-bin/param.cgi?action=list&SERVER.ListenPort"));

        // A successfully parsed value replaces _port; otherwise the port from the address stays.
        int medPort;
        if (int.TryParse(webResponse["SERVER.ListenPort"], out medPort))
            _port = medPort;
    }

    /// <summary>
    /// The queue is removed before the client closes. Setting RtspClient to null makes a repeated
    /// call skip the close.
    /// </summary>
    protected override void CloseConnection()
    {
        SubStreamExchangePlace<System.Guid, DataQueue<string>>.RemoveIfExists(_streamId);

        try
        {
            if (RtspClient != null)
            {
                RtspClient.CloseConnections();
                RtspClient = null;
            }

        }
        catch (System.Exception)
        {
            // The catch only rethrows, so exceptions pass on unchanged.
            throw;
        }
    }

}
