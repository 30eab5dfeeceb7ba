/*
 * Reads a camera's HTTP response as a sequence of JPEG images and hands each one to the frame
 * pipeline, and builds the GetData.cgi request for one camera type. MjpegStreamBase.PlaybackLoop
 * cuts the inherited responseStream into byte blocks bounded by the JPEG start (FF D8) and end (FF
 * D9) markers. FormFrames wraps each block that begins with the start marker into a raw MJPEG
 * frame and pushes it on. MjpegStream5 only prepares the host, port, request URL and credentials
 * in its constructor, and the inherited loop does the reading.
 */
using System.Collections.Specialized;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using MideDor.DevCon.Toshiba.Basic.Parser;
using Basic.Utils.Network;
using System.Net;

public abstract class MjpegStreamBase : HttpFrameSourceBase
{

    public MjpegStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    /// <summary>
    /// Runs until cancellation is requested, but the token is checked only between frame reads, so
    /// a stop takes effect after the current ReadFrame returns. A null result ends the loop by
    /// throwing SubStreamException.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        byte[] SOI = { 0xFF, 0xD8 };
        byte[] EOI = { 0xFF, 0xD9 };
        //создаем парсер, и при помощи цикла читаем из responseStream и вытаскиваем отдельные фреймы
        MarkerFrameReader zSmpleAlarmStreamParser = new MarkerFrameReader(responseStream, SOI, EOI, IncomingBorder.Both);
        while (!cancelToken.IsCancellationRequested)
        {
            byte[] arr = zSmpleAlarmStreamParser.ReadFrame();
            if (arr == null)
            {
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }

            FormFrames(arr);
        }
    }

    /// <summary>
    /// Null or empty blocks are ignored, and a block whose first two bytes are not FF D8 is dropped
    /// without producing a frame. Otherwise the frame is published first, and its bytes are
    /// attached before PushFrame.
    /// </summary>
    private void FormFrames(byte[] buf)
    {
        if (buf == null || buf.Length == 0)
            return;

        if (buf[0] == 0xFF && buf[1] == 0xD8)  // SOI
        {
            RawMJPEGFrame new_MJpeg_Frame = new RawMJPEGFrame();

            FrameProviderBase3.PublishRawFrame(new_MJpeg_Frame);

            new_MJpeg_Frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(buf);
            PushFrame(new_MJpeg_Frame);
        }
    }
}

public class MjpegStream5 : MjpegStreamBase
{
    /// <summary>
    /// Builds the query string from the sub-stream settings. A parameter is added only where the
    /// camera's own setting is not to be used.
    /// </summary>
    public string CalcParamStr(SubStreamParameters subParams)
    {
        NameValueCollection formParams = new NameValueCollection();

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resStr = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            formParams.Add("Resolution", resStr);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
            formParams.Add("Framerate", subParams.LiveFrameRate.ToString());

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // The compression level is scaled by 10 and split at 35 and 65. Level 3 gives 30 and
            // Clarity, level 5 gives 50 and Standard, and level 7 gives 70 and Motion.
            if ((subParams.CompressionLevel * 10) < 35)
                formParams.Add("Quality", "Clarity");
            else if ((subParams.CompressionLevel * 10) >= 35 && (subParams.CompressionLevel * 10) < 65)
                formParams.Add("Quality", "Standard");
            else
                formParams.Add("Quality", "Motion");
        }

        string paramStr = ClientInfo.ArrayToWebUrlQueryString(formParams);
        // If the formatter returns a null or empty string, a fixed default of 640x480 at Standard
        // quality is requested instead.
        if (string.IsNullOrEmpty(paramStr))
            paramStr = "?Resolution=640x480&Quality=Standard";

        return paramStr;
    }

    public MjpegStream5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        //из параметров выделяем ip адрес
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);

        //выделяем порт из строки
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        //составляем строку запроса, который мы будем посылать камере
        Path2 = "/GetData.cgi";
        ContentBase = string.Format("http://{0}:{1}{2}{3}", host, port, Path2, CalcParamStr(subParams));
        credentials = new NetworkCredential(GetLoginName(), GetLoginPassword());
    }

    protected string GetLoginName()
    {
        return null;
    }

    protected string GetLoginPassword()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential conn = new NetworkCredential(conParams.Login, conParams.Password);

        //из параметров выделяем ip адрес
        string IP = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);

        //выделяем порт из строки
        int PortCamera = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
