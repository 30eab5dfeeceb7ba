/*
 * Connects a camera stream by asking the camera's HTTP getparam.cgi interface for its RTSP
 * settings, then hands off to the shared RTSP setup in StreamProviderBase2. CreateRtspObject
 * splits the configured address into host and port and picks the s0 or s1 query set by stream
 * type. DetermineRtspParams then fills controlPort, the video size fields and the access path, and
 * base.CreateRtspObject builds the receiver from them. SetCameraSettings is a separate static
 * path. It pushes resolution and frame-rate values to the camera through setparam.cgi when the
 * stream parameters say not to use the camera's own settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.IO;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek;
using Gardalor.Diagnostic;
using Basic.Net.Http;
using Basic.Utils.Network;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;

public class FrameProviderFosCam941 : StreamProviderBase2
{
    public FrameProviderFosCam941(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool CreateRtspObject(CancellationToken cancellationToken)
    {
        // The whole address is passed as the fallback when no host part is found. The port falls
        // back to "80" when the address has none, and int.Parse throws if the port part is not
        // numeric.
        textUrl = NetworkAddressHelper.GetIPAddressPart(conParams.Address, AddressPart.Hostname, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetIPAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Only Primary and Secondary pick a query set; any other stream type leaves path as it
        // was. A null or empty path, including the null returned when any camera query fails,
        // stops the connection here with false.
        if (subParams.StreamType == StreamTypes.Primary)
            path = DetermineRtspParamsMainPresetSettingsCam();
        else if (subParams.StreamType == StreamTypes.Secondary)
            path = DetermineRtspParamsSecondaryPresetSettingsCam();

        if (string.IsNullOrEmpty(path))
            return false;

        // The port used here is the one DetermineRtspParams read from network_rtsp_port, because
        // that call overwrote the controlPort set above.
        fullUrl = string.Format("http://{0}:{1}{2}", this.textUrl, this.controlPort, this.path);

        // This must run after the queries, because the base method reads textUrl, controlPort and
        // path, and reads VideoWidth and VideoHeight for the motion detector.
        return base.CreateRtspObject(cancellationToken);           
    }

    /// <summary>
    /// Builds the queries for stream s0. The secondary method differs only in using s1 in the
    /// codec, access-name and resolution parameters; the RTSP port query is the same for both.
    /// </summary>
    protected override String DetermineRtspParamsMainPresetSettingsCam()
    {
        var portReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_port", conParams.Address);
        var sdpReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_codectype", conParams.Address);
        var cntReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_s0_accessname", conParams.Address);
        var resolutionReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_resolution", conParams.Address);

        return DetermineRtspParams(portReq, sdpReq, cntReq, resolutionReq);
    }

    protected override String DetermineRtspParamsSecondaryPresetSettingsCam()
    {
        var portReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_port", conParams.Address);
        var sdpReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_codectype", conParams.Address);
        var cntReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_s1_accessname", conParams.Address);
        var resolutionReq = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_resolution", conParams.Address);

        return DetermineRtspParams(portReq, sdpReq, cntReq, resolutionReq);
    }
        
    /// <summary>
    /// Определение параметров RTSP соединения
    /// </summary>
    /// <param name="portReq">Адрес запроса для определения порта.</param>
    /// <param name="sdpReq">Адрес запроса для определения дополнительной нагрузки SDP.</param>
    /// <param name="cntReq">Адрес запроса для определения Content.</param>
    /// <param name="resolutionReq">Адрес запроса для определения текущего разрешения.</param>
    /// <returns>Строка запроса RTSP.</returns>
    private String DetermineRtspParams(string portReq, string sdpReq, string cntReq, string resolutionReq)
    {
        var result = String.Empty;
        //Определение порта 
        result = CameraHttpClient3.SendRequestGet(CameraCredentials, portReq); 
        Logger.Write("Definition Port." + Environment.NewLine + "Request: " + portReq + Environment.NewLine + "Answer: " + result);

        if (String.IsNullOrEmpty(result))
            return null;

        // The port is read from the answer with '=' as the marker and single quotes as the bounds.
        // Int32.Parse throws on a non-numeric value instead of returning null like the other
        // failures do.
        controlPort = Int32.Parse(ResponseParser.GetLastSubstring(result, "=", new char[] { '\'' }, new char[] { '\'' }));  

        //Определение кодека (должен быть H264) 
        result = CameraHttpClient3.SendRequestGet(CameraCredentials, sdpReq);
        Logger.Write("Definition Codec type." + Environment.NewLine + "Request: " + sdpReq + Environment.NewLine + "Answer: " + result);

        // This is a case-sensitive substring test, so an answer that names the codec only in upper
        // case is rejected, as is any other codec.
        if (String.IsNullOrEmpty(result) || !result.Contains("h264"))
            return null;

        // Resolution is fetched only when camera motion detection is on; otherwise VideoWidth and
        // VideoHeight keep their current values when the detector is created.
        if (conParams.IsCamMDEnabled)
        {
            var resolution = CameraHttpClient3.SendRequestGet(CameraCredentials, resolutionReq);
            Logger.Write("Determining the current resolution for the current stream." + Environment.NewLine + "Request: " + resolutionReq + Environment.NewLine + "Answer: " + resolution);

            if (String.IsNullOrEmpty(resolution))
                return null;

            // Width is read with '=' as the marker, between a quote and 'x'. Height is then read
            // with the width text as the marker, between 'x' and a quote.
            var videoWidth = ResponseParser.GetLastSubstring(resolution, "=", new char[] { '\'' }, new char[] { 'x' });
            var videoHeight = ResponseParser.GetLastSubstring(resolution, videoWidth, new char[] { 'x' }, new char[] { '\'' });

            var isDoubleWidth = Double.TryParse(videoWidth, out VideoWidth);
            var isDoubleHight = Double.TryParse(videoHeight, out VideoHeight);

            // Both values must parse. A single bad value fails the whole lookup, even though the
            // other value has already been written to its field.
            if (!(isDoubleWidth && isDoubleHight))
                return null;
        }

        var cnt = CameraHttpClient3.SendRequestGet(CameraCredentials, cntReq);
        Logger.Write("Definition Mediaputi." + Environment.NewLine + "Request: " + cntReq + Environment.NewLine + "Answer: " + cnt);

        if (String.IsNullOrEmpty(cnt))
            return null;

        // The access name becomes the RTSP path with a leading slash, the form CreateRtspObject
        // appends directly after host and port.
        return "/" + ResponseParser.GetLastSubstring(cnt, "=", new char[] { '\'' }, new char[] { '\'' });
    }

    /// <summary>
    /// Uses its own NetworkCredential built from the connection login and password. Nothing is sent
    /// when all three IsUsingCam flags are true. A false compression flag alone reads the
    /// resolution but writes nothing. An empty resolution answer skips every write.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        var hostname = NetworkAddressHelper.GetIPAddressPart(conParams.Address, AddressPart.Hostname,
            conParams.Address);
        var portUrl = int.Parse(NetworkAddressHelper.GetIPAddressPart(conParams.Address, AddressPart.Port,
            "80"));
        string pathSufix = null;

        if (subParams.StreamType == StreamTypes.Primary)
            pathSufix = "videoin_c0_s0_";
        else if (subParams.StreamType == StreamTypes.Secondary)
            pathSufix = "videoin_c0_s1_";

        if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting ||
            !subParams.IsUsingCamFrameRateSetting)
        {
            string requestLink = null;
            var resolution = CameraHttpClient3.SendRequestGet(credential,
                string.Format("http://{0}/cgi-bin/operator/getparam.cgi?" + pathSufix + "resolution", conParams.Address));
            Logger.Write("Definition of current resolution." + Environment.NewLine + "Request: " +
                                string.Format("http://{0}" + pathSufix + "resolution", conParams.Address) +
                                    Environment.NewLine + "Answer: " + resolution);
            if (!string.IsNullOrEmpty(resolution))
            {
                if (!subParams.IsUsingCamResolutionSetting)
                {
                    // An answer containing 'x' is taken to mean the camera accepts width-by-height
                    // values, so the formatted resolution is sent without its first three
                    // characters. Otherwise a named size is sent.
                    if (resolution.Contains("x"))
                        requestLink =
                            string.Format("http://{0}{1}resolution={2}", conParams.Address,
                                "/cgi-bin/operator/setparam.cgi?" + pathSufix,
                                ResolutionFormatter.ToStringResolutionFormat(subParams.VideoResolution).Substring(3));
                    else
                    {
                        // Width is the formatted text from index 3 up to 'x'. It maps as follows:
                        // below 352 gives QCIF, 352 to 703 gives CIF, and 704 or more gives 4CIF.
                        // For example, 640 sends CIF and 1280 sends 4CIF.
                        var lengthHight =
                            ResolutionFormatter.ToStringResolutionFormat(subParams.VideoResolution).IndexOf("x");
                        var videoWidth = int.Parse(ResolutionFormatter.ToStringResolutionFormat(subParams.VideoResolution).Substring(
                            3, lengthHight - 3));

                        if (videoWidth < 352)
                            requestLink = string.Format("http://{0}{1}resolution=QCIF", conParams.Address,
                                    "/cgi-bin/operator/setparam.cgi?" + pathSufix);
                        else if (videoWidth >= 352 && videoWidth < 704)
                            requestLink = string.Format("http://{0}{1}resolution=CIF", conParams.Address,
                                    "/cgi-bin/operator/setparam.cgi?" + pathSufix);
                        else if (videoWidth >= 704)
                            requestLink = string.Format("http://{0}{1}resolution=4CIF", conParams.Address,
                                    "/cgi-bin/operator/setparam.cgi?" + pathSufix);
                    }

                    // The answer is only logged; this code does not check or retry a failed
                    // change.
                    var result = CameraHttpClient3.SendRequestGet(credential, requestLink);
                    Logger.Write("Change permission." + Environment.NewLine + "Request: " + requestLink + Environment.NewLine + "Answer: " + Environment.NewLine + result);
                }

                if (!subParams.IsUsingCamFrameRateSetting)
                {
                    // h264_maxframe is set to LiveFrameRate for the same stream, whether or not a
                    // resolution change was sent.
                    requestLink = string.Format("http://{0}{1}h264_maxframe={2}", conParams.Address,
                        "/cgi-bin/operator/setparam.cgi?" + pathSufix, subParams.LiveFrameRate);
                    var result = CameraHttpClient3.SendRequestGet(credential, requestLink);
                    Logger.Write("Shift FPS." + Environment.NewLine + "Request: " + requestLink +
                                        Environment.NewLine + "Answer: " + Environment.NewLine + result);
                }
            }
        }
    }
}
