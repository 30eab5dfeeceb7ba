/*
 * Streams video and audio from a camera: Open takes the host and port from the configured address,
 * always picks stream 2, and leaves connecting and streaming to AudioVideoProviderBase. The static
 * SetCameraSettings changes resolution, compression and frame rate over HTTP CGI requests. For
 * each setting not left to the camera, it calls GetCurrentSettings to read the stream's present
 * values. It then sends a write command that resends all fields with only that one replaced. A
 * call makes up to three such read-then-write pairs, in a fixed order, and each request and
 * response is logged.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Utils;
using Basic.Utils.Network;
using System.Net;

/// <summary>
/// Audio-capable counterpart of CgiVideoProvider. Its settings code sends the same requests, but always for stream 2.
/// </summary>
public class CgiAudioVideoProvider : AudioVideoProviderBase
{

    public CgiAudioVideoProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Open()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // int.Parse throws FormatException if the port part of the address is not numeric.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // This is set before base.Open, which passes streamNumber into the MotionStreamBase
        // constructor.
        streamNumber = 2;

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

    /// <summary>
    /// Reads every stream's settings with command 00030102. It returns the FORMAT, RESOLUTION,
    /// FRAMERATE and QUALITY of stream 2, the stream that is always viewed.
    /// </summary>
    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams,
        out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        string url = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address);

        string allStreamsResponse = HttpHelper3.GetResponse(nc, url);

        // Both branches give "2", so the values read belong to stream 2, the stream Open always
        // uses.
        if (subParams.StreamType == Gardalor.StreamTypes.RealTime)
        {
            streamId = "2";
        }
        else
        {
            streamId = "2";
        }

        // The search looks for the tag and the ID together, for example "<STREAMID>2", so the cut
        // begins at that stream's block.
        int idIndex = allStreamsResponse.IndexOf("<STREAMID>" + streamId);
        // Starting the text at the chosen stream's block keeps an earlier stream's tags from being
        // found. A reply without that block gives IndexOf -1 and is read uncut.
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
    /// Each of the three changes runs only when its IsUsingCam flag is false. The response text is
    /// logged but never inspected, so a rejected change does not stop the later ones.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;
            // The current values are re-read before each write because the write resends every
            // field. Reading once up front would let the frame-rate write restore the resolution
            // and quality from before the earlier writes.
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
            string resolutionString = ResolutionFormatter.ToCameraString(subParams.VideoResolution);
            // Command 00030101 rewrites the whole stream entry. It keeps format, quality and frame
            // rate as read and substitutes only the new resolution, with ENABLE TRUE and TVOUTPUT
            // FALSE fixed.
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
            // The level is scaled by ten and mapped, in bands of 12, onto the values sent as
            // QUALITY. Level 5 gives 50, which is in [48, 60), so 21. Level 0 gives 1, level 2
            // gives 20 and so 3, and level 9 gives 90 and so 50, as does any negative level.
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
            // The mapped number goes into the QUALITY field, while resolution and frame rate stay
            // as just read.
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
            // LiveFrameRate is formatted into FRAMERATE as is, and the other fields stay as just
            // read.
            string url = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);
            Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + url);
            string resp = HttpHelper3.GetResponse(nc, url);
            Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + resp);
        }
    }

    #endregion
}
