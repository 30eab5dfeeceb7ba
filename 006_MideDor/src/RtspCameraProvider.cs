/*
 * Opens an RTSP stream from a camera and pushes video settings to it over HTTP. OpenStream takes
 * the host, port (default 554) and media path from the connection address. For the main stream it
 * asks the camera for its RTSP port, then builds ContentBase and hands over to the base provider.
 * SetCameraSettings and SetNVSSettings send resolution, compression and frame-rate updates through
 * Param.cgi requests. Each step runs only when the matching camera-side setting is not in use, and
 * each request is followed by a one-second wait. Any exception is logged and stops the remaining
 * steps.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

public class RtspCameraProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    // Three switches for an RTSP client of its own (as MjpegCameraStream6 sets its UseMetadata, _UseTwoAudioTracks,
    // HasParameterSets to the same true/false/false); the built base decides them itself, nothing reads them.
    protected bool UseMetadata, _UseTwoAudioTracks, HasParameterSets;
    public RtspCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        UseMetadata = true;
        _UseTwoAudioTracks = false;
        HasParameterSets = false;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // If the address has no port, 554 is used, and the media path falls back to empty.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpOrHost, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
        auxiliaryText = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.MediaPath, string.Empty);


        // Only the main stream asks the camera. Its answer replaces the port parsed just above.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            GetRtspPath();

        // Built after the port may have been replaced, so it uses the queried RTSP port when one
        // was fetched.
        ContentBase = string.Format("rtsp://{0}:{1}", ipAddress, port);

        return base.OpenStream(token);
    }

    /// <summary>
    /// Always returns null, and OpenStream ignores the value. Its only effect is the port set by
    /// QueryRtspPort.
    /// </summary>
    protected string GetRtspPath()
    {
        QueryRtspPort();
        return null;
    }

    protected string GetStreamOptions()
    {
        return null;
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException if the reply lacks rtp.rtspport. A non-numeric value
    /// sets port to 0 through TryParse.
    /// </summary>
    private void QueryRtspPort()
    {
        // The whole conParams.Address goes into the URL as given, including any port it carries.
        Dictionary<string, string> parameters = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}{1}", conParams.Address,"/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
        var res = parameters["rtp.rtspport"];
        int.TryParse(res, out port);
    }

    //----------------------------------------------------------------------------
    //Установка Setting
    //----------------------------------------------------------------------------

    /// <summary>
    /// Установка настроек камеры для H264-кодека
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // The same credentials are used for every request in this method.
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpOrHost, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        try
        {
            // Each setting is sent only when the camera's own value is not chosen for it.
            if (!subParams.IsUsingCamResolutionSetting)
            {
                string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

                // Maps the formatted resolution to the camera's code: 320x240 becomes 1 and
                // 640x480 becomes 2.
                if (res == "320x240")
                    res = "1";
                else if (res == "640x480")
                    res = "2";
                else
                {
                    // Returning here also skips the compression and frame-rate steps.
                    Logger.Log("Invalid resolution: " + res); return;
                }

                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, res);
                Logger.Log("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);

                var answ = CameraHttpClient3.SendRequest(credentials, request);	//DoHttpCommandForCamera
                Logger.Log("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answ);
                // Waits one second after each change before the next request.
                ThreadHelper.Wait(1000);
            }

            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials);
            }

            if (!subParams.IsUsingCamFrameRateSetting)
            {
                // The camera accepts 1 to 24 fps. A value of 25 is logged as invalid and no
                // request is sent.
                SetFramerate(subParams, conParams, credentials, 1, 24);
            }

        }
        catch (Exception ex)
        {
            Logger.Log("Error changing the settings on the camera for the H264 codec:" + ex.Message);
        }
    }

    /// <summary>
    /// Установка настроек видеосервера для H264-кодека
    /// </summary>
    public static void SetNVSSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Works like SetCameraSettings but with the video server's codes and a 30 fps ceiling.
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpOrHost, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        try
        {
            if (!subParams.IsUsingCamResolutionSetting)
            {
                string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

                // 352x240 maps to code 1 and 704x480 to code 3. Any other size logs and returns
                // before compression and frame rate are set.
                if (res == "352x240")
                    res = "1";
                else if (res == "704x480")
                    res = "3";
                else
                {
                    Logger.Log("Invalid resolution: " + res); return;
                }

                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, res);
                Logger.Log("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);

                var answ = CameraHttpClient3.SendRequest(credentials, request);	//DoHttpCommandForCamera
                Logger.Log("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answ);
                ThreadHelper.Wait(1000);
            }

            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials);
            }

            if (!subParams.IsUsingCamFrameRateSetting)
            {
                // The video server accepts 1 to 30 fps, so 25 passes here although
                // SetCameraSettings rejects it.
                SetFramerate(subParams, conParams, credentials, 1, 30);
            }

        }
        catch (Exception ex)
        {
            Logger.Log("Error changing settings on the video server for the H264 codec:" + ex.Message);
        }
    }

    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int minFps, int maxFps)
    {
        // Both limits are inclusive. An out-of-range rate only logs and sends nothing.
        if (subParams.LiveFrameRate >= minFps && subParams.LiveFrameRate <= maxFps)
        {
            string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, subParams.LiveFrameRate);
            Logger.Log("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + request);

            var answ = CameraHttpClient3.SendRequest(credentials, request);	//DoHttpCommandForCamera
            Logger.Log("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + answ);
            ThreadHelper.Wait(1000);
        }
        else
            Logger.Log("Invalid value of FPS: " + subParams.LiveFrameRate.ToString());
    }

    private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials)
    {
        int val;
        // Inverts the level as 11 minus the level. For example, level 1 gives 10, level 3 gives 8
        // and level 10 gives 1, while zero or negative levels give 10.
        if (subParams.CompressionLevel > 0)
            val = 10 - subParams.CompressionLevel + 1;
        else
            val = 10;


        string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.bitrate={1}", conParams.Address, val);
        Logger.Log("Changing the settings on the camera: compression." + Environment.NewLine + "Request: " + request);

        var answ = CameraHttpClient3.SendRequest(credentials, request);	//DoHttpCommandForCamera
        Logger.Log("Changing the settings on the camera: compression." + Environment.NewLine + "Answer: " + answ);
        ThreadHelper.Wait(1000);
    }
}
