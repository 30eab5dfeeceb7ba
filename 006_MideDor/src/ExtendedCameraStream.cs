/*
 * Prepares a camera stream whose MJPEG video is fetched over HTTP from /GetStream.cgi, and offers
 * a static helper that pushes resolution, JPEG quality and frame-rate settings through
 * SetMultimedia.cgi requests. OpenStream sets the inherited host, port, Path2 and ContentBase
 * fields before calling ExtendedCameraStreamBase.OpenStream, which builds its receiver and motion
 * detector from them. SetCameraSettings needs no open stream; for each setting whose IsUsingCam
 * flag is false it sends one request and logs the URL with the camera's reply.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using System.Net.Sockets;
using Basic.Utils.Network;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;

//! Каркас класса.
public class ExtendedCameraStream : ExtendedCameraStreamBase
{
    public ExtendedCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Live maps to Video=0 and Archive to Video=1; for any other type Path2 keeps its prior value,
    /// and the method returns false when that is null or empty. Int32.Parse throws FormatException
    /// if the port text taken from the address is not numeric; "80" is passed as the fallback.
    /// </summary>
    protected override Boolean OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == StreamTypes.Live)
        {
            Path2 = GetMainStreamPath();

        }
        else if (subParams.StreamType == StreamTypes.Archive)
        {
            Path2 = GetSubStreamPath();

        }

        if (String.IsNullOrEmpty(Path2))
            return false;

        ContentBase = $"http://{host}:{port}{Path2}";

        return base.OpenStream(cancellationToken);
    }

    protected override String GetMainStreamPath()
    {
        return BuildStreamPath("0");
    }

    protected override String GetSubStreamPath()
    {
        return BuildStreamPath("1");
    }

    private String BuildStreamPath(string channel)
    {
        return "/GetStream.cgi?Video=" + channel;
    }

    /// <summary>
    /// Requests go out in a fixed order, resolution, then compression, then frame rate, each only
    /// when its flag is false, and all of them carry the same CH value chosen from the stream type.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        System.Net.NetworkCredential credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        String host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Int32 port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        String channelParam = null;

        if (subParams.StreamType == StreamTypes.Live)
        {
            channelParam = "CH=0";
        }
        else if (subParams.StreamType == StreamTypes.Archive)
        {
            channelParam = "CH=1";
        }

        //! Смена разрешения потока.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            String resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            String response = CameraHttpClient3.SendRequest(
                             credential,
                            $"http://{host}:{port}/SetMultimedia.cgi?{channelParam}&Video_Size={resolution}");

            string message = "Смена разрешения." + System.Environment.NewLine
                                + "Запрос: " + $"http://{host}:{port}/SetMultimedia.cgi?{channelParam}&Video_Size={resolution}" + System.Environment.NewLine
                                + "Ответ:" + System.Environment.NewLine
                                   + response;

            Logger.Log(message);
        }

        //! Смена компрессии.
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Maps CompressionLevel linearly downward: level 0 gives 499 / 4 = 124, level 1 gives
            // (499 - 99) / 4 = 100, level 3 gives (499 - 297) / 4 = 50, level 5 gives (499 - 495)
            // / 4 = 1; any fraction is dropped by the int conversion.
            int quality = (int)((499 - (99 * subParams.CompressionLevel)) / 4);
            String response = CameraHttpClient3.SendRequest(
                             credential,
                            $"http://{host}:{port}/SetMultimedia.cgi?{channelParam}&Jpeg_Quality={quality}");

            string message = "Смена компрессии." + System.Environment.NewLine
                                + "Запрос: " + $"http://{host}:{port}/SetMultimedia.cgi?{channelParam}&Jpeg_Quality={quality}" + System.Environment.NewLine
                                + "Ответ:" + System.Environment.NewLine + response;

            Logger.Log(message);
        }

        //! Смена ФпС.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            String response = CameraHttpClient3.SendRequest(
                             credential,
                             $"http://{host}:{port}/SetMultimedia.cgi?{channelParam}&Fps={subParams.LiveFrameRate}");

            string message = "смена фпс." + System.Environment.NewLine
                                + "Запрос: " + $"http://{host}:{port}/SetMultimedia.cgi?{channelParam}&Fps={subParams.LiveFrameRate}" + System.Environment.NewLine
                                + "Ответ:" + System.Environment.NewLine
                                   + response;

            Logger.Log(message);
        }
    }
}
