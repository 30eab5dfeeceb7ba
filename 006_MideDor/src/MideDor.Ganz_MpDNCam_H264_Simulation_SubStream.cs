/*
 * Provides two camera feeds. VivotekRtspProvider reads the camera's parameter list from
 * getparam.cgi and picks the first of streams s0 and s1 whose codec is 'mpeg4'. It builds the
 * stream address from that stream's access name and the RTSP port, and its SetCameraSettings
 * writes resolution and frame rate to the same stream through setparam.cgi. MjpegSubStreamBase5
 * cuts the HTTP response into JPEG images at the FF D8 and FF D9 markers and pushes each complete
 * one. MideDor_MJPEG_SubStream builds its /mjpeg URL, with a window from the origin, once in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Utils.Network;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Utils;
using MideDor.DevCon.Ganz.Basic.Parser;
using IncomingBorder = MideDor.DevCon.Sanyo.Basic.Parser.IncomingBorder;
using IncomingFrameParser = BoundaryFrameReader;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using Gardalor.RealTimeFrameProviding;

public class VivotekRtspProvider : Ganz_MP_xDNCam_H264_SubStream
{
    public VivotekRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    /// <summary>
    /// GetRtspSuffix must run before ContentBase is formatted, because it also sets _RtspPort from
    /// the camera. An empty suffix means no 'mpeg4' stream and stops the start with false before
    /// the base OnStarting runs.
    /// </summary>
    protected override bool OnStarting(System.Threading.CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, string.Empty);
        string modSuffix = GetRtspSuffix();
        if (string.IsNullOrEmpty(modSuffix))
            return false;

        Path2 = modSuffix;
        ContentBase = string.Format("http://{0}:{1}{2}", host, _RtspPort, Path2);

        return base.OnStarting(ct);
    }

    /// <summary>
    /// Camera values come quoted, so Substring(1, Length - 2) drops the first and last character:
    /// an access name 'abc' gives "/abc" and a port '8000' gives 8000. Stream s0 wins over s1. A
    /// key missing from the dictionary makes the indexer throw KeyNotFoundException, and an empty
    /// port value leaves _RtspPort as it was.
    /// </summary>
    protected override string GetRtspSuffix()
    {
        string suffix = null;

        string pageurl = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/getparam.cgi");

        Dictionary<string, string> idparams = CameraHttpClient3.GetKeyValues(Credentials2, pageurl);
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + pageurl + Environment.NewLine + "Ответ: " + idparams.Count);
        if (idparams["videoin_c0_s0_codectype"] == "'mpeg4'")
        {
            suffix =
           string.Format("/{0}", idparams["network_rtsp_s0_accessname"].Substring(1, idparams["network_rtsp_s0_accessname"].Length - 2));
        }
        else if (idparams["videoin_c0_s1_codectype"] == "'mpeg4'")
        {
            suffix =
      string.Format("/{0}", idparams["network_rtsp_s1_accessname"].Substring(1, idparams["network_rtsp_s1_accessname"].Length - 2));
        }
        else
        {
            suffix = string.Empty;
        }
        if (!string.IsNullOrEmpty(idparams["network_rtsp_port"]))
        {
            _RtspPort = int.Parse(idparams["network_rtsp_port"].Substring(1, idparams["network_rtsp_port"].Length - 2));
        }

        return suffix;
    }

    protected override string GetRtspUserAuthenticationString()
    {
        return null;
    }
    /// <summary>
    /// Устанавливает конфигурацию подпотока на камере
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string hostAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string cameraProfName = "";
        string idreadParams = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/getparam.cgi");
        // The stream is chosen by the same rule as in GetRtspSuffix, s0 before s1, so the settings
        // go to the stream that is played. Each setting is its own request of prefix plus
        // key=value, such as videoin_c0_s0_resolution=<code>.
        Dictionary<string, string> idreadVals = CameraHttpClient3.GetKeyValues(credentials, idreadParams);
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + idreadParams + Environment.NewLine + "Ответ: " + idreadVals.Count);
        if (idreadVals["videoin_c0_s0_codectype"] == "'mpeg4'")
        {
            cameraProfName = "/cgi-bin/operator/setparam.cgi?videoin_c0_s0_";
        }
        else if (idreadVals["videoin_c0_s1_codectype"] == "'mpeg4'")
        {
            cameraProfName = "/cgi-bin/operator/setparam.cgi?videoin_c0_s1_";
        }
        else
        {
            // With no 'mpeg4' stream there is no stream to write to, so nothing is sent.
            cameraProfName = string.Empty;
            Logger.Log("Не найден поток с кодеком mpeg4, настройки подпотока не применены: " + conParams.Address);
            return;

        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            // The resolution is sent as the code from ResolutionFormatter, not as a width and a
            // height.
            string camVideoResolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            string setCamVrParams = string.Format("http://{0}{1}resolution={2}", conParams.Address, cameraProfName, camVideoResolution);
            string xmlResponse = CameraHttpClient3.SendRequest(credentials, setCamVrParams);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // The frame rate goes to the mpeg4_maxframe key of the chosen stream, and the reply is
            // not checked.
            string setCamVrParams = string.Format("http://{0}{1}mpeg4_maxframe={2}", conParams.Address, cameraProfName, subParams.LiveFrameRate);
            string xmlResponse = CameraHttpClient3.SendRequest(credentials, setCamVrParams);
        }

        return;
    }
}
/// <summary>
/// Base for MJPEG feeds over HTTP GET; subclasses set ContentBase, and MjpegCameraSubStream also
/// rebuilds it in OpenStream.
/// </summary>
public abstract class MjpegSubStreamBase5 : HttpGetFrameProvider
{
    public MjpegSubStreamBase5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Cuts the response at FF D8 and FF D9 with IncomingBorder.Both and passes each image to
    /// ProcessChunk until cancelled. An empty result throws SubStreamException and ends the
    /// playback.
    /// </summary>
    protected override void PlaybackLoop(System.Threading.CancellationToken ct)
    {
        byte[] jpegFileStart = new byte[] { 0xFF, 0xD8 };
        byte[] jpegFileEnd = new byte[] { 0xFF, 0xD9 };

        IncomingFrameParser jpParser = new IncomingFrameParser(ResponseStream, jpegFileStart, jpegFileEnd, IncomingBorder.Both);

        while (!ct.IsCancellationRequested)
        {
            byte[] jpegFrame = jpParser.ReadFrame();
            if (jpegFrame == null || jpegFrame.Length == 0)
                throw new Basic.Device.CameraService.SubStreamException("Mjpeg_SubStream. Парсер возвратил пустой массив.");
            ProcessChunk(jpegFrame);
        }
    }

    /// <summary>
    /// Keeps only chunks that begin with FF D8 and end with FF D9 and drops others without notice.
    /// The frame goes to PublishRawFrame before its bytes are attached, and to PushFrame after.
    /// </summary>
    private void ProcessChunk(byte[] chunk)
    {
        // PlaybackLoop never passes an empty chunk, since it throws first.
        if (chunk == null || chunk.Length == 0)
            return;

        if (chunk[0] == 0xFF && chunk[1] == 0xD8 && chunk[chunk.Length - 2] == 0xFF && chunk[chunk.Length - 1] == 0xD9)
        {
            RawMJPEGFrame jpegFrame = new RawMJPEGFrame();
            FrameProviderBase3.PublishRawFrame(jpegFrame);
            jpegFrame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(chunk);

            PushFrame(jpegFrame);
        }
    }

    protected abstract string GetRtspSuffix();

    protected abstract string GetRtspUserAuthenticationString();
}
public class MideDor_MJPEG_SubStream : MjpegSubStreamBase5
{
    /// <summary>
    /// The window always starts at the origin, so x1 and y1 are just the requested size: 640x480
    /// gives x0=0, y0=0, x1=640, y1=480. Quality uses the invariant culture, so its text does not
    /// depend on the machine's culture.
    /// </summary>
    private string GetMjpegUrlSettings()
    {
        System.Collections.Specialized.NameValueCollection subParamsIntervals = new System.Collections.Specialized.NameValueCollection();

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string xCoordinatesStart = "0";
            string yCoordinatesStart = "0";
            string xResolution = subParams.VideoResolution.Width.ToString();
            string yResolution = subParams.VideoResolution.Height.ToString();
            subParamsIntervals.Add("res", "full");
            subParamsIntervals.Add("x0", xCoordinatesStart);
            subParamsIntervals.Add("y0", yCoordinatesStart);
            subParamsIntervals.Add("x1", xResolution);
            subParamsIntervals.Add("y1", yResolution);

        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            subParamsIntervals.Add("fps", subParams.LiveFrameRate.ToString());

        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            subParamsIntervals.Add("quality", (subParams.CompressionLevel * 10).ToString(System.Globalization.CultureInfo.InvariantCulture));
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
    public MideDor_MJPEG_SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // ContentBase is fixed here from the parameters as they are at construction, and this
        // class has no OpenStream override to rebuild it.
        ContentBase = string.Format("http://{0}/mjpeg{1}", conParams.Address, GetMjpegUrlSettings());
    }

    /// <summary>
    /// No RTSP path is needed, since this feed is plain HTTP MJPEG.
    /// </summary>
    protected override string GetRtspSuffix()
    {
        return null;
    }
    protected override string GetRtspUserAuthenticationString()
    {
        return null;
    }

}
