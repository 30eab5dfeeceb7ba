/*
 * Streams video only: Open takes the host and port from the configured address, picks stream 1 for
 * real-time requests and stream 2 otherwise, then leaves the connection to StreamProviderBase4.
 * The static SetCameraSettings changes resolution, compression and frame rate over HTTP CGI
 * requests. For each setting not left to the camera, GetCurrentSettings reads the chosen stream's
 * present values. A write command then resends every field with only that one replaced, and each
 * request and response is logged.
 */
using System;
using Basic;
using System.Net;
using Basic.Utils;
using Basic.Utils.Network;

public class CgiVideoProvider : StreamProviderBase4
{
    public CgiVideoProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Open()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // int.Parse throws FormatException if the port part of the address is not numeric.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Real-time requests use stream 1 and every other stream type uses stream 2. The number is
        // set before base.Open, which relies on streamNumber being filled.
        if (subParams.StreamType == Gardalor.StreamTypes.RealTime)
        {
            streamNumber = 1;
        }
        else
        {
            streamNumber = 2;
        }

        return base.Open();
    }

    protected override string GetHeaderPrefix()
    {
        return null;
    }

    protected override string GetTrailer()
    {
        return null;
    }

    #region Camera settings interaction

    private static void GetCurrentSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams,
        out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Command 00030102 asks for the settings of all streams in one reply. The chosen stream's
        // block is cut out of it further down.
        string url = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address);

        string allStreamsResponse = HttpHelper3.GetResponse(nc, url);

        // This is the same mapping as Open, so the settings read, and later rewritten, belong to
        // the stream being viewed.
        if (subParams.StreamType == Gardalor.StreamTypes.RealTime)
        {
            streamId = "1";
        }
        else
        {
            streamId = "2";
        }

        int idIndex = allStreamsResponse.IndexOf("<STREAMID>" + streamId);
        // Drops everything before the requested stream's block, so an earlier stream's tags are
        // not in the text searched below. If the reply has no such block, IndexOf gives -1 and
        // the reply is read uncut.
        if (idIndex >= 0)
            allStreamsResponse = allStreamsResponse.Substring(idIndex);

        // Each value is taken from the cut reply, which still holds the blocks of any later
        // streams.
        currentStreamType = ConfigParser.ExtractValue(allStreamsResponse, "FORMAT", new char[] { '>' }, new char[] { '<' });
        currentResolution = ConfigParser.ExtractValue(allStreamsResponse, "RESOLUTION", new char[] { '>' }, new char[] { '<' });
        currentFrameRate = ConfigParser.ExtractValue(allStreamsResponse, "FRAMERATE", new char[] { '>' }, new char[] { '<' });
        currentQuality = ConfigParser.ExtractValue(allStreamsResponse, "QUALITY", new char[] { '>' }, new char[] { '<' });
    }

    /// <summary>
    /// Up to three changes run in a fixed order: resolution, compression, then frame rate. Each
    /// runs only when its IsUsingCam flag is false. Responses are logged but never inspected, so
    /// one rejected change does not stop the rest.
    /// </summary>
    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            // The values are read afresh before each write because the write resends every field.
            // A single read up front would let a later write undo an earlier one.
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            string resolutionString = ResolutionFormatter.ToCameraString(subParams.VideoResolution);
            // Command 00030101 rewrites the stream entry in full: only RESOLUTION gets the new
            // value, format, quality and frame rate are echoed back as read, and ENABLE TRUE and
            // TVOUTPUT FALSE are fixed.
            string url = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentStreamType, resolutionString, currentQuality, currentFrameRate);
            Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + url);
            string resp = HttpHelper3.GetResponse(nc, url);
            Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resp);
        }

        // Compression
        if (!subParams.IsUsingCamCompressionSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            // The level is scaled by ten and then banded in steps of 12. Level 3 gives 30, which
            // falls in [24, 36) and so becomes 8. Level 1 gives 10 and so 1, level 8 gives 80 and
            // so 40, and levels of 9 or more, or below zero, give 50.
            int compressionFromQuality = subParams.CompressionLevel * 10;
            if (compressionFromQuality >= 0 && compressionFromQuality < 12)
                compressionFromQuality = 1;
            else if (compressionFromQuality >= 12 && compressionFromQuality < 24)
                compressionFromQuality = 3;
            else if (compressionFromQuality >= 24 && compressionFromQuality < 36)
                compressionFromQuality = 8;
            else if (compressionFromQuality >= 36 && compressionFromQuality < 48)
                compressionFromQuality = 14;
            else if (compressionFromQuality >= 48 && compressionFromQuality < 60)
                compressionFromQuality = 21;
            else if (compressionFromQuality >= 60 && compressionFromQuality < 72)
                compressionFromQuality = 29;
            else if (compressionFromQuality >= 72 && compressionFromQuality < 84)
                compressionFromQuality = 40;
            else
                compressionFromQuality = 50;
            // The banded number is sent as QUALITY, and resolution and frame rate stay as read.
            string url = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentStreamType, currentResolution, compressionFromQuality, currentFrameRate);
            Logger.Write("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + url);
            string resp = HttpHelper3.GetResponse(nc, url);
            Logger.Write("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + resp);
        }

        //Frame rate
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            // LiveFrameRate goes into FRAMERATE unchanged, and the other fields keep their read
            // values.
            string url = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);
            Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + url);
            string resp = HttpHelper3.GetResponse(nc, url);
            Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + resp);
        }
    }

    #endregion
}
