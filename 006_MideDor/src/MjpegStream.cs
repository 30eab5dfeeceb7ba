/*
 * Provides an MJPEG stream from the camera over HTTP. OpenStream splits the address into host and
 * port, with 80 as the default. ResolveStreamPath then asks getparam.cgi which of substreams s0
 * and s1 uses MJPEG and builds the path from that substream's access name. OpenStream sets
 * ContentBase from these parts and hands over to the base class. The static SetCameraSettings
 * makes the same lookup, then sends the resolution and the maximum frame rate through
 * setparam.cgi, except where the substream parameters say to keep the camera's own settings.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Device.CameraService;
using Basic.Utils.Cgi;
using System.Globalization;
using Basic.Utils.Network;
using System.Net;

/// <summary>
/// Поддержка MJPEG F7.
/// </summary>
public class MjpegStream : MjpegStreamBase2
{
    /// <summary>
    /// Основные методы работы.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public MjpegStream(ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    { }
    protected override bool OpenStream(CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // int.Parse throws if the port part is not numeric.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string path = ResolveStreamPath();
        // If neither substream uses MJPEG, the path is empty and opening fails without connecting.
        if (string.IsNullOrEmpty(path)) return false;
        Path2 = path;
        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
        return base.OpenStream(ct);
    }
    protected virtual string ResolveStreamPath()
    {
        string path = null;
        string dataStr = string.Format("http://{0}{1}", conParams.Address,
          "/cgi-bin/admin/getparam.cgi");
        var dataSt = CameraHttpClient3.GetKeyValues(Credentials2, dataStr);
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + dataStr + Environment.NewLine + "Ответ: " + dataSt.Count.ToString());
        // s0 is checked before s1. The codec value is compared with its single quotes included,
        // and Substring removes the first and last characters of the access name: "'video.mjpg'"
        // becomes "/video.mjpg".
        if (dataSt["videoin_c0_s0_codectype"] == "'mjpeg'")
            path = string.Format("/{0}", dataSt["network_http_s0_accessname"].Substring(1, dataSt["network_http_s0_accessname"].Length - 2));
        else if (dataSt["videoin_c0_s1_codectype"] == "'mjpeg'")
            path = string.Format("/{0}", dataSt["network_http_s1_accessname"].Substring(1, dataSt["network_http_s1_accessname"].Length - 2));
        else path = string.Empty;
        return path;
    }
    protected virtual string GetAuxPath()
    {
        //возвращает строку лучшего перехватываемого потока. для деактивации вернуть null
        return null;
    }
    /// <summary>
    /// Static, so it builds its own credentials from conParams and needs no open stream.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cred = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string pageForSetRequest = null;
        string dataStr = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/getparam.cgi");
        var dataSt = CameraHttpClient3.GetKeyValues(cred, dataStr);
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + dataStr + Environment.NewLine + "Ответ: " + dataSt.Count.ToString());
        // The prefix names the chosen substream, so appending "resolution=..." produces a query
        // such as "?videoin_c0_s1_resolution=...".
        if (dataSt["videoin_c0_s0_codectype"] == "'mjpeg'")
            pageForSetRequest = "/cgi-bin/operator/setparam.cgi" + "?videoin_c0_s0_";
        else if (dataSt["videoin_c0_s1_codectype"] == "'mjpeg'")
            pageForSetRequest = "/cgi-bin/operator/setparam.cgi" + "?videoin_c0_s1_";
        else pageForSetRequest = string.Empty;
        if (string.IsNullOrEmpty(pageForSetRequest))
        {
            Logger.Log("Поток MJPEG не найден, параметры не установлены.");
            return;
        }
        // Each setting is sent as its own request, and only when the matching "use camera setting"
        // flag is off.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resol = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            string answExp = CameraHttpClient3.SendRequest(cred, string.Format("http://{0}{1}{2}", conParams.Address, pageForSetRequest,
              "resolution=" + resol));
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // The invariant culture keeps the number format the same whatever the machine's
            // locale.
            string mjpegMaxFr = subParams.LiveFrameRate.ToString(CultureInfo.InvariantCulture);
            string answExp = CameraHttpClient3.SendRequest(cred, string.Format("http://{0}{1}{2}", conParams.Address, pageForSetRequest,
              "mjpeg_maxframe="+mjpegMaxFr));
        }
    }
}
