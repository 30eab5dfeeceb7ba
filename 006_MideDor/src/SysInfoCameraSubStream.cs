/*
 * Opens an RTSP-based stream whose media path and port are read from the camera's sysinfo.cgi
 * key/value reply. OpenStream first takes the host and port from the configured address.
 * ResolveMediaPath then queries sysinfo.cgi, builds the path from RTSPAccessName and may replace
 * the port with RTSPPort. Only after that is ContentBase composed and the base session opened. A
 * missing access name stops the open with false.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;
// Its out base SimpleStreamProvider (Vivotek's MPEG-4 RTSP source) is the built AudioVideoRtspSourceBase, as in
// RtspFrameProviderBase3.cs (host/Path2 = ipAddress/auxiliaryText).
using SimpleStreamProvider = AudioVideoRtspSourceBase;

/// <summary>
/// Класс, предоставляющий механизмы для получения кадров камер Vivotek,
/// путь к потоку которых определяется через sysinfo.cgi
/// </summary>
public class SysInfoCameraSubStream : SimpleStreamProvider
{
    #region CTOR
    public SysInfoCameraSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }
    #endregion

    #region Override methods
    protected override bool OpenStream(CancellationToken ct)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // ResolveMediaPath must run after port is set from the address, because it may overwrite
        // port, and ContentBase then uses the final value: an address port of 8080 with RTSPPort
        // 554 gives a ContentBase on port 554.
        var path = ResolveMediaPath();
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        auxiliaryText = path;
        ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        return base.OpenStream(ct);
    }
    protected string ResolveMediaPath()
    {
        string streamName = null;

        // The query goes to conParams.Address as configured, including any HTTP port, not to the
        // separately split host and port.
        string _getvideoparamsRequestPath = string.Format(@"http://{0}{1}", conParams.Address, @"/cgi-bin/sysinfo.cgi");
        var _deviceParamerters = CameraHttpClient3.GetKeyValues(credentials, _getvideoparamsRequestPath);
        //Выводим действия в лог
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + _getvideoparamsRequestPath
            + Environment.NewLine + "Ответ: " + _deviceParamerters.Count.ToString());

        string accessName;
        if (_deviceParamerters.TryGetValue("RTSPAccessName", out accessName) && !string.IsNullOrEmpty(accessName))
        {
            streamName = string.Format("/{0}", accessName);
        }
        else
        {
            // No access name means no stream path, so this empty result makes OpenStream return
            // false before the base session is opened.
            return string.Empty;
        }

        string rtspPort;
        if (_deviceParamerters.TryGetValue("RTSPPort", out rtspPort) && !string.IsNullOrEmpty(rtspPort))
        {
            // A non-numeric RTSPPort value makes int.Parse throw here.
            port = int.Parse(rtspPort);
        }

        return streamName;
    }
    protected string GetAudioPath()
    {
        return null;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Метод установки настроек параметров камере
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential _networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
    #endregion
}
