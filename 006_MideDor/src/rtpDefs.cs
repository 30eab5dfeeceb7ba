/*
 * Three stream providers for Vivotek IP cameras query the camera over HTTP getparam CGI requests
 * for a stream's codec, resolution, port and access name, then build the stream address and leave
 * opening to their base classes. The MJPEG-over-HTTP and MPEG-4-over-RTSP providers resolve a
 * media path in OpenStream through a fixed chain of requests that returns null at the first empty
 * or unsuitable answer. Each of these two also offers a static SetCameraSettings that writes
 * resolution and frame rate from the stream parameters to the camera through setparam requests.
 * The third provider gives its RTSP base the port and media path through overrides and, when
 * camera motion detection is enabled, passes metadata chunks to a detection helper it creates on
 * first use and releases in ClearSources.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Net;
using Basic.Data;
using Basic.Utils;
using Basic.Utils.Network;
using MideDor.DevCon.Vivotek.Models.VivotekCam.Detection;
// The out RTSP base RtspStreamBase2 is 003's RTSP provider, as in RtspSubStream3.cs (RtspFrameProviderBase3.cs in the build); the
// Vivotek detection helper is 003's OnvifDetectionHelper, as in the built VivotekRtpFramePlayer.
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;
using VivotekCamDetectionHelper = Basic.Device.Alarm.Detection.OnvifDetectionHelper;

/// <summary>
/// Подключение и получение потока данных с IP-камеры Vivotek
/// </summary>
public class MjpegHttpStreamProvider : MjpegSubStreamBase2
{
    public MjpegHttpStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // The host falls back to the whole address when no host part is found; the port defaults
        // to 80, and int.Parse throws if the port part is not numeric.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Only Primary and Extra select a path; any other stream type leaves Path2 as it was, so
        // the emptiness check below decides whether opening goes on.
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            Path2 = ResolveStream0MediaPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            Path2 = ResolveStream1MediaPath();
        }

        // An empty path means a request failed or the camera stream is not MJPEG, and in that case
        // the base stream is not opened.
        if (string.IsNullOrEmpty(Path2))
        {
            return false;
        }

        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);

        return base.OpenStream(cancelToken);
    }

    /// <summary>
    /// Builds the getparam requests for the c0_s0 parameter set and resolves them through the
    /// shared request chain.
    /// </summary>
    protected string ResolveStream0MediaPath()
    {
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_http_s0_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_resolution", conParams.Address);

        return determineCamMediaPath(codecRequest, accessNameRequest, resolutionRequest);
    }

    /// <summary>
    /// Same chain as the stream-0 variant; only the parameter names change to the s1 set.
    /// </summary>
    protected string ResolveStream1MediaPath()
    {
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_http_s1_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_resolution", conParams.Address);

        return determineCamMediaPath(codecRequest, accessNameRequest, resolutionRequest);
    }

    /// <summary>
    /// Sends up to three requests in a fixed order: codec, then resolution only when camera motion
    /// detection is enabled, then access name. Any empty answer returns null, and so does a codec
    /// answer without "mjpeg", so this provider does not open a stream the camera encodes
    /// differently. The result is the access name with a leading slash.
    /// </summary>
    private string determineCamMediaPath(string codecRequest, string accessNameRequest, string resolutionRequest)
    {
        string codecAnswer = CameraHttpClient3.SendRequest(Credentials2, codecRequest);
        Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + codecRequest + Environment.NewLine + "Ответ: " + codecAnswer);

        if (string.IsNullOrEmpty(codecAnswer) || !codecAnswer.Contains("mjpeg"))
        {
            return null;
        }

        if (conParams.IsCamMDEnabled)
        {
            // The current stream resolution is stored in FrameWidth and FrameHeight only when
            // motion detection is on.
            string resolutionAnswer = CameraHttpClient3.SendRequest(Credentials2, resolutionRequest);
            Logger.Log("Определение текущего разрешения для текущего потока." + Environment.NewLine + "Запрос: " + resolutionRequest + Environment.NewLine + "Ответ: " + resolutionAnswer);

            if (string.IsNullOrEmpty(resolutionAnswer))
            {
                return null;
            }
            // The width is read after '=' between a quote and 'x'; the height is then found after
            // the width text, between 'x' and a quote.
            string widthText = StringHelper.GetFieldValue(resolutionAnswer, "=", new char[] { '\'' }, new char[] { 'x' });
            string heightText = StringHelper.GetFieldValue(resolutionAnswer, widthText, new char[] { 'x' }, new char[] { '\'' });

            // The non-short-circuit & runs both TryParse calls, so both out fields are assigned
            // even when the width fails; failure of either returns null.
            if (!(double.TryParse(widthText, out FrameWidth) & double.TryParse(heightText, out FrameHeight)))
            {
                return null;
            }
        }

        string accessNameAnswer = CameraHttpClient3.SendRequest(Credentials2, accessNameRequest);
        Logger.Log("Определение медиапути." + Environment.NewLine + "Запрос: " + accessNameRequest + Environment.NewLine + "Ответ: " + accessNameAnswer);

        if (string.IsNullOrEmpty(accessNameAnswer))
        {
            return null;
        }

        // The access name is read after '=' between quote characters and prefixed with '/' to form
        // the URL path.
        return "/" + StringHelper.GetFieldValue(accessNameAnswer, "=", new char[] { '\'' }, new char[] { '\'' });
    }

    /// <summary>
    /// Установка параметров камеры в соответствии с параметрами потока
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // The method is static, so it builds its own credentials from Login and Password instead
        // of using instance state.
        NetworkCredential confCred = new NetworkCredential(conParams.Login, conParams.Password);
        string hostAddr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        string vivo_c0_s = null;

        // The prefix selects the s0 parameters for Primary and s1 for Extra in every getparam and
        // setparam request below.
        if (subParams.StreamType == Gardalor.StreamTypes.Primary) vivo_c0_s = "videoin_c0_s0_";
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra) vivo_c0_s = "videoin_c0_s1_";

        // Work is done only when at least one of the three settings is to be taken from the stream
        // parameters instead of from the camera.
        if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting)
        {
            string request = null;

            // The current resolution is read first because its format decides how the new one is
            // written; an empty answer skips both the resolution and the frame-rate change.
            string answer = CameraHttpClient3.SendRequest(confCred, "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?" + vivo_c0_s + "resolution");
            Logger.Log("Определение текущего разрешения." + Environment.NewLine + "Запрос: http://" + conParams.Address + vivo_c0_s + "resolution" + Environment.NewLine + "Ответ: " + answer);

            if (!string.IsNullOrEmpty(answer))
            {
                if (!subParams.IsUsingCamResolutionSetting)
                {
                    // An answer containing 'x' is treated as a width-by-height value, so the
                    // resolution code minus its first three characters is sent unchanged.
                    if (answer.Contains("x"))
                    {
                        request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3));
                    }
                    else
                    {
                        // Otherwise a named size is chosen from the width, taken as the text from
                        // index 3 up to the first 'x' of the resolution code. For example, a code
                        // whose text after the first three characters is 640x480 gives width 640,
                        // which lies in 352 to 703 and selects CIF; 320 selects QCIF and 704 or
                        // more selects 4CIF.
                        int index = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf("x");
                        int _width = int.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3, index - 3));

                        if (_width < 352)
                        {
                            request = string.Format("http://{0}{1}resolution=QCIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s);
                        }
                        else if (_width >= 352 && _width < 704)
                        {
                            request = string.Format("http://{0}{1}resolution=CIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s);
                        }
                        else if (_width >= 704)
                        {
                            request = string.Format("http://{0}{1}resolution=4CIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s);
                        }
                    }

                    // The response is only logged and not checked before the frame-rate request is
                    // sent.
                    string response = CameraHttpClient3.SendRequest(confCred, request);
                    Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
                }

                if (!subParams.IsUsingCamFrameRateSetting)
                {
                    // The MJPEG frame-rate limit is written through mjpeg_maxframe with the value
                    // of LiveFrameRate.
                    request = string.Format("http://{0}{1}mjpeg_maxframe={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s, subParams.LiveFrameRate);
                    string response = CameraHttpClient3.SendRequest(confCred, request);
                    Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
                }
            }
        }
    }
}

/// <summary>
/// Подключение и получение потока данных с IP-камеры Vivotek
/// </summary>
public class Mpeg4RtspStreamProvider : RtspFrameProviderBase3
{
    public Mpeg4RtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // The port parsed here is provisional: determineCamMediaPath replaces it with the camera's
        // RTSP port before ContentBase is built.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            auxiliaryText = ResolveStream0MediaPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = ResolveStream1MediaPath();
        }

        // An empty path means a request failed or the stream is not MPEG-4, and the base stream is
        // not opened.
        if (string.IsNullOrEmpty(auxiliaryText))
        {
            return false;
        }

        // This uses the port set by the RTSP-port request, so it must stay after path resolution.
        ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        return base.OpenStream(cancelToken);
    }

    /// <summary>
    /// Adds the RTSP port request to the s0 codec, access-name and resolution requests; the access
    /// name comes from the RTSP parameter set, not the HTTP one.
    /// </summary>
    protected string ResolveStream0MediaPath()
    {
        string rtspPortRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_port", conParams.Address);
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_s0_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_resolution", conParams.Address);

        return determineCamMediaPath(rtspPortRequest, codecRequest, accessNameRequest, resolutionRequest);
    }

    /// <summary>
    /// Same requests as the stream-0 variant with the s1 parameters; the RTSP port request is the
    /// same for both streams.
    /// </summary>
    protected string ResolveStream1MediaPath()
    {
        string rtspPortRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_port", conParams.Address);
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_s1_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_resolution", conParams.Address);

        return determineCamMediaPath(rtspPortRequest, codecRequest, accessNameRequest, resolutionRequest);
    }

    /// <summary>
    /// Runs the chain in a fixed order: RTSP port, codec, resolution only with camera motion
    /// detection on, then access name. Each empty answer returns null, as does a codec answer
    /// without "mpeg4".
    /// </summary>
    private string determineCamMediaPath(string rtspPortRequest, string codecRequest, string accessNameRequest, string resolutionRequest)
    {
        string rtspPortAnswer = CameraHttpClient3.SendRequest(credentials, rtspPortRequest);
        Logger.Log("Определение порта." + Environment.NewLine + "Запрос: " + rtspPortRequest + Environment.NewLine + "Ответ: " + rtspPortAnswer);

        if (string.IsNullOrEmpty(rtspPortAnswer))
        {
            return null;
        }

        // Overwrites the port field with the camera's RTSP port; int.Parse throws, rather than
        // returning null, if the extracted value is not a number.
        port = int.Parse(StringHelper.GetFieldValue(rtspPortAnswer, "=", new char[] { '\'' }, new char[] { '\'' }));

        string codecAnswer = CameraHttpClient3.SendRequest(credentials, codecRequest);
        Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + codecRequest + Environment.NewLine + "Ответ: " + codecAnswer);

        if (string.IsNullOrEmpty(codecAnswer) || !codecAnswer.Contains("mpeg4"))
        {
            return null;
        }

        if (conParams.IsCamMDEnabled)
        {
            // With motion detection on, the stream resolution is stored in ScaleX and ScaleY,
            // parsed the same way as in the MJPEG provider.
            string resolutionAnswer = CameraHttpClient3.SendRequest(credentials, resolutionRequest);
            Logger.Log("Определение текущего разрешения для текущего потока." + Environment.NewLine + "Запрос: " + resolutionRequest + Environment.NewLine + "Ответ: " + resolutionAnswer);

            if (string.IsNullOrEmpty(resolutionAnswer))
            {
                return null;
            }
            string widthText = StringHelper.GetFieldValue(resolutionAnswer, "=", new char[] { '\'' }, new char[] { 'x' });
            string heightText = StringHelper.GetFieldValue(resolutionAnswer, widthText, new char[] { 'x' }, new char[] { '\'' });

            // Because of &, both TryParse calls always run, and failure of either returns null.
            if (!(double.TryParse(widthText, out ScaleX) & double.TryParse(heightText, out ScaleY)))
            {
                return null;
            }
        }

        string accessNameAnswer = CameraHttpClient3.SendRequest(credentials, accessNameRequest);
        Logger.Log("Определение медиапути." + Environment.NewLine + "Запрос: " + accessNameRequest + Environment.NewLine + "Ответ: " + accessNameAnswer);

        if (string.IsNullOrEmpty(accessNameAnswer))
        {
            return null;
        }

        return "/" + StringHelper.GetFieldValue(accessNameAnswer, "=", new char[] { '\'' }, new char[] { '\'' });
    }

    /// <summary>
    /// Установка параметров камеры в соответствии с параметрами потока
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Static, so credentials are rebuilt from Login and Password on each call.
        NetworkCredential confCred = new NetworkCredential(conParams.Login, conParams.Password);
        string hostAddr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        string vivo_c0_s = null;

        if (subParams.StreamType == Gardalor.StreamTypes.Primary) vivo_c0_s = "videoin_c0_s0_";
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra) vivo_c0_s = "videoin_c0_s1_";

        // Proceeds only if any of the three settings is to come from the stream parameters.
        if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting)
        {
            string request = null;

            // An empty answer to this resolution read leaves the camera unchanged, frame rate
            // included.
            string answer = CameraHttpClient3.SendRequest(confCred, "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?" + vivo_c0_s + "resolution");
            Logger.Log("Определение текущего разрешения." + Environment.NewLine + "Запрос: http://" + conParams.Address + vivo_c0_s + "resolution" + Environment.NewLine + "Ответ: " + answer);

            if (!string.IsNullOrEmpty(answer))
            {
                if (!subParams.IsUsingCamResolutionSetting)
                {
                    // A width-by-height answer gets the resolution code without its first three
                    // characters; otherwise a named size is chosen from the code's width.
                    if (answer.Contains("x"))
                    {
                        request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3));
                    }
                    else
                    {
                        int index = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf("x");
                        int _width = int.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3, index - 3));

                        // Widths below 352 map to QCIF, 352 to 703 to CIF, and 704 and above to
                        // 4CIF; e.g. 704 gives 4CIF.
                        if (_width < 352)
                        {
                            request = string.Format("http://{0}{1}resolution=QCIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s);
                        }
                        else if (_width >= 352 && _width < 704)
                        {
                            request = string.Format("http://{0}{1}resolution=CIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s);
                        }
                        else if (_width >= 704)
                        {
                            request = string.Format("http://{0}{1}resolution=4CIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s);
                        }
                    }

                    string response = CameraHttpClient3.SendRequest(confCred, request);
                    Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
                }

                if (!subParams.IsUsingCamFrameRateSetting)
                {
                    // The MPEG-4 frame-rate limit is written through mpeg4_maxframe, the only
                    // request key that differs from the MJPEG variant.
                    request = string.Format("http://{0}{1}mpeg4_maxframe={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + vivo_c0_s, subParams.LiveFrameRate);
                    string response = CameraHttpClient3.SendRequest(confCred, request);
                    Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response);
                }
            }
        }
    }
}

/// <summary>
/// Подключение и получение потока данных с IP-камеры Vivotek
/// </summary>
public class IpVideoServerWrapperRtpMpeg4 : RtspStreamBase2
{
    /// <summary>
    /// Access-name query for multi-channel servers, formatted with a zero-based channel index and
    /// the stream index.
    /// </summary>
    const string PATH_RTSP_ACCESSNAME_MULTI = @"/cgi-bin/admin/getparam.cgi?network_rtsp_c{0}_s{1}_accessname";
    /// <summary>
    /// Access-name query for single-channel cameras, formatted with the stream index only.
    /// </summary>
    const string PATH_RTSP_ACCESSNAME = @"/cgi-bin/admin/getparam.cgi?network_rtsp_s{0}_accessname";

    /// <summary>
    /// Reads the RTSP port and media path from the camera, using the connection parameters given to
    /// the constructor.
    /// </summary>
    private readonly CameraUrlResolver ipCamResInfo;
    /// <summary>
    /// Created on the first metadata chunk and set back to null in ClearSources.
    /// </summary>
    private VivotekCamDetectionHelper detHelper;

    public IpVideoServerWrapperRtpMpeg4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.ipCamResInfo = new CameraUrlResolver(conParams);
        if (conParams.IsCamMDEnabled)
        {
            // With camera motion detection enabled, the RTPExPlayer player is selected through a
            // static configuration call during construction.
            Gardalor.IpDevices.Cameras.DynacolorStreamConfig.SelectPlayer("RTPExPlayer");
        }
    }

    protected override int GetTcpPort()
    {
        // The RTSP port is read from the camera on each call, not parsed from the address.
        int m_hostPort = ipCamResInfo.GetRtspPort("/cgi-bin/admin/getparam.cgi?network_rtsp_port");

        return m_hostPort;
    }

    protected override string GetMediaPath()
    {
        string resourceName;

        // The numeric value of the stream type is used as the s index in the access-name query.
        int camSourceIndex = (int)subParams.StreamType;

        if (conParams.IsMultiChannelServer)
        {
            // ChannelNum is treated as one-based, so channel 2 with stream index 1 gives
            // network_rtsp_c1_s1_accessname.
            string ipResPath = string.Format(PATH_RTSP_ACCESSNAME_MULTI, conParams.ChannelNum - 1, camSourceIndex);
            // The resolver's answer is prefixed with '/' to form the RTSP URL path.
            resourceName = "/" + ipCamResInfo.GetMediaPath(ipResPath);
            return resourceName;
        }
        else
        {
            string ipResPath = string.Format(PATH_RTSP_ACCESSNAME, camSourceIndex);
            resourceName = "/" + ipCamResInfo.GetMediaPath(ipResPath);
            return resourceName;
        }
    }

    protected override void OnMetadataData(ByteDataChunk reply, bool isKey, double time)
    {
        // Metadata is ignored unless camera motion detection is enabled.
        if (!base.ConParams.IsCamMDEnabled) return;

        if (detHelper == null)
        {
            // The helper is created and initialized once, reports through OnMotionDetected and
            // OnNoMotionDetected, and is reused for every later chunk.
            detHelper = new VivotekCamDetectionHelper(base.ConParams, this.OnMotionDetected, this.OnNoMotionDetected);
            detHelper.Initialize();
        }

        detHelper.ProcessDetectionData(reply);
    }

    /// <summary>
    /// Frees the detection helper before the base clears its sources; setting it to null lets the
    /// next metadata chunk build a new one.
    /// </summary>
    protected override void ClearSources()
    {
        if (conParams.IsCamMDEnabled && detHelper != null)
        {
            detHelper.FreeResources();
            detHelper = null;
        }

        base.ClearSources(); 
    }
}
