using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

/// <summary>
/// RTSP source whose port the camera reports over HTTP. It also holds static helpers that send
/// resolution, compression and frame rate as Param.cgi update requests.
/// </summary>
public class RtspCameraProvider : RtspCameraBase
{
    public RtspCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _VguUVGFDd6PlRCkIJdZAmBbwHGC = true;
        _R1GsaFWJfsYehoiTxF8JGr8rRrk = false;
        _sr2l7e6HTfl5MxNsWzwAKt0fmad = false;
    }

    /// <summary>
    /// Host and port (default 554) are parsed before the Main-stream query. The queried port can
    /// then overwrite the parsed one before the URL is built.
    /// </summary>
    protected override bool _bMA9q4AD4EFFO8mWngcgmtXeBRD(CancellationToken token)
    {
        _7Z6GkeiL76dS2AJdJd4hvAySxsA = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.IpOrHost, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "554"));
        _0Vhk0M0JF7rZxC2YySP6wxQZjSG = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Service, string.Empty);


        if (subParams.StreamType == StreamTypes.Main)
            GetRtspPath();

        // The URL holds only host and port, because GetRtspPath returns null and supplies no path.
        _0cpvNt86w0SMbkDDC4xVyqCESpH = string.Format("rtsp://{0}:{1}", _7Z6GkeiL76dS2AJdJd4hvAySxsA, controlPort);

        return base._bMA9q4AD4EFFO8mWngcgmtXeBRD(token);
    }

    protected override string GetRtspPath()
    {
        QueryRtspPort();
        return null;
    }

    protected override string GetStreamOptions()
    {
        return null;
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException if the reply lacks rtp.rtspport. A non-numeric value
    /// sets controlPort to 0 through TryParse.
    /// </summary>
    private void QueryRtspPort()
    {
        Dictionary<string, string> parameters = CameraHttpClient3._qGAJcNHh8XeIyjpymBVaaipgTTN(CameraCredentials, string.Format("http://{0}{1}", conParams.Address,"/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
        var res = parameters["rtp.rtspport"];
        int.TryParse(res, out controlPort);
    }

    //----------------------------------------------------------------------------
    //Установка Setting
    //----------------------------------------------------------------------------

    /// <summary>
    /// Установка настроек камеры для H264-кодека
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Settings are sent in a fixed order: resolution, then compression, then frame rate. Each
        // is sent only when its IsUsingCam flag is false.
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.IpOrHost, conParams.Address);
        int port = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "80"));

        try
        {
            if (!subParams.IsUsingCamResolutionSetting)
            {
                string res = ResolutionFormatter._PooVdFnsDlUkZR6wxIjtHXwYDie(subParams.VideoResolution);

                // Only these two sizes map to the camera codes 1 and 2. Any other size logs and
                // returns from the whole method, so compression and frame rate are not sent
                // either.
                if (res == "320x240")
                    res = "1";
                else if (res == "640x480")
                    res = "2";
                else
                {
                    Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Invalid resolution: " + res); return;
                }

                // conParams.Address is placed in the URL as given, including any port it contains.
                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, res);
                Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);

                var answ = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credentials, request);	//DoHttpCommandForCamera
                Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answ);
                ThreadHelper._6Q9SbWQXDFitv3IzN0VGBhz5yEg(1000);
            }

            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials);
            }

            if (!subParams.IsUsingCamFrameRateSetting)
            {
                SetFramerate(subParams, conParams, credentials, 1, 24);
            }

        }
        catch (Exception ex)
        {
            // The first failing request stops the remaining settings. The exception is only logged
            // and is not passed to the caller.
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Error changing the settings on the camera for the H264 codec:" + ex.Message);
        }
    }

    /// <summary>
    /// Установка настроек видеосервера для H264-кодека
    /// </summary>
    public static void SetNVSSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.IpOrHost, conParams.Address);
        int port = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "80"));

        try
        {
            if (!subParams.IsUsingCamResolutionSetting)
            {
                string res = ResolutionFormatter._PooVdFnsDlUkZR6wxIjtHXwYDie(subParams.VideoResolution);

                // The video server maps 352x240 to code 1 and 704x480 to code 3. Any other size
                // ends the method before compression and frame rate are sent.
                if (res == "352x240")
                    res = "1";
                else if (res == "704x480")
                    res = "3";
                else
                {
                    Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Invalid resolution: " + res); return;
                }

                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, res);
                Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);

                var answ = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credentials, request);	//DoHttpCommandForCamera
                Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answ);
                ThreadHelper._6Q9SbWQXDFitv3IzN0VGBhz5yEg(1000);
            }

            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials);
            }

            if (!subParams.IsUsingCamFrameRateSetting)
            {
                // The video server accepts up to 30 fps here, while the camera path accepts up to
                // 24.
                SetFramerate(subParams, conParams, credentials, 1, 30);
            }

        }
        catch (Exception ex)
        {
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Error changing settings on the video server for the H264 codec:" + ex.Message);
        }
    }

    /// <summary>
    /// Bounds are inclusive. With 1 and 24, rates 1 through 24 are sent, while 0 or 25 is only
    /// logged.
    /// </summary>
    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int minFps, int maxFps)
    {
        if (subParams.LiveFrameRate >= minFps && subParams.LiveFrameRate <= maxFps)
        {
            string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, subParams.LiveFrameRate);
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + request);

            var answ = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credentials, request);	//DoHttpCommandForCamera
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + answ);
            ThreadHelper._6Q9SbWQXDFitv3IzN0VGBhz5yEg(1000);
        }
        else
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Invalid value of FPS: " + subParams.LiveFrameRate.ToString());
    }

    private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials)
    {
        int val;
        // The level is inverted onto the bitrate parameter. Level 1 gives 10, level 10 gives 1,
        // and 0 or a negative level gives 10.
        if (subParams.CompressionLevel > 0)
            val = 10 - subParams.CompressionLevel + 1;
        else
            val = 10;


        string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.bitrate={1}", conParams.Address, val);
        Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: compression." + Environment.NewLine + "Request: " + request);

        var answ = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credentials, request);	//DoHttpCommandForCamera
        Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: compression." + Environment.NewLine + "Answer: " + answ);
        ThreadHelper._6Q9SbWQXDFitv3IzN0VGBhz5yEg(1000);
    }
}
