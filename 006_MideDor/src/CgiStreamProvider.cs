/*
 * Supplies a camera stream through the cgiStream HTTP interface and pushes resolution, compression
 * and frame-rate choices to the camera. OpenStream fills the host, port and stream number from the
 * connection address before handing over to the base class. SetCameraSettings handles each of
 * those three settings that is not left to the camera. For each one, it reads the stream's current
 * values with the 00030102 command, replaces one value and writes the full set back with 00030101,
 * logging the request and the reply. The values are read again before each write, so a later write
 * starts from what the camera reports after the previous one.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Web;
using Basic.Utils.Network;
using Basic.Data;
using MarkupFieldReader = TextParser;

public class CgiStreamProvider : HeaderedStreamBase
{
    public CgiStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams): base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        // int.Parse throws if the port part of the address is not numeric; "80" is passed as the
        // fallback value for the port.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // All three fields are set before base.OpenStream is called.
        streamId = 2;
        return base.OpenStream(b);
    }

    protected string GetLiveUrl()
    {
        return null;
    }

    protected string GetPlaybackUrl()
    {
        return null;
    }

    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {

        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        int pos;
        string html = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));
        // The main stream maps to block "1" of the reply and any other stream type to "2"; the
        // same id is sent back in the write requests.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            streamId = "1";
        else
            streamId = "2";
        // If no block for this stream is found, IndexOf gives -1 and the reply is read uncut.
        pos = html.IndexOf("<STREAMID>" + streamId);
        if (pos >= 0)
            html = html.Substring(pos);
        // Each field is looked up in the text cut at this stream's block, with '>' and '<' passed
        // as delimiters, so values in earlier blocks are never read.
        currentStreamType =  MarkupFieldReader.GetFieldValue(html, "FORMAT", new char[] {'>'},new char[]{'<'});
        currentResolution =  MarkupFieldReader.GetFieldValue(html, "RESOLUTION", new char[] {'>'},new char[]{'<'});
        currentFrameRate =  MarkupFieldReader.GetFieldValue(html, "FRAMERATE", new char[] {'>'},new char[]{'<'});
        currentQuality =  MarkupFieldReader.GetFieldValue(html, "QUALITY", new char[] {'>'},new char[]{'<'});
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Each of the three blocks runs only when its IsUsingCam flag is false. Each block fetches
        // fresh settings first, so the write resends the camera's other values unchanged.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // Only RESOLUTION changes here: ResolutionFormatter turns subParams.VideoResolution
            // into the code sent in the request, and the other fields are the ones just read.
            string currentResolutionString = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

            string request =
                string.Format(
                    "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, currentResolutionString, currentQuality, currentFrameRate);

            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + request);
            string answer = CameraHttpClient3.SendRequest(credentials, request);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + answer);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // CompressionLevel is scaled by 10 and mapped into eight quality steps. Level 0 gives
            // 0 and quality 1, level 5 gives 50 and quality 21, level 8 gives 80 and quality 40.
            // Any result of 84 or more, or below 0, gives 50.
            int quality = subParams.CompressionLevel * 10;
            if (quality >= 0 && quality < 12) quality = 1;
            else if (quality >= 12 && quality < 24) quality = 3;
            else if (quality >= 24 && quality < 36) quality = 8;
            else if (quality >= 36 && quality < 48) quality = 14;
            else if (quality >= 48 && quality < 60) quality = 21;
            else if (quality >= 60 && quality < 72) quality = 29;
            else if (quality >= 72 && quality < 84) quality = 40;
            else quality = 50;

            // The mapped quality replaces QUALITY, while format, resolution and frame rate go back
            // as read.
            string request =
                string.Format(
                    "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, currentResolution, quality, currentFrameRate);

            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);
            string answer = CameraHttpClient3.SendRequest(credentials, request);
            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + answer);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // subParams.LiveFrameRate is written as FRAMERATE with no conversion, formatted by
            // string.Format as it stands.
            string request =
                string.Format(
                    "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);

            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);
            string answer = CameraHttpClient3.SendRequest(credentials, request);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + answer);
        }
    }
}
