/*
 * Opens the camera's second CGI stream through AudioVideoStreamBase2 and writes resolution,
 * compression and frame-rate settings to the camera over HTTP. OpenStream fills ipAddress and port
 * from the connection address and fixes StreamIndex at 2, then hands over to the base open, which
 * builds the stream client from those fields. SetCameraSettings handles each setting in its own
 * step. Each step reads the stream's current values through GetCurrentSettings, sends a write
 * query that changes that one value, and logs the query and the reply.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using XmlWorks = TextParser;


public class SecondStreamProvider : AudioVideoStreamBase2
{
    public SecondStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        // With no port in the address, the port is "80"; a non-numeric port makes int.Parse throw,
        // and the open fails with that exception.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // This must be set before base.OpenStream, which passes StreamIndex to the new
        // CgiStreamClient; it is 2 whatever StreamType is.
        StreamIndex = 2;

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
    /// Returns the id and the current FORMAT, RESOLUTION, FRAMERATE and QUALITY of one stream, so a
    /// write can resend the values it does not change. Each call costs one HTTP request.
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
        
        // One reply carries the settings of every stream; the block for this stream is picked out
        // below.
        var getSettingsResponse = CameraHttpClient3.SendRequest(
            credentials,
            string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));

        // The Main stream type gets id "1", and every other stream type gets "2".
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            streamId = "1";
        }
        else
        {
            streamId = "2";
        }

        // A missing block makes IndexOf return -1 and the reply is read uncut. The cut keeps the field
        // lookups inside this stream's block.
        int resultStart = getSettingsResponse.IndexOf("<STREAMID>" + streamId);
        if (resultStart >= 0)
            getSettingsResponse = getSettingsResponse.Substring(resultStart);
        currentStreamType = XmlWorks.GetFieldValue(getSettingsResponse, "FORMAT", new[] { '>' }, new[] { '<' });
        currentResolution = XmlWorks.GetFieldValue(getSettingsResponse, "RESOLUTION", new[] { '>' }, new[] { '<' });
        currentFrameRate = XmlWorks.GetFieldValue(getSettingsResponse, "FRAMERATE", new[] { '>' }, new[] { '<' });
        currentQuality = XmlWorks.GetFieldValue(getSettingsResponse, "QUALITY", new[] { '>' }, new[] { '<' });
    }

    /// <summary>
    /// Being static, this needs no opened stream. It can issue up to six requests, a read and a
    /// write for each setting whose IsUsingCam flag is false. Reading again before each write lets
    /// the next step pick up the values present after the previous write.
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

            // The new resolution string fills RESOLUTION; the other fields go back as they were
            // read.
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
            Logger.Log("Смена настроек на камере: разрешение." +
                Environment.NewLine +
                "Запрос: " + setSettingsQuery);
            // The reply is only logged and nothing here inspects it, so a reply that reports
            // failure does not stop the next step.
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

            // Bands of 12 on the scaled value: level 4 gives 40, which falls in 36–47, so the
            // quality is 14; level 7 gives 70, which falls in 60–71, so the quality is 29.
            int newQualityVal = subParams.CompressionLevel * 10;

            // The lowest band covers levels 0 and 1.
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
                // Any scaled value from 84 up, or any value below 0, lands here.
                newQualityVal = 50;
            }

            // The resolution comes from the fresh read, so it is what the camera reported after
            // the resolution step, when that step ran.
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

            // Only FRAMERATE changes: LiveFrameRate is inserted as string.Format renders it.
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
