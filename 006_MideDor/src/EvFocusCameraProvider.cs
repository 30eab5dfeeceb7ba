/*
 * Prepares connection values for a camera stream and pushes resolution, compression and frame-rate
 * choices to the camera over HTTP. Init derives host, port and a stream code from the connection
 * address and stream type, then hands over to the base class. SetCameraSettings is static and
 * needs no instance. For each of the three settings whose IsUsingCam flag is false, it first reads
 * the stream's current values through GetCurrentSettings. It then sends one request that carries
 * every value, with just that one replaced, so up to three read-then-write rounds run in sequence.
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

public class EvFocusCameraProvider : EvFocusCameraProviderBase
{
    public EvFocusCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Init(CancellationToken cancellationToken)
    { //init
        // The whole address and "80" are given as fallbacks, so an address without a host part is
        // used whole and one without a port gives 80; a port that is not numeric makes int.Parse
        // throw.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Main maps to code 1 and every other stream type maps to 2; these fields are assigned
        // before base.Init so they are in place when it runs.
        if (subParams.StreamType == StreamTypes.Main)
            StreamTypeCode = 1;
        else
            StreamTypeCode = 2;

        return base.Init(cancellationToken);
    }

    protected override string GetAuthUser()
    {
        return null;
    }

    protected override string GetAuthPassword()
    {
        return null;
    }

    /// <summary>
    /// Sends a fresh query on every call and returns the chosen stream's format, resolution, frame
    /// rate and quality as text taken from the reply.
    /// </summary>
    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        int startIndex;

        var retStr = CameraHttpClient3.SendRequest(credentials,
            string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));

        // The id follows the same rule Init uses for StreamTypeCode: Main gives 1, any other type
        // gives 2.
        if (subParams.StreamType == StreamTypes.Main)
            streamId = "1";
        else
            streamId = "2";

        // The reply lists every stream. Cutting it at this stream's tag makes the lookups below
        // find this stream's values first. If the tag is absent, IndexOf returns -1 and the reply
        // is read uncut.
        startIndex = retStr.IndexOf("<STREAMID>" + streamId);
        if (startIndex >= 0)
            retStr = retStr.Substring(startIndex);

        // All four lookups use '>' and '<' as delimiters and keep the camera's own text form,
        // which lets the write requests echo these values back unchanged.
        currentStreamType = ResponseParser.GetValue(retStr, "FORMAT", new[] { '>' }, new[] { '<' });

        currentResolution = ResponseParser.GetValue(retStr, "RESOLUTION", new[] { '>' }, new[] { '<' });

        currentFrameRate = ResponseParser.GetValue(retStr, "FRAMERATE", new[] { '>' }, new[] { '<' });

        currentQuality = ResponseParser.GetValue(retStr, "QUALITY", new[] { '>' }, new[] { '<' });
    }

    /// <summary>
    /// Runs up to three independent rounds in the order resolution, compression, frame rate. Each
    /// round re-reads the camera first, so a value changed in an earlier round is read back and
    /// carried into the next request instead of being overwritten with what was read before it. An
    /// exception from port parsing or from any request ends the method, and the remaining rounds do
    /// not run.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        string streamId, currentStreamType, currentResolution, currentFrameRate, currentQuality;

        if (!subParams.IsUsingCamResolutionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);

            // Only RESOLUTION takes a new value; stream id, format, quality and frame rate are
            // sent back exactly as just read.
            var resStr = ResolutionFormatter.Format(subParams.VideoResolution);
            var requestStr
                = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, resStr, currentQuality, currentFrameRate);

            // Request and reply are logged around the call, so the log shows what was sent even if
            // SendRequest throws.
            Logger.Write(@"Changing the camera settings: permission." + Environment.NewLine + "Request: " + requestStr);
            var retStr = CameraHttpClient3.SendRequest(credentials, requestStr);
            Logger.Write(@"Changing the camera settings: permission." + Environment.NewLine + "Answer: " + retStr);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);

            // Scales the level by 10 and then buckets it into one of eight camera quality values.
            // Example: level 3 gives 30, which lies in [24, 36) and becomes 8; level 9 gives 90
            // and falls to the last branch, 50. A negative product matches no range and also ends
            // up as 50.
            var quality = subParams.CompressionLevel * 10;

            if (quality >= 0 && quality < 12)
                quality = 1;
            else if (quality >= 12 && quality < 24)
                quality = 3;
            else if (quality >= 24 && quality < 36)
                quality = 8;
            else if (quality >= 36 && quality < 48)
                quality = 14;
            else if (quality >= 48 && quality < 60)
                quality = 21;
            else if (quality >= 60 && quality < 72)
                quality = 29;
            else if (quality >= 72 && quality < 84)
                quality = 40;
            else quality = 50;
            // Same request shape as the resolution round, with the mapped quality replacing only
            // the QUALITY field.
            var requestStr = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, currentResolution, quality, currentFrameRate);

            Logger.Write(@"Changing the settings on the camera: compression." + Environment.NewLine + "Request: " + requestStr);
            var retStr = CameraHttpClient3.SendRequest(credentials, requestStr);
            Logger.Write(@"Changing the settings on the camera: compression." + Environment.NewLine + "Answer: " + retStr);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);

            // LiveFrameRate is written into FRAMERATE as string.Format renders it, while the other
            // fields come from the fresh read.
            var requestStr
                = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);

            Logger.Write(@"Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + requestStr);
            var retStr =
                CameraHttpClient3.SendRequest(credentials,
                    requestStr);
            Logger.Write(@"Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + retStr);
        }
    }
}
