/*
 * Opens a CGI camera stream and pushes resolution, compression and frame-rate settings to the
 * camera over HTTP. OpenStream takes the IP and port from the connection address, picks channel 1
 * or 2 by stream type, and then runs the base open. SetCameraSettings runs up to three independent
 * write steps, one for each setting the caller does not leave to the camera. Each step first calls
 * GetCurrentSettings to read the stream's present values, then sends a write query that sends them
 * back unchanged except for the one setting being changed. The request and the reply of every
 * write are logged.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using XmlWorks = TextParser;

public class CgiStreamProvider2 : StreamProviderBase6
{
    public CgiStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // The IP part defaults to the whole address, and the port defaults to "80" when the
        // address names none. int.Parse throws if the port text is not a number.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // The main (analytical) stream uses channel 1, every other stream type uses channel 2;
        // GetCurrentSettings picks stream ids the same way, so the two must change together.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            channel = 1;
        }
        else
        {
            channel = 2;
        }
        
        // ipAddress, port and channel are all assigned before the base open runs.
        return base.OpenStream(token);
    }

    protected string GetAccessPath()
    {
        return null;
    }

    protected string GetAccessKey()
    {
        return null;
    }
    
    /// <summary>
    /// Reads the present FORMAT, RESOLUTION, FRAMERATE and QUALITY values of one stream from a
    /// single settings query. It also hands back the stream id it used, so the write addresses the
    /// same stream.
    /// </summary>
    private static void GetCurrentSettings(
        ConnectionParameters conParams, SubStreamParameters subParams,
        out string streamId, out string currentStreamType,
        out string currentResolution, out string currentFrameRate,
        out string currentQuality)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string sourceIpAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int sourcePort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // The whole address, port included, goes into the URL, and the reply is handled as plain
        // text.
        var getSettingsResponse = CameraHttpClient3.SendRequest(
            credentials,
            string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));

        // Same stream id rule as Connect: "1" for the main (analytical) stream, "2" otherwise.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            streamId = "1";
        }
        else
        {
            streamId = "2";
        }

        // If the reply has no block for this stream id, IndexOf returns -1 and the reply is read
        // uncut. Cutting the reply here makes the field lookups below read
        // this stream's values, not an earlier stream's.
        int resultStart = getSettingsResponse.IndexOf("<STREAMID>" + streamId);
        if (resultStart >= 0)
            getSettingsResponse = getSettingsResponse.Substring(resultStart);
        currentStreamType = XmlWorks.GetFieldValue(getSettingsResponse, "FORMAT", new[] { '>' }, new[] { '<' });
        currentResolution = XmlWorks.GetFieldValue(getSettingsResponse, "RESOLUTION", new[] { '>' }, new[] { '<' });
        currentFrameRate = XmlWorks.GetFieldValue(getSettingsResponse, "FRAMERATE", new[] { '>' }, new[] { '<' });
        currentQuality = XmlWorks.GetFieldValue(getSettingsResponse, "QUALITY", new[] { '>' }, new[] { '<' });
    }

    /// <summary>
    /// Writes only the settings whose IsUsingCam…Setting flag is false; with all three flags true,
    /// no request is sent. Each step reads the camera again before writing, so a later step carries
    /// whatever the camera reports after the earlier step's write, not the values from before it.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string sourceIpAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int sourcePort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string streamId;
            string currentStreamType;
            string currentResolution;
            string currentFrameRate;
            string currentQuality;
            GetCurrentSettings(conParams, subParams,
                out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // Only RESOLUTION takes a new value here; FORMAT, QUALITY and FRAMERATE are sent back
            // as they were read.
            string newResolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            
            string setSettingsQuery = string.Format(
                "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101" +
                "<STREAMID>{1}" +
                "<ENABLE>TRUE</ENABLE>" +
                "<TVOUTPUT>FALSE</TVOUTPUT>" +
                "<FORMAT>{2}</FORMAT>" +
                "<RESOLUTION>{3}</RESOLUTION>" +
                "<QUALITY>{4}</QUALITY>" +
                "<FRAMERATE>{5}</FRAMERATE>" +
                "</STREAMID></CMD>",
                conParams.Address,
                streamId,
                currentStreamType,
                newResolution,
                currentQuality,
                currentFrameRate
                );
            // The request is logged before it is sent and the reply after it, so a request that
            // throws still leaves its query in the log.
            Logger.Log("Смена настроек на камере: разрешение." +
                Environment.NewLine +
                "Запрос: " + setSettingsQuery);
            var setSettingsResponse = CameraHttpClient3.SendRequest(credentials, setSettingsQuery);
            Logger.Log("Смена настроек на камере: разрешение." +
                Environment.NewLine +
                "Ответ: " + setSettingsResponse);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            string streamId;
            string currentStreamType;
            string currentResolution;
            string currentFrameRate;
            string currentQuality;
            GetCurrentSettings(conParams, subParams,
                out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // The compression level is scaled by ten and mapped, in bands 12 wide, to the camera
            // quality value. For example, level 3 gives 30, which falls in 24–35 and sends 8.
            // Level 9 gives 90, which passes every band and sends 50. A negative level matches no
            // band and also sends 50.
            int newQualityVal = subParams.CompressionLevel * 10;

            // Levels 0 and 1 (scaled to 0 and 10) both give 1.
            if (newQualityVal >= 0 && newQualityVal < 12)
            {
                newQualityVal = 1;
            }
            else
            if (newQualityVal >= 12 && newQualityVal < 24)
            {
                newQualityVal = 3;
            }
            else
            if (newQualityVal >= 24 && newQualityVal < 36)
            {
                newQualityVal = 8;
            }
            else
            if (newQualityVal >= 36 && newQualityVal < 48)
            {
                newQualityVal = 14;
            }
            else
            if (newQualityVal >= 48 && newQualityVal < 60)
            {
                newQualityVal = 21;
            }
            else
            if (newQualityVal >= 60 && newQualityVal < 72)
            {
                newQualityVal = 29;
            }
            else
            if (newQualityVal >= 72 && newQualityVal < 84)
            {
                newQualityVal = 40;
            }
            else
            {
                // Reached by any scaled value of 84 or more and by any negative one.
                newQualityVal = 50;
            }
            
            // The resolution sent back here comes from the fresh read, so it is whatever the
            // camera reported after the resolution step. The new quality is an int rendered as
            // text by string.Format.
            string setSettingsQuery = string.Format(
                "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101" +
                "<STREAMID>{1}" +
                "<ENABLE>TRUE</ENABLE>" +
                "<TVOUTPUT>FALSE</TVOUTPUT>" +
                "<FORMAT>{2}</FORMAT>" +
                "<RESOLUTION>{3}</RESOLUTION>" +
                "<QUALITY>{4}</QUALITY>" +
                "<FRAMERATE>{5}</FRAMERATE>" +
                "</STREAMID></CMD>",
                conParams.Address,
                streamId, currentStreamType, currentResolution, newQualityVal, currentFrameRate
                );
            Logger.Log("Смена настроек на камере: компрессия." +
                Environment.NewLine +
                "Запрос: " + setSettingsQuery);
            var setSettingsResponse = CameraHttpClient3.SendRequest(credentials, setSettingsQuery);
            Logger.Log("Смена настроек на камере: компрессия." +
                Environment.NewLine +
                "Ответ: " + setSettingsResponse);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string streamId;
            string currentStreamType;
            string currentResolution;
            string currentFrameRate;
            string currentQuality;
            GetCurrentSettings(conParams, subParams,
                out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);

            // LiveFrameRate goes into FRAMERATE as string.Format renders it; the other three
            // fields are sent back as they were just read.
            string setSettingsQuery = string.Format(
                "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101" +
                "<STREAMID>{1}" +
                "<ENABLE>TRUE</ENABLE>" +
                "<TVOUTPUT>FALSE</TVOUTPUT>" +
                "<FORMAT>{2}</FORMAT>" +
                "<RESOLUTION>{3}</RESOLUTION>" +
                "<QUALITY>{4}</QUALITY>" +
                "<FRAMERATE>{5}</FRAMERATE>" +
                "</STREAMID></CMD>",
                conParams.Address,
                streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate
                );
            Logger.Log("Смена настроек на камере: фпс." + 
                Environment.NewLine + 
                "Запрос: " + setSettingsQuery);
            var setSettingsResponse = CameraHttpClient3.SendRequest(credentials, setSettingsQuery);
            Logger.Log("Смена настроек на камере: фпс." +
                Environment.NewLine +
                "Ответ: " + setSettingsResponse);
        }
    }
}
