/*
 * Opens the camera's second stream over the session from CgiStreamBase and pushes sub-stream
 * settings to the camera through its CGI interface. OpenStream splits conParams.Address into host
 * and port and always uses stream id 2. SetCameraSettings is called on its own. It reads the
 * current stream settings with GetCurrentSettings and writes them back with one field replaced,
 * once for each of resolution, compression and frame rate that is not taken from the camera.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Net;
using Gardalor;
using XmlFuncs = TextParser;

public class FixedSubStreamCgiStream : CgiStreamBase
{
    public FixedSubStreamCgiStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // The port defaults to "80" when the address has none; Int32.Parse throws if the port part
        // is not a number.
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        // Stream 2 is chosen here whatever subParams.StreamType says, unlike GetCurrentSettings,
        // which picks 1 for Main.
        streamId = 2;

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
    /// Sends the read command for stream settings and returns, as text for SetCameraSettings to
    /// write back, the current format, resolution, frame rate and quality of the stream chosen by
    /// subParams.StreamType.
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
            // Main maps to "1"; every other stream type maps to "2".
            streamId = "1";
        }
        else
        {
            streamId = "2";
        }

        // If this stream's tag is missing from the reply, IndexOf gives -1 and the reply is read uncut.
        var streamTagIndex = reply.IndexOf("<STREAMID>" + streamId);
        if (streamTagIndex >= 0)
            reply = reply.Substring(streamTagIndex);
        // Cutting the reply at this stream's tag makes each field lookup find this stream's value
        // before any other stream's.
        currentStreamType = XmlFuncs.GetFieldValue(reply, "FORMAT", new char[] { '>' }, new char[] { '<' });
        currentResolution = XmlFuncs.GetFieldValue(reply, "RESOLUTION", new char[] { '>' }, new char[] { '<' });
        currentFrameRate = XmlFuncs.GetFieldValue(reply, "FRAMERATE", new char[] { '>' }, new char[] { '<' });
        currentQuality = XmlFuncs.GetFieldValue(reply, "QUALITY", new char[] { '>' }, new char[] { '<' });
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cred = new NetworkCredential(conParams.Login, conParams.Password);
        var addr = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // Parsing the port can throw before any request is sent, as in OpenStream.
        var port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;

        if (!subParams.IsUsingCamResolutionSetting)
        {
            // Settings are read again in each branch, so each request is built from what the
            // camera reports at that point, which includes an earlier branch's change if the
            // camera applied it.
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // Only the resolution is replaced; format, quality and frame rate go back as they were
            // read.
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

            // CompressionLevel is scaled by 10 and bucketed in steps of 12 onto the camera's
            // quality values; for example a level of 5 gives 50, which falls in 48 up to 60 and
            // sends 21. Negative results and anything from 84 up fall to the last branch and send
            // 50.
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
            // The frame rate comes straight from subParams.LiveFrameRate with no range check; the
            // other fields are the ones just read.
            string request = string.Format(@"http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
            conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);

            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(cred, request);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + response);
        }
    }
}
