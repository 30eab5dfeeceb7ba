/*
 * Reads MPEG-4 video from a Vivotek camera over RTSP and can push resolution and quality settings
 * to it. OpenStream splits the configured address and asks getparam.cgi for the video and RTSP
 * parameters. It takes the RTSP access name of the first stream among s0 to s3 encoded as mpeg4,
 * plus the camera's RTSP port, and only then builds ContentBase and opens the base session.
 * SetCameraSettings finds the first mpeg4 stream through the operator getparam.cgi and sends one
 * setparam.cgi request for each setting not left to the camera.
 */
using System;
using System.Net;
using System.Threading;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
// The RTSP session of the out base SimpleStreamProvider is 003's RTSP provider (host/Path2 = ipAddress/auxiliaryText).
using SimpleStreamProvider = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

/// <summary>
/// Класс, предоставляющий механизмы для получения кадров через CGI запросы,
/// для вывода видео с камер Vivotek при сжатии MPEG4
/// </summary>
public class VivotekMpeg4SubStream : SimpleStreamProvider
{
    #region CTOR
    public VivotekMpeg4SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }
    #endregion

    #region Override methods
    protected override bool OpenStream(CancellationToken ct)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        
        // ResolveMediaPath replaces the port taken from the address with network_rtsp_port, so it
        // must run before ContentBase is built. An empty path returns false, and the base session
        // is not opened.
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
        string _getvideoparamsRequestPath = string.Format(@"http://{0}{1}", conParams.Address,@"/cgi-bin/viewer/getparam.cgi?videoin&network_rtsp&network_rtsp_port");
        // get MPEG4 stream name
        var _deviceParamerters = CameraHttpClient3.GetKeyValues(credentials, _getvideoparamsRequestPath);
        //Выводим действия в лог
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + _getvideoparamsRequestPath
            +Environment.NewLine+ "Ответ: "+_deviceParamerters.Count.ToString());
        // Codec values arrive in single quotes, hence the quoted comparison. The first mpeg4
        // stream in order s0 to s3 wins.
        if (_deviceParamerters.ContainsKey("videoin_c0_s0_codectype") && _deviceParamerters["videoin_c0_s0_codectype"]=="'mpeg4'")
        {
            // Substring(1, Length - 2) drops the surrounding quotes, so 'live.sdp' becomes
            // /live.sdp. The matching accessname key must exist, because the indexer is not
            // guarded.
            streamName = string.Format("/{0}", _deviceParamerters["network_rtsp_s0_accessname"].Substring(1, _deviceParamerters["network_rtsp_s0_accessname"].Length - 2));
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s1_codectype") && _deviceParamerters["videoin_c0_s1_codectype"] == "'mpeg4'")
        {
            streamName = string.Format("/{0}", _deviceParamerters["network_rtsp_s1_accessname"].Substring(1, _deviceParamerters["network_rtsp_s1_accessname"].Length - 2));
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s2_codectype") && _deviceParamerters["videoin_c0_s2_codectype"] == "'mpeg4'")
        {
            streamName = string.Format("/{0}", _deviceParamerters["network_rtsp_s2_accessname"].Substring(1, _deviceParamerters["network_rtsp_s2_accessname"].Length - 2));
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s3_codectype") && _deviceParamerters["videoin_c0_s3_codectype"] == "'mpeg4'")
        {
            streamName = string.Format("/{0}", _deviceParamerters["network_rtsp_s3_accessname"].Substring(1, _deviceParamerters["network_rtsp_s3_accessname"].Length - 2));
        }
        else
        {
            // With no mpeg4 stream the name is empty, yet the port below is still read before the
            // method returns.
            streamName = string.Empty;
        }    

        // network_rtsp_port is read through the indexer, so the key has to be in the reply even
        // when no stream matched. Its quotes are stripped before parsing, so '554' becomes 554,
        // and a non-numeric value makes int.Parse throw.
        if (!string.IsNullOrEmpty(_deviceParamerters["network_rtsp_port"]))
        {
            port = int.Parse(_deviceParamerters["network_rtsp_port"].Substring(1, _deviceParamerters["network_rtsp_port"].Length - 2));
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
        #region Применение параметров
        //Здесь есть отличие, в том, что setparam управляет субпотоками
        string _setvideoparamsRequestPath = null;

        // Unlike the stream lookup, this request uses the operator getparam.cgi path and asks only
        // for videoin.
        string _getvideoparamsRequestPath = string.Format(@"http://{0}{1}", conParams.Address, @"/cgi-bin/operator/getparam.cgi?videoin");
        // get MPEG4 stream name
        var _deviceParamerters = CameraHttpClient3.GetKeyValues(_networkCredential, _getvideoparamsRequestPath);
        if (_deviceParamerters.ContainsKey("videoin_c0_s0_codectype") && _deviceParamerters["videoin_c0_s0_codectype"] == "'mpeg4'")
        {
            _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s0_";
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s1_codectype") && _deviceParamerters["videoin_c0_s1_codectype"] == "'mpeg4'")
        {
            _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s1_";
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s2_codectype") && _deviceParamerters["videoin_c0_s2_codectype"] == "'mpeg4'")
        {
            _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s2_";
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s3_codectype") && _deviceParamerters["videoin_c0_s3_codectype"] == "'mpeg4'")
        {
            _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s3_";
        }
        else
        {
            // With no 'mpeg4' stream there is no stream to write to, so nothing is sent.
            return;
        }

        //Установка разрешения
        if (subParams.IsUsingCamResolutionSetting == false)
        {
            // Here the formatter's full code is sent as the resolution value, without trimming or
            // mapping.
            var _resType = subParams.VideoResolution;
            string _resolutionToApply = ResolutionFormatter.ToResolutionCode(_resType);

            var _responseMessage = CameraHttpClient3.SendRequest(_networkCredential,
                string.Format("http://{0}{1}resolution={2}", conParams.Address, _setvideoparamsRequestPath, _resolutionToApply));
        }

        //Применение настроек сжатия MPG
        if (subParams.IsUsingCamCompressionSetting == false)
        {
            // Integer division truncates toward zero: level 0 gives 5, level 5 gives 3, and level
            // 10 gives 1.
            int _mpegPropertyToApply=(25 - 2 * subParams.CompressionLevel) / 5; 

            // The prefix variable is overwritten with the complete URL. This is its last use, so
            // any setting added after this block would need the prefix kept separately.
            _setvideoparamsRequestPath = string.Format("http://{0}{1}mpeg4_quant={2}", conParams.Address,
                _setvideoparamsRequestPath, _mpegPropertyToApply);

            var _responseMessage = CameraHttpClient3.SendRequest(_networkCredential, _setvideoparamsRequestPath);
        }

        #endregion
    }
    #endregion
}
