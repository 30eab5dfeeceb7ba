/*
 * Opens an MPEG-4 RTSP stream from a camera and sends resolution and frame-rate settings to it.
 * OpenStream asks the camera over HTTP for its RTSP port and finds which of streams 0 and 1 uses
 * mpeg4. It stores that index per address and as a class-wide default, derives the RTSP path from
 * that stream's unicast URL, and then calls the base open. The static SetCameraSettings reads the
 * stored index, so it reaches the stream OpenStream picked only once OpenStream has run for that
 * address.
 */
using System;
using Gardalor.CustomForms;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class Mpeg4CameraProvider : RtspAudioFrameProvider
{

    public Mpeg4CameraProvider(ConnectionParameters conParams, SubStreamParameters subParams)
           : base(conParams, subParams)
    {

    }

    /// <summary>
    /// The path is set in OpenStream, so nothing is resolved here.
    /// </summary>
    protected string ResolveMediaPath()
    {
        return null;
    }

    protected string GetFallbackUrl()
    {
        return null;
    }

    /// <summary>
    /// Order matters. The port is needed for parsing the path, and the codec probe picks the stream
    /// index before the path request.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken b)
    {

        // Only the host part goes into host; the setup queries below reach the camera through the
        // full configured address.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);


        //Определение порта
        var url = string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=Network.real.rtspport", conParams.Address);
        var response = CameraHttpClient3.SendRequest(Credentials2, url);
        Logger.Log("Определение порта." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + response);
        // Returns false on an empty or missing reply; a reply without a numeric rtspport value
        // makes int.Parse throw instead.
        if (string.IsNullOrEmpty(response))
            return false;

        port = int.Parse(ResponseParser.GetFieldValue(response, "rtspport", new[] { '=' }, new char[] { }));

        //Определение типа кодека
        url = string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St0.standard", conParams.Address);
        var stream0Codec = CameraHttpClient3.SendRequest(Credentials2, url);

        url = string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St1.standard", conParams.Address);
        var stream1Codec = CameraHttpClient3.SendRequest(Credentials2, url);

        Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St0.standard", conParams.Address) + Environment.NewLine + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St1.standard", conParams.Address) + Environment.NewLine + "Ответ: " + stream0Codec + Environment.NewLine + stream1Codec);
        string index;
        // A null reply counts as no match. Stream 0 is preferred, and if neither reply contains
        // mpeg4, OpenStream fails.
        if (stream0Codec != null && stream0Codec.Contains("mpeg4"))
            index = "0";
        else if (stream1Codec != null && stream1Codec.Contains("mpeg4"))
            index = "1";
        else
            return false;
        // Recorded before the path request, so a later failure still leaves this index for
        // SetCameraSettings.
        streamIndex = index;
        streamIndexByAddress[conParams.Address ?? string.Empty] = index;

        //Определение медиапути
        url = string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=Server.RTSP.S0.Unicast.RTP{1}.url", conParams.Address, index);
        var mediaUrlReply = CameraHttpClient3.SendRequest(Credentials2, url);
        Logger.Log("Определение медиапути." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + mediaUrlReply);
        if (string.IsNullOrEmpty(mediaUrlReply))
            return false;
        // Uses the port number as the field key and '/' as the separator, then adds a leading
        // slash to form the RTSP path.
        Path2 = "/" + ResponseParser.GetFieldValue(mediaUrlReply, port.ToString(), new[] { '/' }, new char[] { });

        return base.OpenStream(b);
    }
    /// <summary>
    /// Uses the stream index chosen by the most recent OpenStream for that address.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var NetCred = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        string index;
        // With no entry for this address, the class-wide default applies: the last index any
        // OpenStream chose, or "0" before the first one.
        if (!streamIndexByAddress.TryGetValue(conParams.Address ?? string.Empty, out index))
            index = streamIndex;
        string CamAdress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int CamPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string QString1 = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // Cuts the resolution code at the first x to get the width, e.g. "352x288" becomes
            // "352" and then "cif".
            QString1 = QString1.Substring(0, QString1.IndexOf("x"));
            string QString2;
            switch (int.Parse(QString1))
            {
                case 176:
                    QString2 = "qcif";
                    break;
                case 352:
                    QString2 = "cif";
                    break;
                case 704:
                    QString2 = "4cif";
                    break;
                case 320:
                    QString2 = "qvga";
                    break;
                case 640:
                    QString2 = "vga";
                    break;
                case 720:
                    QString2 = "d1";
                    break;
                // Widths without a named size, such as 1920, are sent as vga.
                default:
                    QString2 = "vga";
                    break;
            }

            // Updates the mpeg4 group of the recorded stream; the camera's reply is only logged,
            // not checked.
            string changeresolution = CameraHttpClient3.SendRequest(NetCred, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&resolution={2}", conParams.Address, index, QString2));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&resolution={2}", conParams.Address, index, QString2) + Environment.NewLine + "Ответ: " + changeresolution);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // Sends LiveFrameRate as maxfps to the same stream when the camera's own frame rate is
            // not kept.
            string frame = CameraHttpClient3.SendRequest(NetCred, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&maxfps={2}", conParams.Address, index, subParams.LiveFrameRate));
            Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&maxfps={2}", conParams.Address, index, subParams.LiveFrameRate) + Environment.NewLine + "Ответ: " + frame);

        }
    }

    /// <summary>
    /// Stream index chosen by the most recent connect; SetCameraSettings uses it when no index is
    /// recorded for the address.
    /// </summary>
    private static string streamIndex = "0";

    /// <summary>
    /// Address-to-index map filled by OpenStream; it is concurrent, so separate threads may read
    /// and write it.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> streamIndexByAddress = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
}
