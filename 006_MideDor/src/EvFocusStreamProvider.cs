/*
 * Prepares connection values for a camera stream and pushes resolution, compression and frame-rate
 * choices to the camera over HTTP. Init always uses stream code 2, whatever the stream type, then
 * lets EvFocusStreamProviderBase build its streamer from those values. The static
 * SetCameraSettings needs no instance. For each of the three settings whose IsUsingCam flag is
 * false, it calls GetCurrentSettings to read the stream's present values, then writes them all
 * back with one value swapped. The stream id in those requests still follows StreamType, so for
 * Main it is 1 while Init's code stays 2.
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

public class EvFocusStreamProvider : EvFocusStreamProviderBase
{
    public EvFocusStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Init(CancellationToken cancellationToken)
    { //init
        // An address without a host part is used whole, and one without a port gives 80; int.Parse
        // throws on a non-numeric port.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // The base Init reads host, controlPort and StreamTypeCode when it builds the streamer, so
        // all three must be assigned before base.Init is called.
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
    /// Each call issues a new query and returns the selected stream's format, resolution, frame
    /// rate and quality exactly as text from the reply.
    /// </summary>
    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        int startIndex;

        var retStr = CameraHttpClient3.SendRequest(credentials,
            string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));

        // Main gives stream id 1 and any other type gives 2, independent of the fixed
        // StreamTypeCode.
        if (subParams.StreamType == StreamTypes.Main)
            streamId = "1";
        else
            streamId = "2";

        // Narrows the reply to this stream's section before the tag lookups. A missing tag gives
        // -1, and the reply is then read uncut.
        startIndex = retStr.IndexOf("<STREAMID>" + streamId);
        if (startIndex >= 0)
            retStr = retStr.Substring(startIndex);

        // The values stay in the camera's own text form, so the write requests can send them back
        // unchanged.
        currentStreamType = ResponseParser.GetValue(retStr, "FORMAT", new[] { '>' }, new[] { '<' });

        currentResolution = ResponseParser.GetValue(retStr, "RESOLUTION", new[] { '>' }, new[] { '<' });

        currentFrameRate = ResponseParser.GetValue(retStr, "FRAMERATE", new[] { '>' }, new[] { '<' });

        currentQuality = ResponseParser.GetValue(retStr, "QUALITY", new[] { '>' }, new[] { '<' });
    }

    /// <summary>
    /// Resolution, compression and frame rate are handled in that order, each in its own
    /// read-then-write round. Re-reading before every write means a change made in an earlier round
    /// is seen and kept, instead of being reverted by stale values. An exception in any request
    /// ends the method, and the later rounds do not run.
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

            // Only RESOLUTION carries a new value; the other fields are the ones read a moment
            // ago.
            var resStr = ResolutionFormatter.Format(subParams.VideoResolution);
            var requestStr
                = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
                    conParams.Address, streamId, currentStreamType, resStr, currentQuality, currentFrameRate);

            // Logging before and after the call keeps the sent request in the log even if
            // SendRequest throws.
            Logger.Write(@"Changing the camera settings: permission." + Environment.NewLine + "Request: " + requestStr);
            var retStr = CameraHttpClient3.SendRequest(credentials, requestStr);
            Logger.Write(@"Changing the camera settings: permission." + Environment.NewLine + "Answer: " + retStr);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);

            // Multiplying by 10 and bucketing yields one of eight quality values. Example: level 5
            // gives 50, which is in [48, 60), so quality becomes 21; level 1 gives 10, which is in
            // [0, 12), so it becomes 1. Anything 84 or above, and any negative product, lands on
            // 50.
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
            // The mapped quality replaces QUALITY alone; format, resolution and frame rate come
            // from the read above.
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

            // LiveFrameRate goes into FRAMERATE as string.Format renders it, and the remaining
            // fields are echoed.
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
