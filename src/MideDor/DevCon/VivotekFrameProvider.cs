/*
 * Finds the RTSP address of a camera stream by asking the camera's HTTP getparam interface, then
 * opens it through the base provider. OpenStream takes host and port from the configured address,
 * picks the main-stream (s0) or second-stream (s1) queries by stream type, and needs a non-empty
 * path before it sets ContentBase and calls the base. The path lookup also replaces the port with
 * the RTSP port and, when camera motion detection is on, fills the frame size. The static
 * SetCameraSettings is separate: it writes resolution and maximum frame rate to the camera over
 * setparam.
 */
using System;
using System.Linq;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using System.Windows;
using System.Threading;
using Basic.Utils.Network;
using System.Net;
using Basic.Utils.Xml;
using MideDor.DevCon.Vivotek.Basic.Video.MPEG4;
using Basic.Reflection;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek.Functions;

namespace MideDor.DevCon
{
    public class VivotekFrameProvider : StreamProviderBase4
    {
        public VivotekFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken ct)
        {
            // int.Parse throws FormatException when the port part isn't numeric; this port is
            // later replaced by the RTSP port the camera reports.
            host = conParams.Address.GetAddressPart(AddressPart.Host, conParams.Address);
            port = int.Parse(conParams.Address.GetAddressPart(AddressPart.Port, "80"));

            // For any other stream type Path2 is not assigned here, so the check below sees its
            // earlier value.
            if (subParams.StreamType == StreamTypes.LiveStream)
            {
                Path2 = GetPrimaryStreamPath();//Для основного потока
            }
            else if (subParams.StreamType == StreamTypes.Archive)
            {
                Path2 = GetSecondaryStreamPath();//Для дополнительного потока
            }
            if (string.IsNullOrEmpty(Path2))
                return false;
            // By this point QueryStreamPath has set port to the camera's RTSP port, so ContentBase
            // carries that port, not the HTTP one.
            ContentBase = "http://" + host + ":" + port + Path2;
            return base.OpenStream(ct);
        }

        /// <summary>
        /// The main stream reads the s0 parameters and the second stream the s1 ones; the RTSP port
        /// query is the same for both.
        /// </summary>
        protected override string GetPrimaryStreamPath()
        {
            string _requestPort = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?network_rtsp_port";
            string _requestCodec = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?videoin_c0_s0_codectype";
            string _requestMediaPath = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?network_rtsp_s0_accessname";
            string _requestResolution = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?videoin_c0_s0_resolution"; //Получение разрешения
            return QueryStreamPath(_requestPort, _requestCodec, _requestMediaPath, _requestResolution);
        }

        protected override string GetSecondaryStreamPath()
        {
            string _requestPort = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?network_rtsp_port";
            string _requestCodec = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?videoin_c0_s1_codectype";
            string _requestMediaPath = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?network_rtsp_s1_accessname";
            string _requestResolution = "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?videoin_c0_s1_resolution"; //Получение разрешения
            return QueryStreamPath(_requestPort, _requestCodec, _requestMediaPath, _requestResolution);
        }

        /// <summary>
        /// Queries run in the order port, codec, resolution, media path, and any empty answer
        /// returns null, which makes OpenStream return false. The port answer goes through
        /// int.Parse, so a non-numeric value throws instead of returning null.
        /// </summary>
        private string QueryStreamPath(string _requestPort, string _requestCodec, string _requestMediaPath, string _requestResolution)
        {

            string _respPort = CameraHttpClient3.SendRequest(Credentials2, _requestPort);
            Logger.Log("Определение порта." + Environment.NewLine + "Запрос: " + _requestPort + Environment.NewLine + "Ответ: " + _respPort);
            if (string.IsNullOrEmpty(_respPort))
                return null;
            port = int.Parse(_respPort.GetFieldValue("=", new char[] { '\'' }, new char[] { '\'' }));


            // string.Contains is case-sensitive, so only the lower-case "h264" text matches.
            string _codec = CameraHttpClient3.SendRequest(Credentials2, _requestCodec);
            Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + _requestCodec + Environment.NewLine + "Ответ: " + _codec);
            // Only H.264 streams are accepted; a null answer returns null.
            if (string.IsNullOrEmpty(_codec) || !_codec.Contains("h264"))
                return null;

            // The resolution is read only with camera motion detection on; it fills VideoWidth and
            // VideoHeight, which the base uses to build the motion tracker.
            if (conParams.IsCamMDEnabled)
            {
                string _width_height = CameraHttpClient3.SendRequest(Credentials2, _requestResolution);
                Logger.Log("Определение текущего разрешения для текущего потока." + Environment.NewLine + "Запрос: " + _requestResolution + Environment.NewLine + "Ответ: " + _width_height);
                if (string.IsNullOrEmpty(_width_height))
                    return null;
                // For an answer such as ...='1280x720', the first call takes the text from the
                // quote to 'x', giving 1280, and the second starts after that width and takes the
                // text from 'x' to the closing quote, giving 720.
                string _strWidth = _width_height.GetFieldValue("=", new char[] { '\'' }, new char[] { 'x' });
                string _strHeight = _width_height.GetFieldValue(_strWidth, new char[] { 'x' }, new char[] { '\'' });
                // double.TryParse uses the current culture and writes 0 into the field when it
                // fails; either failure returns null.
                bool _isWidthParsed = double.TryParse(_strWidth, out VideoWidth);
                bool _isHeightParsed = double.TryParse(_strHeight, out VideoHeight);
                if (!_isWidthParsed || !_isHeightParsed)
                    return null;
            }


