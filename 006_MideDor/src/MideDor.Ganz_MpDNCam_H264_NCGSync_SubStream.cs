/*
 * Pulls camera video over HTTP GET and turns the response into frames. H264SubStreamBase2 cuts the
 * response stream at 00 00 01 byte markers and feeds each piece to an H264FrameAssembler3, and its
 * callback publishes and pushes every frame the assembler reports. H264CameraSubStream and
 * MjpegCameraSubStream first ask the camera for its image width and height. They then build a
 * request URL whose query centres a window of the requested resolution inside that image and adds
 * frame rate, quality and extra parameters. The size must be read before the query is built,
 * because the centring reads the stored width and height.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Utils;
using Basic.Utils.Network;
using MideDor.DevCon.Ganz.Basic.Parser;
using IncomingBorder = MideDor.DevCon.Sanyo.Basic.Parser.IncomingBorder;
using IncomingFrameParser = BoundaryFrameReader;
using HeaderTokenParser = ResponseParser;

public abstract class H264SubStreamBase2 : HttpGetFrameProvider
{
    /// <summary>
    /// Created afresh in every PlaybackLoop run, so no assembler state carries over from an earlier
    /// run.
    /// </summary>
    protected H264FrameAssembler3 FrameSink;
    /// <summary>
    /// Port used in the stream URL: H264CameraSubStream takes it from the connection address,
    /// VivotekRtspProvider from the camera's own parameters.
    /// </summary>
    protected int _RtspPort;

    public H264SubStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Runs until cancellation, handing each piece the parser cuts at a 00 00 01 marker to the
    /// assembler, which reports frames through OnH264FrameReceived. Cancellation is only checked
    /// between reads, so a ReadFrame that blocks delays the stop.
    /// </summary>
    protected override void PlaybackLoop(System.Threading.CancellationToken ct)
    {
        byte[] h264Start = new byte[] { 0, 0, 1 };
        byte[] h264End = new byte[] { 0, 0, 1 };

        // The callback is attached and the assembler reset before the first NAL unit is parsed.
        FrameSink = new H264FrameAssembler3();
        FrameSink.FrameReceived = new H264FrameAssembler3.FrameReceivedHandler(OnH264FrameReceived);
        FrameSink.Reset();

        IncomingFrameParser h264Parser = new IncomingFrameParser(ResponseStream, h264Start, h264End, IncomingBorder.First);

        while (!ct.IsCancellationRequested)
        {
            byte[] chunk = h264Parser.ReadFrame();
            // A null or empty piece throws, which ends the loop and the playback.
            if (chunk == null || chunk.Length == 0)
                throw new Basic.Device.CameraService.SubStreamException("Ganz_MP_xDNCam_H264_SubStream. Парсер возвратил пустой массив.");
            // startTicks goes by ref, so the assembler can update the shared timing value across
            // calls.
            FrameSink.ParseNalUnit(chunk, 0, chunk.Length, false, StreamId, ref startTicks);
        }
    }

    /// <summary>
    /// Assembler callback: each frame goes to FrameProviderBase3.PublishRawFrame first and then to
    /// PushFrame.
    /// </summary>
    protected void OnH264FrameReceived(RawH264Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        PushFrame(frame);
    }

    /// <summary>
    /// Of the implementations shown, VivotekRtspProvider builds its stream path from this,
    /// MjpegCameraSubStream returns the full URL, and H264CameraSubStream uses the call only to
    /// read the camera size.
    /// </summary>
    protected abstract string GetRtspSuffix();

    protected abstract string GetRtspUserAuthenticationString();
}

public class H264CameraSubStream : H264SubStreamBase2
{
    #region Private fields
    /// <summary>
    /// Camera image size read by GetRtspSuffix; it stays 0 until a read succeeds, and 0 turns the
    /// centring off.
    /// </summary>
    private int _CameraWidth;
    private int _CameraHeight;
    #endregion

    #region Private methods
    /// <summary>
    /// Builds the query for the stream URL. With a camera width of 1920 and a requested width of
    /// 1280, x0 = (1920 - 1280) / 2 = 320 and x1 = 1280 + 320 = 1600. If the camera width is 0 or
    /// not larger than the request, x0 = 0 and x1 = 1280. Height gives y0 and y1 the same way.
    /// </summary>
    private string GetMjpegUrlSettings()
    {
        System.Collections.Specialized.NameValueCollection subParamsIntervals = new
            System.Collections.Specialized.NameValueCollection();

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string xResolution = subParams.VideoResolution.Width.ToString();
            string yResolution = subParams.VideoResolution.Height.ToString();

            // Ограничение на левом и верхнем краю
            int subLeft = _CameraWidth != 0 && _CameraWidth > int.Parse(xResolution) ? (_CameraWidth - int.Parse(xResolution)) / 2 : 0;
            int subTop = _CameraHeight != 0 && _CameraHeight > int.Parse(yResolution) ? (_CameraHeight - int.Parse(yResolution)) / 2 : 0;

            // Both branches give the requested size plus the offset, since the offset is 0 in the
            // second branch.
            int subRight = subLeft != 0 ? int.Parse(xResolution) + subLeft : int.Parse(xResolution);
            int subBottom = subTop != 0 ? int.Parse(yResolution) + subTop : int.Parse(yResolution);

            subParamsIntervals.Add("res", "full");
            subParamsIntervals.Add("x0", subLeft.ToString());
            subParamsIntervals.Add("y0", subTop.ToString());
            subParamsIntervals.Add("x1", subRight.ToString());
            subParamsIntervals.Add("y1", subBottom.ToString());

        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            subParamsIntervals.Add("fps", subParams.LiveFrameRate.ToString());

        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // The compression level is scaled by 10, so level 7 is sent as quality=70.
            subParamsIntervals.Add("quality", (subParams.CompressionLevel * 10).ToString());
        }

        string result = ClientInfo.ToQueryString(subParamsIntervals);
        // Extra parameters are joined with '&' when a query already exists, or else start it with
        // '?', so a non-empty ToQueryString result is treated as carrying its own '?'.
        if (subParams.AdditionalParams != null && subParams.AdditionalParams.Length > 0)
        {
            if (string.IsNullOrEmpty(result))
                result = "?" + subParams.AdditionalParams;
            else
                result = string.Join("&", new string[] { result, subParams.AdditionalParams });
        }
        // Reached when no setting was added, there are no extra parameters and ToQueryString gave
        // an empty string; a fixed 320x240 window from the origin is then requested.
        if (string.IsNullOrEmpty(result))
            result = "?res=full&x0=0&y0=0&x1=320&y1=240";
        return result;
    }
    #endregion
    #region Public methods

    public H264CameraSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    /// <summary>
    /// GetRtspSuffix reads the camera size before the URL is built, so every connection, the first
    /// one included, centres the window in the current camera size.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken ct)
    {
        // Host and port are split from the address, with 80 when the address has no port; the
        // camera-size requests in GetRtspSuffix use the whole address instead.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        _RtspPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        Path2 = "/h264stream";
        // Its return value is not used, and the call has to stay before GetMjpegUrlSettings.
        GetRtspSuffix();
        ContentBase = string.Format("http://{0}:{1}{2}{3}", host, _RtspPort, Path2, GetMjpegUrlSettings());

        return base.OpenStream(ct);
    }


    /// <summary>
    /// Asks the camera for imgwidth and imgheight and parses the number after '=' in each reply.
    /// Any failure is only logged and the fields keep their values; if the width parses but the
    /// height does not, only the width changes. Always returns "OK".
    /// </summary>
    protected override string GetRtspSuffix()
    {
        try
        {
            System.Net.NetworkCredential idCredentials = new System.Net.NetworkCredential(conParams.Login, conParams.Password);

            string GetImgWidth = CameraHttpClient3.SendRequest(idCredentials, string.Format("http://{0}/get?imgwidth", conParams.Address));
            string GetImgHeight = CameraHttpClient3.SendRequest(idCredentials, string.Format("http://{0}/get?imgheight", conParams.Address));

            _CameraWidth = int.Parse(HeaderTokenParser.GetFieldValue(GetImgWidth, "imgwidth", new char[] { '=' }, new char[] { }));
            _CameraHeight = int.Parse(HeaderTokenParser.GetFieldValue(GetImgHeight, "imgheight", new char[] { '=' }, new char[] { }));
        }
        catch (System.Exception e)
        {

            Logger.Log(e.Message);
        }

        return "OK";
    }

    protected override string GetRtspUserAuthenticationString()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        string hostAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

    }
    #endregion
}
/// <summary>
/// MJPEG counterpart, where GetRtspSuffix reads the camera size and then returns the whole /mjpeg
/// URL, which OpenStream stores as ContentBase.
/// </summary>
public class MjpegCameraSubStream : MjpegSubStreamBase5
{
    private int _CameraWidth;
    private int _CameraHeight;

    public MjpegCameraSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // A zero size means no centring until GetRtspSuffix reads the real one.
        _CameraWidth = 0;
        _CameraHeight = 0;
    }


    /// <summary>
    /// Same centred-window query as in H264CameraSubStream, but the empty-query fallback asks for a
    /// 1920x1200 window.
    /// </summary>
    private string GetMjpegUrlSettings()
    {
        System.Collections.Specialized.NameValueCollection subParamsIntervals = new System.Collections.Specialized.NameValueCollection();
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string xResolution = subParams.VideoResolution.Width.ToString();
            string yResolution = subParams.VideoResolution.Height.ToString();

            // Ограничение на левом и верхнем краю
            int subLeft = _CameraWidth != 0 && _CameraWidth > int.Parse(xResolution) ? (_CameraWidth - int.Parse(xResolution)) / 2 : 0;
            int subTop = _CameraHeight != 0 && _CameraHeight > int.Parse(yResolution) ? (_CameraHeight - int.Parse(yResolution)) / 2 : 0;

            int subRight = subLeft != 0 ? int.Parse(xResolution) + subLeft : int.Parse(xResolution);
            int subBottom = subTop != 0 ? int.Parse(yResolution) + subTop : int.Parse(yResolution);

            subParamsIntervals.Add("res", "full");
            subParamsIntervals.Add("x0", subLeft.ToString());
            subParamsIntervals.Add("y0", subTop.ToString());
            subParamsIntervals.Add("x1", subRight.ToString());
            subParamsIntervals.Add("y1", subBottom.ToString());

        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            subParamsIntervals.Add("fps", subParams.LiveFrameRate.ToString());
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            subParamsIntervals.Add("quality", (subParams.CompressionLevel * 10).ToString());
        }

        string result = ClientInfo.ToQueryString(subParamsIntervals);
        if (subParams.AdditionalParams != null && subParams.AdditionalParams.Length > 0)
        {
            if (string.IsNullOrEmpty(result))
                result = "?" + subParams.AdditionalParams;
            else
                result = string.Join("&", new string[] { result, subParams.AdditionalParams });
        }
        if (string.IsNullOrEmpty(result))
            result = "?res=full&x0=0&y0=0&x1=1920&y1=1200";
        return result;
    }

    /// <summary>
    /// ContentBase is rebuilt, with a freshly read camera size, every time the stream is opened.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken ct)
    {
        ContentBase = GetRtspSuffix();
        return base.OpenStream(ct);
    }

    protected override string GetRtspSuffix()
    {
        try
        {
            System.Net.NetworkCredential credentialsUser = new System.Net.NetworkCredential(conParams.Login, conParams.Password);

            string GetImgWidth = CameraHttpClient3.SendRequest(credentialsUser, string.Format("http://{0}/get?imgwidth", conParams.Address));
            string GetImgHeight = CameraHttpClient3.SendRequest(credentialsUser, string.Format("http://{0}/get?imgheight", conParams.Address));

            _CameraWidth = int.Parse(HeaderTokenParser.GetFieldValue(GetImgWidth, "imgwidth", new char[] { '=' }, new char[] { }));
            _CameraHeight = int.Parse(HeaderTokenParser.GetFieldValue(GetImgHeight, "imgheight", new char[] { '=' }, new char[] { }));
        }
        catch (System.Exception e)
        {

            Logger.Log(e.Message);
        }


        return string.Format("http://{0}/mjpeg{1}", conParams.Address, GetMjpegUrlSettings());

    }
    protected override string GetRtspUserAuthenticationString()
    {
        return null;
    }
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        string hostAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
