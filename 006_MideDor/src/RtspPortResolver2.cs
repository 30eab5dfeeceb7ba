/*
 * Opens an RTSP stream after asking the camera's HTTP port-settings page which RTSP port to use.
 * OpenStream takes the host from the configured address and picks a query by stream type, which
 * also sets auxiliaryText to the live path. It falls back to port 554 when the page cannot be read
 * or parsed, then defers to the base OpenStream. QueryRtspPort tries the /asppage/english/ page
 * first and the /english/ page second, then scans the returned lines for the RtsPort form field.
 */
using System;

    using System.Threading;
    using Gardalor.RealTimeFrameProviding;

    using Basic.Utils.Network;
    using Basic.Types;
    using Basic.Device.Ip.Cameras.Common.Rtp;



    public class RtspPortResolver2 : RtspFrameProvider
    {
        /// <summary>
        /// 554 is the standard RTSP port.
        /// </summary>
        private const int DefaultRtspPort = 554;

        public RtspPortResolver2(ConnectionParameters conParams,
            SubStreamParameters subParams) : base(conParams, subParams)
        {
            client.UseKeepAlive = false;

            client.Login = null;
        }

        protected override bool OpenStream(CancellationToken b)
        {
            // If no host part can be extracted, the whole address is used.
            ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            // The port parsed here is overwritten below on every path, but a parse failure still
            // aborts the open.
            if (!int.TryParse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"), out port))
            {
                Logger.Log("Не удалось распарсить значение порта");
                return false;
            }

            string cs = "";
            // Stream types other than MainStream and Extra leave cs empty, so they get the default
            // port.
            if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
            {
                cs = GetMainStreamPath();
            }
            else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            {
                cs = GetSubStreamPath();
            }

            if (string.IsNullOrEmpty(cs))
            {
                port = DefaultRtspPort;
                Logger.Log(string.Format("Не удалось определить RTSP-порт. Установлен порт по умолчанию {0}", DefaultRtspPort));
            }
            else if (!int.TryParse(cs, out port))
            {
                port = DefaultRtspPort;
                Logger.Log(string.Format("Не удалось распарсить RTSP-порт в ответе на комманду. Установлен порт по умолчанию {0}", DefaultRtspPort));
            }

            return base.OpenStream(b);
        }

        /// <summary>
        /// Despite its name, it returns the port text from QueryRtspPort and sets auxiliaryText to
        /// /snl/live/1/1 as a side effect; GetSubStreamPath sets /snl/live/1/2 instead.
        /// </summary>
        protected string GetMainStreamPath()
        {
            auxiliaryText = string.Format("/snl/live/{0}/{1}", 1, 1);
            return QueryRtspPort();
        }

        protected string GetSubStreamPath()
        {
            auxiliaryText = string.Format("/snl/live/{0}/{1}", 1, 2);
            return QueryRtspPort();
        }

        private string QueryRtspPort()
        {
            string url = string.Format("http://{0}{1}", conParams.Address, "/asppage/english/deviceportparam.asp?ret=1");

            string[] info = null;
            bool b = false;

            try
            {
                info = CameraHttpClient3.GetLines(credentials, url);
                b = true;
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("Ошибка при посылке запроса {0} для установления порта: {1}", url, e.Message));
            }

            try
            {
                // The second page is tried only when the first request threw, not when it
                // succeeded without the field.
                if (!b)
                {
                    // Если мы не смогли получить данные с использованием
                    // /asppage/english/, то пробуем запросить их использованием /english/
                    url = string.Format("http://{0}{1}", conParams.Address, "/english/deviceportparam.asp?ret=1");
                    info = CameraHttpClient3.GetLines(credentials, url);
                }
            }
            catch (Exception e)
            {
                Logger.LogError2(e, string.Format("Ошибка при посылке запроса {0} для установления порта.", url));
            }

            // The result is null when both requests failed; OpenStream then falls back to the
            // default port.
            if (info == null)
            {
                Logger.Log("Запрос к камере вернул пустой ответ");
                return null;
            }

            // The first line containing the marker wins, and its value is cut out with TextParser
            // using "=", a space and ';'. If no line matches, null is returned.
            for (int i = 0; i < info.Length; i++)
                if (info[i].Contains(@"form1.RtsPort.value"))
                    return TextParser.GetFieldValue(info[i], "=", new char[] {' '}, new char[] {';'});

            return null;
        }


    }