            string _respMediaPath = CameraHttpClient3.SendRequest(Credentials2, _requestMediaPath);
            Logger.Log("Определение медиапути." + Environment.NewLine + "Запрос: " + _requestMediaPath + Environment.NewLine + "Ответ: " + _respMediaPath);
            if (string.IsNullOrEmpty(_respMediaPath))
                return null;
            // The access name gets a leading slash so it can follow host and port in the stream
            // address.
            return "/" + _respMediaPath.GetFieldValue("=", new char[] { '\'' }, new char[] { '\'' });
        }

        /// <summary>
        /// Works outside any open stream: it builds credentials and the s0 or s1 parameter prefix
        /// from the stream type, reads the current resolution once, and may then change resolution
        /// and maximum frame rate.
        /// </summary>
        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            NetworkCredential _credencial = new NetworkCredential(conParams.Login, conParams.Password);
            string _strAddress = conParams.Address.GetAddressPart(AddressPart.Host, conParams.Address);
            int _iPort = int.Parse(conParams.Address.GetAddressPart(AddressPart.Port, "80"));
            string _CameraParamSelector = null;
            if (subParams.StreamType == StreamTypes.LiveStream)
            {
                _CameraParamSelector = "videoin_c0_s0_";
            }
            else if (subParams.StreamType == StreamTypes.Archive)
            {
                _CameraParamSelector = "videoin_c0_s1_";
            }

            // The block runs when any one of the three camera-setting flags is off; only
            // resolution and frame rate requests follow.
            if (!subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting)
            {
                string _reqUrl = null;

                string curResolution = CameraHttpClient3.SendRequest(_credencial, "http://" + conParams.Address + "/cgi-bin/operator/getparam.cgi?" + _CameraParamSelector + "resolution");
                Logger.Log("Определение текущего разрешения." + Environment.NewLine + "Запрос: http://" + conParams.Address + _CameraParamSelector + "resolution" + Environment.NewLine + "Ответ: " + curResolution);
                // An empty answer to the resolution query skips both changes, the frame rate one
                // included.
                if (!string.IsNullOrEmpty(curResolution))
                {
                    if (!subParams.IsUsingCamResolutionSetting)
                    {//...Если разрешение для текущего потока не указано как использовать разрешение текущего потока, то меняем для потока разрешение как в источнике
                        // A current value holding 'x' means the camera takes width-by-height
                        // values, so the configured code is sent without its first three
                        // characters.
                        if (curResolution.Contains("x"))
                        {
                            _reqUrl = string.Format("http://{0}{1}resolution={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + _CameraParamSelector, subParams.VideoResolution.ToResolutionCode().Substring(3));
                        }
                        else
                        {
                            // Otherwise the width is read from the configured code between index 3
                            // and 'x' and mapped to a named size: below 352 gives QCIF, 352 to 703
                            // gives CIF, and 704 or more gives 4CIF, so a width of 640 selects
                            // CIF.
                            int _charPos = subParams.VideoResolution.ToResolutionCode().IndexOf("x");
                            int _iWidth = int.Parse(subParams.VideoResolution.ToResolutionCode().Substring(3, _charPos - 3));
                            if (_iWidth < 352)
                            {
                                _reqUrl = string.Format("http://{0}{1}resolution=QCIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + _CameraParamSelector);
                            }
                            else if (_iWidth >= 352 && _iWidth < 704)
                            {
                                _reqUrl = string.Format("http://{0}{1}resolution=CIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + _CameraParamSelector);
                            }
                            else if (_iWidth >= 704)
                            {
                                _reqUrl = string.Format("http://{0}{1}resolution=4CIF", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + _CameraParamSelector);
                            }
                        }
                        // The answer is only logged, and a failed change does not stop the frame
                        // rate step.
                        string _response = CameraHttpClient3.SendRequest(_credencial, _reqUrl);
                        Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + _reqUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + _response);
                    }
                    if (!subParams.IsUsingCamFrameRateSetting)
                    {//... Если фпс для текущего потока не указан как использовать фпс текущего потока, то меняем для потока фпс как в источнике
                        // LiveFrameRate is used for either prefix and written to the h264_maxframe
                        // parameter.
                        _reqUrl = string.Format("http://{0}{1}h264_maxframe={2}", conParams.Address, "/cgi-bin/operator/setparam.cgi?" + _CameraParamSelector, subParams.LiveFrameRate);
                        string _response = CameraHttpClient3.SendRequest(_credencial, _reqUrl);
                        Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + _reqUrl + Environment.NewLine + "Ответ: " + Environment.NewLine + _response);
                    }
                }
            }
        }
    }

}
