/*
 * Builds the HTTP address of a camera's live stream and passes the connection on to the base
 * class. It also has a separate static call that sends a frame rate to the camera. OpenStream must
 * set host, port and ContentBase before it calls the base OpenStream, because the base connects to
 * host and port and puts ContentBase in its GET line.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MacroscopSDK;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using System.Web;

public class HttpLivestreamProvider : RtspStreamBase3
{
    public HttpLivestreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        this.host = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.IP, this.conParams.Address);
        // A missing port falls back to 80, and a port part that is not a number makes int.Parse
        // throw before any connection is tried.
        this.port = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Port, "80"));
        // Any stream type other than Main or Extra leaves Path2 unchanged.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
            Path2 = GetMainStreamPath();
        else if (this.subParams.StreamType == Gardalor.StreamTypes.Extra)
            Path2 = GetSubStreamPath();
        this.ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
        return base.OpenStream(token);
    }

    protected string GetMainStreamPath()
    {
        return string.Concat("/livestream/11?action=play&media=video_audio_data");
    }

    protected string GetSubStreamPath()
    {
        return string.Concat("/livestream/12?action=play&media=video_audio_data");
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string serverHostname = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int serverPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        String requestResult = null;
        String requestString = null;
        String streamNum = null;
        // The stream number is appended to 01, so Main sends -chn=011 and any other type sends
        // -chn=012.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            streamNum = "1";
        else
            streamNum = "2";

        // The request goes out only when the camera's own frame rate is not used; the whole
        // conParams.Address goes into the URL, and the reply is only logged.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            requestString = String.Format("http://{0}/web/cgi-bin/hi3510/param.cgi?cmd=setvencattr&-chn=01{1}&-fps={2}", conParams.Address, streamNum, subParams.LiveFrameRate);
            requestResult = CameraHttpClient3.SendRequest(networkCredential, requestString);
            Logger.Log(@"Смена фпс." + Environment.NewLine + "Запрос: " + requestString + Environment.NewLine + "Ответ: " + Environment.NewLine + requestResult);
        }
    }
}
