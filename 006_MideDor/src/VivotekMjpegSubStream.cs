/*
 * Reads MJPEG video from a Vivotek camera over HTTP and can push resolution, quality and
 * frame-rate settings to it through CGI calls. OpenStream splits the configured address into host
 * and port, asks getparam.cgi which of streams s0 to s3 is encoded as MJPEG, and uses that
 * stream's HTTP access name as Path2 before handing over to the MJPEG base class.
 * SetCameraSettings finds the first MJPEG stream the same way and sends one setparam.cgi request
 * for each setting that is not left to the camera.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;

/// <summary>
/// Класс, предоставляющий механизмы для получения кадров через HTTP (CGI запросы)
/// для вывода видео с камер Vivotek при сжатии MJPEG
/// </summary>
public class VivotekMjpegSubStream : MjpegSubStreamBase2
{
    #region CTOR
    public VivotekMjpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }
    #endregion

    #region Override methods
    protected override bool OpenStream(CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // An empty path means no MJPEG stream was found, so OpenStream returns false without
        // calling the base class and no HTTP stream is opened.
        var path = ResolveMediaPath();
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        Path2 = path;
        // ContentBase joins the split host, the port taken from the address (with "80" passed as
        // its fallback) and the path, which already starts with a slash.
        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);

        return base.OpenStream(ct);
    }

    protected string ResolveMediaPath()
    {
        string streamName = null;

        string _getvideoparamsRequestPath = string.Format(@"http://{0}/{1}", conParams.Address, @"cgi-bin/viewer/getparam.cgi?videoin&network_http");
        // get MJPEG stream name
        var _deviceParamerters = CameraHttpClient3.GetKeyValues(Credentials2, _getvideoparamsRequestPath);
        //Выводим действия в лог
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + _getvideoparamsRequestPath
            + Environment.NewLine + "Ответ: " + _deviceParamerters.Count.ToString());

        // The camera returns values wrapped in single quotes, so the comparison includes them.
        // Streams are tried in order s0 to s3, and the first MJPEG one wins.
        if (_deviceParamerters.ContainsKey("videoin_c0_s0_codectype") && _deviceParamerters["videoin_c0_s0_codectype"] == "'mjpeg'")
        {
            // Substring(1, Length - 2) strips the quotes: 'video.mjpg', 12 characters long,
            // becomes video.mjpg and then /video.mjpg. The accessname key of the chosen stream
            // must be present, since the indexer is used without a check.
            streamName = string.Format("/{0}", _deviceParamerters["network_http_s0_accessname"].Substring(1, _deviceParamerters["network_http_s0_accessname"].Length - 2));
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s1_codectype") && _deviceParamerters["videoin_c0_s1_codectype"] == "'mjpeg'")
        {
            streamName = string.Format("/{0}", _deviceParamerters["network_http_s1_accessname"].Substring(1, _deviceParamerters["network_http_s1_accessname"].Length - 2));
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s2_codectype") && _deviceParamerters["videoin_c0_s2_codectype"] == "'mjpeg'")
        {
            streamName = string.Format("/{0}", _deviceParamerters["network_http_s2_accessname"].Substring(1, _deviceParamerters["network_http_s2_accessname"].Length - 2));
        }
        else if (_deviceParamerters.ContainsKey("videoin_c0_s3_codectype") && _deviceParamerters["videoin_c0_s3_codectype"] == "'mjpeg'")
        {
            streamName = string.Format("/{0}", _deviceParamerters["network_http_s3_accessname"].Substring(1, _deviceParamerters["network_http_s3_accessname"].Length - 2));
        }
        else
        {
            // When none of s0 to s3 is MJPEG the name is empty, which OpenStream treats as
            // failure.
            streamName = string.Empty;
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

        // Nothing is sent unless at least one of the three IsUsingCam flags is false. A false flag
        // means that setting is pushed from subParams to the camera.
        if (subParams.IsUsingCamResolutionSetting == false
            || subParams.IsUsingCamCompressionSetting == false
            || subParams.IsUsingCamFrameRateSetting == false)
        {
            #region Применение параметров
            string _setvideoparamsRequestPath = null;

            // Only videoin is requested, which is enough to find the MJPEG stream and read the s0
            // resolution value.
            string _requestPath = string.Format(@"http://{0}{1}", conParams.Address, @"/cgi-bin/viewer/getparam.cgi?videoin");
            var _deviceParamerters = CameraHttpClient3.GetKeyValues(_networkCredential, _requestPath);
            if (_deviceParamerters.ContainsKey("videoin_c0_s0_codectype") && _deviceParamerters["videoin_c0_s0_codectype"] == "'mjpeg'")
            {
                // The prefix ends with the stream's key stem, so each request below only appends
                // the setting name and its value.
                _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s0_";
            }
            else if (_deviceParamerters.ContainsKey("videoin_c0_s1_codectype") && _deviceParamerters["videoin_c0_s1_codectype"] == "'mjpeg'")
            {
                _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s1_";
            }
            else if (_deviceParamerters.ContainsKey("videoin_c0_s2_codectype") && _deviceParamerters["videoin_c0_s2_codectype"] == "'mjpeg'")
            {
                _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s2_";
            }
            else if (_deviceParamerters.ContainsKey("videoin_c0_s3_codectype") && _deviceParamerters["videoin_c0_s3_codectype"] == "'mjpeg'")
            {
                _setvideoparamsRequestPath = "/cgi-bin/operator/setparam.cgi?videoin_c0_s3_";
            }
            else
            {
                _setvideoparamsRequestPath = string.Empty;
            }

            // Without an MJPEG stream the prefix is empty and no settings are sent.
            if (!string.IsNullOrEmpty(_setvideoparamsRequestPath))
            {
                //Установка разрешения
                if (subParams.IsUsingCamResolutionSetting == false)
                {
                    string _resolutionCode = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
                    // The camera's videoin_c0_s0_resolution value decides the format. If it
                    // contains an x, the formatter's code is sent after its first three
                    // characters; otherwise the width is mapped to a named size.
                    if (_deviceParamerters["videoin_c0_s0_resolution"].Contains("x"))
                    {
                        _requestPath = string.Format("http://{0}{1}resolution={2}", conParams.Address,
                            _setvideoparamsRequestPath, _resolutionCode.Substring(3));
                    }
                    else
                    {
                        int _separatorIndex = _resolutionCode.IndexOf("x");
                        // The width is the text between index 3 and the x of the formatter's code.
                        int _width = int.Parse(_resolutionCode.Substring(3, _separatorIndex - 3));
                        // Widths below 352 map to QCIF, 352 to 703 to CIF, and 704 or more to
                        // 4CIF, so a width of 640 sends CIF. Together the three branches cover
                        // every width.
                        if (_width < 352)
                        {
                            _requestPath = string.Format("http://{0}{1}resolution=QCIF", conParams.Address, _setvideoparamsRequestPath);
                        }
                        else if (_width >= 352 && _width < 704)
                        {
                            _requestPath = string.Format("http://{0}{1}resolution=CIF", conParams.Address, _setvideoparamsRequestPath);
                        }
                        else if (_width >= 704)
                        {
                            _requestPath = string.Format("http://{0}{1}resolution=4CIF", conParams.Address, _setvideoparamsRequestPath);
                        }
                    }
                    CameraHttpClient3.SendRequest(_networkCredential, _requestPath);
                }

                //Применение настроек сжатия MJPEG
                if (subParams.IsUsingCamCompressionSetting == false)
                {
                    // Integer division truncates: compression level 0 gives 5, level 5 gives (25 -
                    // 10) / 5 = 3, and level 10 gives 1.
                    int _mjpegPropertyToApply = (25 - 2 * subParams.CompressionLevel) / 5;

                    _requestPath = string.Format("http://{0}{1}mjpeg_quant={2}", conParams.Address,
                        _setvideoparamsRequestPath, _mjpegPropertyToApply);
                    CameraHttpClient3.SendRequest(_networkCredential, _requestPath);
                }

                //Установка частоты кадров
                if (subParams.IsUsingCamFrameRateSetting == false)
                {
                    _requestPath = string.Format("http://{0}{1}mjpeg_maxframe={2}", conParams.Address,
                        _setvideoparamsRequestPath, subParams.LiveFrameRate);
                    CameraHttpClient3.SendRequest(_networkCredential, _requestPath);
                }
            }
            #endregion
        }
    }
    #endregion
}
