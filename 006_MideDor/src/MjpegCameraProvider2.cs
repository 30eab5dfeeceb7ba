/*
 * Opens an MJPEG stream by POSTing a stream request to the camera and keeping the HTTP response
 * open, and sends resolution and frame-rate settings to the camera. OpenStream resets the stream
 * state and calls GetRtspSuffix to probe the codecs of streams 0 and 1. It then builds a form body
 * that names the chosen stream and sends it with Basic authentication. GetRtspSuffix records the
 * chosen index per address and as a class-wide default. The static SetCameraSettings reads the
 * index from there, so it reaches the right stream only after a probe for that address.
 */
using System;
using Gardalor.CustomForms;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class MjpegCameraProvider2 : MjpegSubStreamBase5
{

    public MjpegCameraProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
          : base(conParams, subParams)
    {

    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        //первоначальная установка переменных
        ContentBase = string.Format("http://{0}/nvc-cgi/viewer/avstream.cgi", conParams.Address);
        StreamId = Guid.NewGuid(); //устновка рандомного гуида
        FrameTimestamp = 0L;
        // This is a process-wide .NET setting: the POST body goes out at once instead of waiting
        // first for a 100-Continue reply.
        System.Net.ServicePointManager.Expect100Continue = false;
        // GetRtspSuffix sends two HTTP requests of its own before the stream request is built. A
        // null result leaves streamno empty in the body.
        string streamno = GetRtspSuffix();
        byte[] bytes;
        // For stream 0 with sound on, the body is "streamno=first&streamreq=video,audio"; with
        // sound off, audio is left out of streamreq.
        if (conParams.IsSoundOn)
            bytes = System.Text.Encoding.ASCII.GetBytes("streamno=" + streamno + "&streamreq=video,audio");
        else
            bytes = System.Text.Encoding.ASCII.GetBytes("streamno=" + streamno + "&streamreq=video");

        Request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(string.Format("http://{0}/nvc-cgi/viewer/avstream.cgi", conParams.Address)); //установка пути назначения

        Request.Method = "POST";
        Request.ProtocolVersion = new System.Version(1, 1);
        Request.Accept = "*/*";
        Request.UserAgent = ClientInfo.UserAgent;
        Request.ContentType = "application/x-www-form-urlencoded";
        // Must match the number of bytes written below, or HttpWebRequest throws on the write or
        // the close.
        Request.ContentLength = bytes.Length;
        Request.KeepAlive = false;
        // The header is set before sending, so the first request already carries Basic credentials
        // instead of waiting for a challenge.
        Request.Headers.Add(System.Net.HttpRequestHeader.Authorization, String.Format("Basic {0}", AuthenticationHelper.ComputeBasicAuthToken(Credentials2.UserName, Credentials2.Password)));
        if (ClientInfo.DoNotUseProxy)
            Request.Proxy = null;

        // The body must be written and the stream closed before GetResponse, which sends the
        // request and blocks until the headers arrive.
        var requestStream = Request.GetRequestStream();
        requestStream.Write(bytes, 0, bytes.Length);
        requestStream.Close();


        // The response and its stream are kept in fields and not disposed, so the connection stays
        // open after OpenStream returns true; a failing request throws here instead of returning
        // false.
        Response = (System.Net.HttpWebResponse)Request.GetResponse();
        ResponseStream = Response.GetResponseStream();

        return true;
    }

    /// <summary>
    /// Returns the avstream name, "first" or "second". As a side effect it records the stream index
    /// for the address, which SetCameraSettings then uses. Stream 0 wins when both streams report
    /// mjpeg.
    /// </summary>
    protected override string GetRtspSuffix()
    {
        var url = string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St0.standard", conParams.Address);
        var codec1 = CameraHttpClient3.SendRequest(Credentials2, url);

        url = string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St1.standard", conParams.Address);
        var codec2 = CameraHttpClient3.SendRequest(Credentials2, url);

        Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St0.standard", conParams.Address) + Environment.NewLine + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St1.standard", conParams.Address) + Environment.NewLine + "Ответ: " + codec1 + Environment.NewLine + codec2);
        if (codec1.Contains("mjpeg"))
        {
            streamIndex = "0";
            // Both the per-address entry and the class-wide default are updated. When neither
            // stream is mjpeg, nothing is recorded and the earlier values remain.
            streamIndexByAddress[conParams.Address ?? string.Empty] = streamIndex;
            return "first";
        }
        else if (codec2.Contains("mjpeg"))
        {
            streamIndex = "1";
            streamIndexByAddress[conParams.Address ?? string.Empty] = streamIndex;
            return "second";
        }
        else
        {
            return null;
        }
    }

    protected override string GetRtspUserAuthenticationString()
    {
        return null;
    }

    /// <summary>
    /// Changes the stream GetRtspSuffix last selected for that address, else the one it last
    /// selected for any address ("0" if it has not run yet).
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var NetCred = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        string index;
        if (!streamIndexByAddress.TryGetValue(conParams.Address ?? string.Empty, out index))
            index = streamIndex;
        string CamAdress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int CamPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string QString1 = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // Keeps the width from a code of the form "640x480"; a code without an x makes
            // Substring throw.
            QString1 = QString1.Substring(0, QString1.IndexOf("x"));
            string QString2;

            // Works like a switch: 176 maps to qcif, 352 to cif, 704 to 4cif, 320 to qvga, 640 to
            // vga, 720 to d1, and every other width to vga.
            if (int.Parse(QString1) == 176)
                QString2 = "qcif";
            else if (int.Parse(QString1) == 352)
                QString2 = "cif";
            else if (int.Parse(QString1) == 704)
                QString2 = "4cif";
            else if (int.Parse(QString1) == 320)
                QString2 = "qvga";
            else if (int.Parse(QString1) == 640)
                QString2 = "vga";
            else if (int.Parse(QString1) == 720)
                QString2 = "d1";
            else
                QString2 = "vga";

            // Targets the mjpeg group of the recorded stream, e.g. VideoCodec.Ch0.St1.mjpeg when
            // index is "1"; the reply is only logged.
            string changeresolution = CameraHttpClient3.SendRequest(NetCred, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mjpeg&resolution={2}", conParams.Address, index, QString2));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mjpeg&resolution={2}", conParams.Address, index, QString2) + Environment.NewLine + "Ответ: " + Environment.NewLine + changeresolution);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // LiveFrameRate is sent as maxfps only when the camera's own frame rate is not used.
            string frame = CameraHttpClient3.SendRequest(NetCred, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mjpeg&maxfps={2}", conParams.Address, index, subParams.LiveFrameRate));
            Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mjpeg&maxfps={2}", conParams.Address, index, subParams.LiveFrameRate) + Environment.NewLine + "Ответ: " + Environment.NewLine + frame);
        }
    }

    /// <summary>
    /// Stream index chosen by the most recent probe; SetCameraSettings uses it when no index is
    /// recorded for the address.
    /// </summary>
    private static string streamIndex = "0";

    /// <summary>
    /// Per-address stream index, written by GetRtspSuffix and read by SetCameraSettings; null
    /// addresses share the empty key.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> streamIndexByAddress = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
}
