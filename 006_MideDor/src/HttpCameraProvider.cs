/*
 * Finds where a camera serves its video stream and pushes stream settings to it over HTTP. Connect
 * takes the IP part of the connection address as host, and FetchStreamPath then reads the camera's
 * parameter page with Basic authentication. It builds the stream path from the access name and
 * sets Port from the RTSP port value, before handing over to the base connect. SetCameraSettings
 * is static and stands apart from the connect path: it finds the first mpeg4 stream and sends
 * resolution, quantization and frame-rate changes for each setting the camera is not left to
 * choose itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Basic.Device.CameraService;
using Basic.Utils.Web;
using Basic.Deprecated;
using Basic.Utils.Network;
using System.Net;
using Gardalor.RealTimeFrameProviding;

public class HttpCameraProvider : HttpStreamProviderBase
{
    public HttpCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override bool Connect()
    {

        // The third argument is the fallback, so an address whose IP part can't be taken leaves
        // Host empty.
        this.Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.OnlyIP, string.Empty);
        // FetchStreamPath also sets Port as a side effect, so it has to run before base.Connect
        // uses the host, port and path.
        this.Path = this.FetchStreamPath();
        // A null or empty path means the parameter page was not answered with OK, so the
        // connection is refused before the base class tries anything.
        if (string.IsNullOrEmpty(this.Path))
        {
            return false;
        }
        return base.Connect();
    }
    protected override string FetchStreamPath()
    {
        // Stays null unless the camera answers with status OK.
        string StreamPath = null;
        // получить номер порта и имя файла, через которые камера отдаёт поток видеоданных
        string url = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/admin/getparam.cgi");

        // The address is used as given, so any port it carries is kept in the URL.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "GET";
        request.ProtocolVersion = new Version(1, 1);
        request.Accept = "*/*";
        request.UserAgent = QueryStringBuilder.UserAgent;
        request.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
        // The Basic scheme takes the encoder's value as its token, built from the login and
        // password in the connection parameters.
        request.Headers.Add(HttpRequestHeader.Authorization,
            string.Format("Basic {0}", BasicAuthEncoder.CalculateAuthorizationHashValue(conParams.Login, conParams.Password)));

        // With the proxy set to null, the request goes straight to the camera instead of through
        // the system proxy.
        if (QueryStringBuilder.IsWebProxyDisabled())
        {
            request.Proxy = null;
        }

        // The using statement covers only the following if, so the response is disposed even when
        // the status is not OK.
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())

        if (response.StatusCode == HttpStatusCode.OK)
        {
            System.IO.Stream responseStream = response.GetResponseStream();
            // The buffer grows as needed, so this size is only a starting capacity.
            byte[] binBuf = new byte[9216];

            int maxLength = 1024;
            int posit = 0, num = 0;
            // Each read asks for at most maxLength bytes at offset posit, and the loop ends when
            // the stream returns 0 bytes.
            while ((num = responseStream.Read(binBuf, posit, maxLength)) > 0)
            {
                posit += num;
                // Doubling whenever less than maxLength bytes remain keeps the next read in
                // bounds. For example, at posit 8193 only 1023 bytes are free, so the buffer grows
                // from 9216 to 18432.
                if (binBuf.Length - posit < maxLength)
                {
                    Array.Resize(ref binBuf, binBuf.Length * 2);
                }
            }
            responseStream.Close();

            response.Close();

            // Only the posit bytes actually read are decoded, not the unused tail of the buffer.
            string respText = Encoding.ASCII.GetString(binBuf, 0, posit);

            Dictionary<string, string> pars = new Dictionary<string, string>();


            // Each value is the text between '=' and the next carriage return after its key. The
            // five keys are distinct, so Add can't meet a duplicate.
            pars.Add("network.rtspport", ConfigParser.ExtractValue(respText, "network.rtspport", new char[] { '=' }, new char[] { '\r' }));
            pars.Add("network.accessname", ConfigParser.ExtractValue(respText, "network.accessname", new char[] { '=' }, new char[] { '\r' }));
            pars.Add("video.resolution", ConfigParser.ExtractValue(respText, "video.resolution", new char[] { '=' }, new char[] { '\r' }));
            pars.Add("audio.type", ConfigParser.ExtractValue(respText, "audio.type", new char[] { '=' }, new char[] { '\r' }));
            pars.Add("audio.aacbitrate", ConfigParser.ExtractValue(respText, "audio.aacbitrate", new char[] { '=' }, new char[] { '\r' }));

            // The access name is trimmed and given a leading slash. For an access name of
            // "live.sdp" the path is "/live.sdp".
            StreamPath = string.Format("/{0}", pars["network.accessname"].Trim());

            // Port keeps the value it already had when the camera reports no RTSP port. A
            // non-numeric value makes int.Parse throw.
            if (!string.IsNullOrEmpty(pars["network.rtspport"]))
            {
                this.Port = int.Parse(pars["network.rtspport"].Trim());
            }

        }

        return StreamPath;
    }
    protected override String GetSnapshotPath()
    {
        return null;
    }
    /// <summary>
    /// Runs independently of any provider instance and changes the camera only when at least one of
    /// the three IsUsingCam flags is false.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.OnlyIP,
            conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.OnlyPort,
            "80"));

        if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting
            || !subParams.IsUsingCamFrameRateSetting)
        {
            // Holds the setparam URL prefix for the chosen stream; it ends in an underscore so
            // that a parameter name can be appended directly.
            string setGroupID = null;

            // Определить тип кодека.
            string url = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/viewer/getparam.cgi?videoin");
            // The camera's answer is read into key/value pairs, and its entry count is logged
            // below.
            Dictionary<string, string> pars = HttpHelper3.GetParameters(nc, url);
            Logger.WriteReport("Определение типа кодека." + Environment.NewLine +
                "Запрос: " + url + Environment.NewLine + "Ответ: " + pars.Count);
            // The first stream, in order s0..s3, whose codec is 'mpeg4' gets the settings. The
            // quotes are part of the value as returned. A key missing from the response is treated
            // as not mpeg4.
            if (pars.ContainsKey("videoin_c0_s0_codectype") && pars["videoin_c0_s0_codectype"] == "'mpeg4'")
            {
                setGroupID = string.Format("/cgi-bin/operator/setparam.cgi?videoin_c0_s0_");
            }
            else if (pars.ContainsKey("videoin_c0_s1_codectype") && pars["videoin_c0_s1_codectype"] == "'mpeg4'")
            {
                setGroupID = string.Format("/cgi-bin/operator/setparam.cgi?videoin_c0_s1_");
            }
            else if (pars.ContainsKey("videoin_c0_s2_codectype") && pars["videoin_c0_s2_codectype"] == "'mpeg4'")
            {
                setGroupID = string.Format("/cgi-bin/operator/setparam.cgi?videoin_c0_s2_");
            }
            else if (pars.ContainsKey("videoin_c0_s3_codectype") && pars["videoin_c0_s3_codectype"] == "'mpeg4'")
            {
                setGroupID = string.Format("/cgi-bin/operator/setparam.cgi?videoin_c0_s3_");
            }
            else
            {
                // No mpeg4 stream was found, so no setting request is sent.
                setGroupID = string.Empty;
            }
            if (!string.IsNullOrEmpty(setGroupID))
            {
                // Установить разрешение.
                if (!subParams.IsUsingCamResolutionSetting)
                {
                    // The first three characters of the formatted resolution string are dropped
                    // before it is sent.
                    url = string.Format("http://{0}{1}resolution={2}", conParams.Address, setGroupID,
                        ResolutionFormatter.GetVideoResolutionAsString(subParams.VideoResolution).Substring(3));
                    string resp = HttpHelper3.ExecuteGetRequest(nc, url);
                    Logger.WriteReport("Смена разрешения." + Environment.NewLine +
                        "Запрос: " + url + Environment.NewLine + "Ответ: " + resp);
                }
                // Установить компрессию.
                if (!subParams.IsUsingCamCompressionSetting)
                {
                    int quant = 0;
                    // A compression level of 0 maps to quantizer 1, and any other level is halved
                    // with integer division. For example, level 10 gives 5 and level 7 gives 3.
                    if (subParams.CompressionLevel == 0)
                    {
                        quant = 1;
                    }
                    else
                    {
                        quant = subParams.CompressionLevel / 2;
                    }
                    url = string.Format("http://{0}{1}mpeg4_quant={2}", conParams.Address, setGroupID, quant);
                    string resp = HttpHelper3.ExecuteGetRequest(nc, url);
                    Logger.WriteReport("Смена компрессии." + Environment.NewLine +
                        "Запрос: " + url + Environment.NewLine + "Ответ: " + resp);
                }
                // Установить FPS.
                if (!subParams.IsUsingCamFrameRateSetting)
                {
                    // The live frame rate is sent unchanged as the stream's maximum frame rate.
                    url = string.Format("http://{0}{1}mpeg4_maxframe={2}", conParams.Address, setGroupID,
                        subParams.LiveFrameRate);
                    string resp = HttpHelper3.ExecuteGetRequest(nc, url);
                    Logger.WriteReport("Смена фпс." + Environment.NewLine +
                        "Запрос: " + url + Environment.NewLine + "Ответ: " + resp);
                }
            }

        }
    }

}
