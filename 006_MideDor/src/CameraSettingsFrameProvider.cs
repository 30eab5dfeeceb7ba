/*
 * Pushes the application's chosen stream settings onto the camera through its CGI interface. It
 * handles resolution, compression and frame rate, but only those the substream parameters do not
 * leave to the camera. Each change first reads the camera's current values for the matching
 * stream. It then sends one complete settings command in which only the chosen value is replaced
 * and the others are echoed back, and logs both the request and the reply. OpenStream only
 * resolves host and port and selects stream index 2 before handing control to the base stream.
 */
using System;
using Gardalor.RealTimeFrameProviding;

public class CameraSettingsFrameProvider : HeaderedStreamBase2
{
    public CameraSettingsFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // The third argument acts as the fallback, so an address without a port gives 80, and a
        // bare address becomes the host. int.Parse throws if the port part is not numeric.
        this.ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        this.StreamIndex = 2;
        return base.OpenStream(token);
    }

    protected string GetStreamPath()
    {
        return null;
    }

    protected string GetStreamQuery()
    {
        return null;
    }

    /// <summary>
    /// Reads the camera's stream configuration and returns the format, resolution, frame rate and
    /// quality of the stream that subParams selects. The values stay as raw reply text so they can
    /// be sent back unchanged in a settings command.
    /// </summary>
    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams,
        out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        var credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        var host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        var response = CameraHttpClient3.SendRequest(credential, string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));
        // Primary maps to stream 1, and every other stream type maps to stream 2.
        streamId = (subParams.StreamType == Gardalor.StreamTypes.Primary) ? "1" : "2";
        // If the STREAMID section is absent, IndexOf returns -1 and the reply is read uncut.
        var sectionStart = response.IndexOf("<STREAMID>" + streamId);
        if (sectionStart >= 0)
            response = response.Substring(sectionStart);
        currentStreamType = ResponseParser.GetFieldValue(response, "FORMAT", new[] { '>' }, new[] { '<' });
        currentResolution = ResponseParser.GetFieldValue(response, "RESOLUTION", new[] { '>' }, new[] { '<' });
        currentFrameRate = ResponseParser.GetFieldValue(response, "FRAMERATE", new[] { '>' }, new[] { '<' });
        currentQuality = ResponseParser.GetFieldValue(response, "QUALITY", new[] { '>' }, new[] { '<' });
    }

    /// <summary>
    /// Each of the three blocks runs only when its IsUsingCam flag is false. Every block re-reads
    /// the settings before writing, so a later block echoes what the camera reports after the
    /// earlier write. For example, with resolution and frame rate both chosen, the frame-rate
    /// request carries the resolution code that was just set.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        var host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        string streamId;
        string currentStreamType;
        string currentResolution;
        string currentFrameRate;
        string currentQuality;
        if (!subParams.IsUsingCamResolutionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            // The resolution goes out as the code from ResolutionFormatter. Format, quality and
            // frame rate are echoed from the camera, so this request changes only the resolution.
            string resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            string request = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
            conParams.Address, streamId, currentStreamType, resolution, currentQuality, currentFrameRate);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(credential, request);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + response);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            // CompressionLevel is scaled by ten and sorted into one of eight quality values in
            // bands of 12. For example, level 3 gives 30, which falls in 24 to 35 and is sent as
            // 8. A scaled value below zero, or of 84 and more, is sent as 50.
            int compressionQuality = subParams.CompressionLevel * 10;
            if (compressionQuality >= 0 && compressionQuality < 12) compressionQuality = 1;
            else if (compressionQuality >= 12 && compressionQuality < 24) compressionQuality = 3;
            else if (compressionQuality >= 24 && compressionQuality < 36) compressionQuality = 8;
            else if (compressionQuality >= 36 && compressionQuality < 48) compressionQuality = 14;
            else if (compressionQuality >= 48 && compressionQuality < 60) compressionQuality = 21;
            else if (compressionQuality >= 60 && compressionQuality < 72) compressionQuality = 29;
            else if (compressionQuality >= 72 && compressionQuality < 84) compressionQuality = 40;
            else compressionQuality = 50;
            string request = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
            conParams.Address, streamId, currentStreamType, currentResolution, compressionQuality, currentFrameRate);
            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(credential, request);
            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + response);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            // LiveFrameRate is inserted as string.Format renders it, with no mapping as the
            // compression block has; the other fields are echoed from the camera.
            string request = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(credential, request);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + response);
        }
    }
}
