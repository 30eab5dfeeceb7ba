/*
 * Opens a camera stream through EpnStreamProvider and pushes stream settings to the camera through
 * its CGI interface. OpenStream splits conParams.Address into host and port and picks device
 * number 1 for the main stream and 2 otherwise, then hands over to the base class.
 * SetCameraSettings is a static call separate from streaming. It reads the camera's current
 * settings and writes them back with one field replaced, once for each of resolution, compression
 * and frame rate that is not taken from the camera.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Net;
using Gardalor;
using XmlFuncs = TextParser;

public class ModeSwitchingCgiStream : EpnStreamProvider
{
    public ModeSwitchingCgiStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // Without a port in the address "80" is used; a port part that is not a number makes
        // Int32.Parse throw before base.OpenStream runs.
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        // Main maps to device 1 and every other stream type to 2, the same split
        // GetCurrentSettings uses for its stream id.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            _deviceNumber = 1;
        }
        else
        {
            _deviceNumber = 2;
        }

        return base.OpenStream(b);
    }

    protected string Service_GetUrl()
    {
        return null;
    }

    protected string ServiceUrl_GetResp()
    {
        return null;
    }

    /// <summary>
    /// Queries the camera for its stream settings and returns, as text, the format, resolution,
    /// frame rate and quality of the stream that subParams.StreamType selects. streamId is returned
    /// too, so the write request addresses the same stream.
    /// </summary>
    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId,
        out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        var cred = new NetworkCredential(conParams.Login, conParams.Password);
        var addr = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        var port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        var reply = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            streamId = "1";
        }
        else
        {
            streamId = "2";
        }

        // The reply lists several streams; cutting the text at this stream's tag makes the field
        // lookups below find this stream's values first. If the tag is absent, IndexOf returns -1
        // and the reply is read uncut.
        var streamTagIndex = reply.IndexOf("<STREAMID>" + streamId);
        if (streamTagIndex >= 0)
            reply = reply.Substring(streamTagIndex);
        currentStreamType = XmlFuncs.GetFieldValue(reply, "FORMAT", new char[] { '>' }, new char[] { '<' });
        currentResolution = XmlFuncs.GetFieldValue(reply, "RESOLUTION", new char[] { '>' }, new char[] { '<' });
        currentFrameRate = XmlFuncs.GetFieldValue(reply, "FRAMERATE", new char[] { '>' }, new char[] { '<' });
        currentQuality = XmlFuncs.GetFieldValue(reply, "QUALITY", new char[] { '>' }, new char[] { '<' });
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cred = new NetworkCredential(conParams.Login, conParams.Password);
        var addr = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        var port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;

        // The three branches run in this order and each stands alone: every flag that is false
        // triggers one read and one write, so all three false means three read and write pairs.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            // Reading again inside each branch builds the request from what the camera reports at
            // that moment, which reflects an earlier branch's write if the camera applied it.
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            currentResolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            string request = string.Format(@"http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
            conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, currentFrameRate);

            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(cred, request);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + response);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // Level times 10 is matched against steps of 12; for example a level of 3 gives 30, in
            // 24 up to 36, and sends 8 as QUALITY. Level 9 gives 90 and falls through to 50, as
            // does any negative result.
            var primComprTmp = subParams.CompressionLevel * 10;
            if (primComprTmp >= 0 && primComprTmp < 12) primComprTmp = 1;
            else if (primComprTmp >= 12 && primComprTmp < 24) primComprTmp = 3;
            else if (primComprTmp >= 24 && primComprTmp < 36) primComprTmp = 8;
            else if (primComprTmp >= 36 && primComprTmp < 48) primComprTmp = 14;
            else if (primComprTmp >= 48 && primComprTmp < 60) primComprTmp = 21;
            else if (primComprTmp >= 60 && primComprTmp < 72) primComprTmp = 29;
            else if (primComprTmp >= 72 && primComprTmp < 84) primComprTmp = 40;
            else primComprTmp = 50;

            string request = string.Format(@"http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
            conParams.Address, streamId, currentStreamType, currentResolution, primComprTmp, currentFrameRate);

            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(cred, request);
            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + response);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            // Only FRAMERATE changes here, taken from subParams.LiveFrameRate as given; format,
            // resolution and quality are the values just read.
            string request = string.Format(@"http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
            conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);

            // Request and response are both logged and the response is not checked, so a rejected
            // change shows up only in the logged response.
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(cred, request);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + response);
        }
    }
}
