/*
 * Opens video streams from Vivotek cameras by asking the camera's getparam.cgi pages over HTTP for
 * a stream's codec, access name, port and resolution, then handing the result to a streaming base
 * class. The MJPEG-over-HTTP producer and the MPEG-4 RTSP source follow one pattern. Connect
 * splits the address into host and port, runs the primary or secondary path lookup, and returns
 * false if no path came back; only after that does it build the URL and call the base Connect.
 * Their static SetCameraSettings methods write the configured resolution and frame rate to the
 * camera when the stream settings say not to keep the camera's own values. The third producer
 * supplies RTSP port and path lookups to its base class and passes received data to a camera
 * motion-detection helper.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Net;

using Basic.Data;
using Basic.Logging;
using Basic.Utils.Network;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Vivotek.Models.VivotekCam.Detection;


/// <summary>
/// Streams MJPEG over HTTP from a Vivotek camera. It accepts only a stream whose codec answer
/// mentions mjpeg, and it reads the frame size when camera motion detection is on.
/// </summary>
public class VivotekTcpFramesProducer : NetworkTcpStreamFramesProducer
{
    public VivotekTcpFramesProducer(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Fills cameraHost, controlPort and streamPath before calling the base Connect. When no stream
    /// path was found it returns false and never reaches the base.
    /// </summary>
    protected override bool Connect(CancellationToken token)
    {
        // The whole address is the fallback host when no host part can be split out, and "80" is
        // the fallback port. int.Parse throws if the port part is not numeric.
        cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // A StreamType other than BaseStream or ExtStream leaves streamPath as it was.
        if (subParams.StreamType == StreamTypes.BaseStream)
            streamPath = GetPrimaryStreamPath();
        else if (subParams.StreamType == StreamTypes.ExtStream)
            streamPath = GetSecondaryStreamPath();

        // GetStreamPath returns null on any empty answer, unparsable size or non-MJPEG codec, so
        // each of these ends the connect here.
        if (string.IsNullOrEmpty(streamPath))
            return false;

        // In Mpeg4RtspSource the matching line runs after GetStreamPath has replaced controlPort with
        // the camera's RTSP port, so there the address carries that port. Keep path lookup before
        // URL building in both classes.
        streamUrl = string.Format("http://{0}:{1}{2}", cameraHost, controlPort, streamPath);

        return base.Connect(token);
    }


    /// <summary>
    /// Определение адреса камеры, с которой следует получать поток для Vivotek выполняется без ONVIF. 
    /// Используется только MJPEG на порту 80. 
    /// </summary>
    protected override string GetPrimaryStreamPath()
    {
        // The s0 parameters describe the camera's first stream. The request goes to
        // conParams.Address, so it carries host and port together.
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_http_s0_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_resolution", conParams.Address);
        return GetStreamPath(codecRequest, accessNameRequest, resolutionRequest);
    }

    protected override string GetSecondaryStreamPath()
    {
        // Same three queries as the primary lookup, but for the s1 stream.
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_http_s1_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_resolution", conParams.Address);
        return GetStreamPath(codecRequest, accessNameRequest, resolutionRequest);
    }

    /// <summary>
    /// Runs the queries in a fixed order. The codec comes first, so a non-MJPEG stream fails before
    /// any other request is made. Resolution is read only when camera motion detection is on, and
    /// the access name comes last. On success the result is the access name with a leading slash,
    /// ready to follow host and port in the URL.
    /// </summary>
    string GetStreamPath(string codecRequest, string accessNameRequest, string resolutionRequest)
    {
        string codecType = CameraHttpClient3.GetResponse(CameraCredentials, codecRequest); // codec type
        Logger.Trace("Definition Codec type." + Environment.NewLine + "Request: " + codecRequest + Environment.NewLine + "Answer: " + codecType);
        // Contains is a case-sensitive substring match on the whole answer, so the answer must
        // include lowercase mjpeg.
        if (String.IsNullOrEmpty(codecType) || !codecType.Contains("mjpeg"))
            return null;

        if (conParams.IsCamMDEnabled)
        {
            string currentResolution = CameraHttpClient3.GetResponse(CameraCredentials, resolutionRequest); // current resolution
            Logger.Trace("Determining the current resolution for the current stream." + Environment.NewLine + "Request: " + resolutionRequest + Environment.NewLine + "Answer: " + currentResolution);
            if (string.IsNullOrEmpty(currentResolution))
                return null;

            // The delimiters select the text between the quote after '=' and the 'x' as the width.
            // The second call anchors on that width text and takes what lies between 'x' and the
            // closing quote as the height.
            string width = ResponseParser.ExtractValue(currentResolution, "=", new char[] { '\'' }, new char[] { 'x' });
            string height = ResponseParser.ExtractValue(currentResolution, width, new char[] { 'x' }, new char[] { '\'' });
            // Both TryParse calls run even if the first fails. A failed TryParse leaves its field
            // at zero, and the method then returns null.
            bool widthParsed = Double.TryParse(width, out frameWidth);
            bool heightParsed = Double.TryParse(height, out frameHeight);
            if (!widthParsed || !heightParsed)
                return null;
        }

        string accessName = CameraHttpClient3.GetResponse(CameraCredentials, accessNameRequest); // mediaputi
        Logger.Trace("Definition Mediaputi." + Environment.NewLine + "Request: " + accessNameRequest + Environment.NewLine + "Answer: " + accessName);
        if (string.IsNullOrEmpty(accessName))
            return null;

        // The value between the quotes after '=' becomes the path, so an access name X yields /X.
        return "/" + ResponseParser.ExtractValue(accessName, "=", new char[] { '\'' }, new char[] { '\'' });
    }
    #region CameraSettings


    /// <summary>
    /// Writes the configured resolution and MJPEG frame rate through setparam.cgi, each only when
    /// its IsUsingCam flag is false. The current resolution is read first, and an empty answer
    /// skips every write. The camera's replies are only logged.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));


        string paramPrefix = null;
        if (subParams.StreamType == StreamTypes.BaseStream)
            paramPrefix = "videoin_c0_s0_";
        else if (subParams.StreamType == StreamTypes.ExtStream)
            paramPrefix = "videoin_c0_s1_";

        // The block is entered when at least one of the three IsUsingCam flags is false.
        if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting)
        {
            string request = null;
            string currentResolution = CameraHttpClient3.GetResponse(credential, "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?" + paramPrefix + "resolution");
            Logger.Trace("Definition of current resolution." + Environment.NewLine + "Request: http://" + conParams.Address + paramPrefix + "resolution" + Environment.NewLine + "Answer: " + currentResolution);
            if (!string.IsNullOrEmpty(currentResolution))
            {
                if (!subParams.IsUsingCamResolutionSetting)
                {
                    // A current value containing 'x' means the camera takes a numeric size, so the
                    // configured size string is sent without its first three characters. Otherwise
                    // the camera uses named sizes, and the configured width picks one.
                    if (currentResolution.Contains("x"))
                    {
                        request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Substring(3));
                    }
                    else
                    {
                        int index = ResolutionFormatter.ToResolutionString(subParams.VideoResolution).IndexOf("x");
                        // The width is the digits from index 3 up to the 'x'. For example, 320
                        // gives QCIF, 640 gives CIF, and 704 or more gives 4CIF; the boundaries
                        // are 352 and 704.
                        int kooRes = int.Parse(ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Substring(3, index - 3));

                        if (kooRes < 352)
                            request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, "QCIF");
                        else if (kooRes >= 352 && kooRes < 704)
                            request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, "CIF");
                        else if (kooRes >= 704)
                            request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, "4CIF");
                    }

                    string response = CameraHttpClient3.GetResponse(credential, request);
                    Logger.Trace("Change permission." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + response);
                }

                if (!subParams.IsUsingCamFrameRateSetting)
                {
                    // The frame rate goes to the mjpeg_maxframe parameter of the same stream
                    // prefix, written as LiveFrameRate's string form.
                    request = string.Format("http://{0}{1}mjpeg_maxframe={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, subParams.LiveFrameRate);
                    string response = CameraHttpClient3.GetResponse(credential, request);
                    Logger.Trace("Shift FPS." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + response);
                }
            }
        }
    }
    #endregion CameraSettings
}

/// <summary>
/// Network-Rtsp-AccessName = string32 = live.sdp (Путь) Необходимо использовать этот путь при передаче видеопотока.
/// Camera-Rtsp-VideoCodecType = string8 = Let's use MPEG4
/// </summary>
public class Mpeg4RtspSource : RtspStreamSourceBase
{
    public Mpeg4RtspSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Same flow as the HTTP producer's Connect, but the URL uses the rtsp scheme. The port in it
    /// is whatever controlPort holds after the path lookup.
    /// </summary>
    protected override bool Connect(CancellationToken token)
    {
        cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == StreamTypes.BaseStream)
            streamPath = GetPrimaryStreamPath();
        else if (subParams.StreamType == StreamTypes.ExtStream)
            streamPath = GetSecondaryStreamPath();

        if (string.IsNullOrEmpty(streamPath))
            return false;

        streamUrl = string.Format("rtsp://{0}:{1}{2}", cameraHost, controlPort, streamPath);

        return base.Connect(token);
    }

    #region UDP CODEC

    /// <summary>
    /// Определение адреса камеры, с которой следует получать поток для Vivotek выполняется без ONVIF. 
    /// Используется только CODEC. 
    /// Для определения на каком порту CODEC поддерживается используется параметр network_rtsp_port.
    /// Дальше определяется путь к CODEC, зависящий от номера потока, через обращение к network_rtsp_s0_accessname или network_rtsp_s1_accessname.
    /// </summary>
    protected override string GetPrimaryStreamPath()
    {
        // The RTSP port is a camera-wide parameter, so the primary and secondary lookups send the
        // same port query.
        string portRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_port", conParams.Address);
        string codecRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_codectype", conParams.Address);
        string accessNameRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_s0_accessname", conParams.Address);
        string resolutionRequest = string.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s0_resolution", conParams.Address);
        return GetStreamPath(portRequest, codecRequest, accessNameRequest, resolutionRequest);
    }


    protected override string GetSecondaryStreamPath()
    {
        string portRequest = String.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_port", conParams.Address);
        string codecRequest = String.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_codectype", conParams.Address);
        string accessNameRequest = String.Format("http://{0}/cgi-bin/operator/getparam.cgi?network_rtsp_s1_accessname", conParams.Address);
        string resolutionRequest = String.Format("http://{0}/cgi-bin/operator/getparam.cgi?videoin_c0_s1_resolution", conParams.Address);
        return GetStreamPath(portRequest, codecRequest, accessNameRequest, resolutionRequest);
    }

    /// <summary>
    /// Queries the port, codec, optional resolution and access name in that order. controlPort is
    /// overwritten before the codec check, so it stays changed even when a later step returns null.
    /// </summary>
    string GetStreamPath(string portRequest, string codecRequest, string accessNameRequest, string resolutionRequest)
    {
        string portAnswer = CameraHttpClient3.GetResponse(CameraCredentials, portRequest);
        Logger.Trace("Definition Port." + Environment.NewLine + "Request: " + portRequest + Environment.NewLine + "Answer: " + portAnswer);
        if (string.IsNullOrEmpty(portAnswer))
            return null;

        // The quoted port value replaces the HTTP control port. int.Parse throws here, rather than
        // returning null, when that value is not a number.
        controlPort = int.Parse(ResponseParser.ExtractValue(portAnswer, "=", new char[] { '\'' }, new char[] { '\'' }));

        string codecType = CameraHttpClient3.GetResponse(CameraCredentials, codecRequest); // codec type
        Logger.Trace("Definition Codec type." + Environment.NewLine + "Request: " + codecRequest + Environment.NewLine + "Answer: " + codecType);
        // Requires lowercase mpeg4 in the codec answer; an MJPEG or other stream yields null.
        if (String.IsNullOrEmpty(codecType) || !codecType.Contains("mpeg4"))
            return null;

        if (conParams.IsCamMDEnabled)
        {
            string currentResolution = CameraHttpClient3.GetResponse(CameraCredentials, resolutionRequest); // current resolution
            Logger.Trace("Determining the current resolution for the current stream." + Environment.NewLine + "Request: " + resolutionRequest + Environment.NewLine + "Answer: " + currentResolution);
            if (string.IsNullOrEmpty(currentResolution))
                return null;

            // Parsed with the same delimiters as in the HTTP producer, but the size is stored in
            // videoWidth and videoHeight.
            string width = ResponseParser.ExtractValue(currentResolution, "=", new char[] { '\'' }, new char[] { 'x' });
            string height = ResponseParser.ExtractValue(currentResolution, width, new char[] { 'x' }, new char[] { '\'' });
            bool widthParsed = Double.TryParse(width, out videoWidth);
            bool heightParsed = Double.TryParse(height, out videoHeight);
            if (!widthParsed || !heightParsed)
                return null;
        }

        string accessName = CameraHttpClient3.GetResponse(CameraCredentials, accessNameRequest); // mediaputi
        Logger.Trace("Definition Mediaputi." + Environment.NewLine + "Request: " + accessNameRequest + Environment.NewLine + "Answer: " + accessName);
        if (string.IsNullOrEmpty(accessName))
            return null;

        return "/" + ResponseParser.ExtractValue(accessName, "=", new char[] { '\'' }, new char[] { '\'' });
    }
    #endregion UDP CODEC

    #region CameraSettings


    /// <summary>
    /// Same writes and conditions as the HTTP producer's settings method, except that the frame
    /// rate goes to mpeg4_maxframe.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));


        string paramPrefix = null;
        if (subParams.StreamType == StreamTypes.BaseStream)
            paramPrefix = "videoin_c0_s0_";
        else if (subParams.StreamType == StreamTypes.ExtStream)
            paramPrefix = "videoin_c0_s1_";

        if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting)
        {
            string request = null;
            string currentResolution = CameraHttpClient3.GetResponse(credential, "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?" + paramPrefix + "resolution");
            Logger.Trace("Definition of current resolution." + Environment.NewLine + "Request: http://" + conParams.Address + paramPrefix + "resolution" + Environment.NewLine + "Answer: " + currentResolution);
            if (!string.IsNullOrEmpty(currentResolution))
            {
                if (!subParams.IsUsingCamResolutionSetting)
                {
                    if (currentResolution.Contains("x"))
                    {
                        request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Substring(3));
                    }
                    else
                    {
                        int index = ResolutionFormatter.ToResolutionString(subParams.VideoResolution).IndexOf("x");
                        int kooRes = int.Parse(ResolutionFormatter.ToResolutionString(subParams.VideoResolution).Substring(3, index - 3));

                        if (kooRes < 352)
                            request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, "QCIF");
                        else if (kooRes >= 352 && kooRes < 704)
                            request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, "CIF");
                        else if (kooRes >= 704)
                            request = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, "4CIF");
                    }

                    string response = CameraHttpClient3.GetResponse(credential, request);
                    Logger.Trace("Change permission." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + response);
                }

                if (!subParams.IsUsingCamFrameRateSetting)
                {
                    request = string.Format("http://{0}{1}mpeg4_maxframe={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + paramPrefix, subParams.LiveFrameRate);
                    string response = CameraHttpClient3.GetResponse(credential, request);
                    Logger.Trace("Shift FPS." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + response);
                }
            }
        }
    }
    #endregion CameraSettings
}

/// <summary>
/// Leaves the RTSP session to its base class and supplies the port and access path, which
/// CgiParamClient reads from admin getparam pages. When camera motion detection is on, it also
/// passes each received chunk to a detection helper.
/// </summary>
public class VivotekUdpV3CodecFramesProducer : RtspStreamBase
{
    /// <summary>
    /// The first placeholder is the zero-based channel and the second is the stream index.
    /// </summary>
    const string MultiChannelAccessNameQuery = "/cgi-bin/admin/getparam.cgi?network_rtsp_c{0}_s{1}_accessname";
    const string AccessNameQuery = "/cgi-bin/admin/getparam.cgi?network_rtsp_s{0}_accessname";
    readonly CgiParamClient paramClient;
    /// <summary>
    /// Created on the first received chunk when motion detection is on, and set back to null in
    /// ReleaseResources, so a chunk arriving after release builds a new helper.
    /// </summary>
    VivotekCamDetectionHelper detectionHelper;

    public VivotekUdpV3CodecFramesProducer(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        paramClient = new CgiParamClient(conParams);
        // With camera motion detection enabled, the RTPExPlayer player is loaded at construction,
        // before any data arrives.
        if (conParams.IsCamMDEnabled)
        {
            PlayerRegistry.LoadPlayer("RTPExPlayer"); // load library
        }
    }

    protected override int GetRtspPort()
    {
        // The port is returned exactly as GetIntParam gives it; this method has no fallback value.
        int rtspPort = paramClient.GetIntParam("/cgi-bin/admin/getparam.cgi?network_rtsp_port");

        return rtspPort;
    }

    protected override string GetAccessPath()
    {
        string accessPath;
        // The enum's numeric value is used directly as the s index in the query.
        int streamIndex = (int)subParams.StreamType;

        if (conParams.IsMultiChannelServer)
        {
            // ChannelNum counts from 1 while the c index counts from 0, so channel 1 queries
            // network_rtsp_c0_s{n}_accessname.
            string multiChannelRequest = string.Format(MultiChannelAccessNameQuery, conParams.ChannelNum - 1, streamIndex);
            accessPath = "/" + paramClient.GetStringParam(multiChannelRequest);

            return accessPath;
        }

        string request = string.Format(AccessNameQuery, streamIndex);
        // Single-channel cameras use the query without a channel index. The result gets a leading
        // slash in both branches.
        accessPath = "/" + paramClient.GetStringParam(request);

        return accessPath;
    }

    protected override void OnDataReceived(ByteDataChunk chunk)
    {
        // With motion detection off, chunks are ignored here.
        if (!base.ConParams.IsCamMDEnabled)
        {
            return;
        }
        if (detectionHelper == null)
        {
            // Initialize runs before the first ProcessDetectionData call. The helper receives the
            // stream format and the two motion callbacks.
            detectionHelper = new VivotekCamDetectionHelper(base.ConParams, base.subParams.StreamFormat, OnMotionDetected, OnMotionStopped);
            detectionHelper.Initialize();
        }
        detectionHelper.ProcessDetectionData(chunk);
    }

    protected override void ReleaseResources()
    {
        // The helper is freed and cleared before the base releases its own resources. The null
        // check covers streams that never received a chunk.
        if (conParams.IsCamMDEnabled && detectionHelper != null)
        {
            detectionHelper.FreeResources();
            detectionHelper = null;
        }
        base.ReleaseResources();
    }
}
