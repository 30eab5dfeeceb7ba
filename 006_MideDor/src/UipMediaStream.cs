/*
 * Supplies RTSP connection details for the camera and pushes video settings to it over HTTP.
 * GetRtspPort reads the camera's network page and takes the RTSP port from its NET_RTSPPORT input,
 * falling back to 554 on failure. GetStreamPath picks a fixed path by stream type. The static
 * SetCameraSettings needs no instance: it maps the requested resolution and frame rate to camera
 * codes and posts each to myEgi.egi, skipping whichever the caller leaves to the camera.
 */
using System;
using System.Net;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Basic;
using Basic.Net;
using Basic.Device;
using Basic.Device.Ptz.Enums;
using Basic.Utils.Network;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.PTZ;
using System.Timers;


    public class UipMediaStream : StreamProviderBase
    {
        public UipMediaStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            // Every construction of an instance disables Logger2.
            Logger2.SetEnabled(false);
        }

        protected override int GetRtspPort()
        {
            int port;
            try
            {
                // The response comes back as a dictionary whose keys are searched for the
                // NET_RTSPPORT input tag, and the first key containing it is taken.
                Dictionary<string, string> dicArr = HttpHelper3.SendAuthGetRequest(CameraCredentials, string.Format("http://{0}{1}", conParams.Address, "/manager/network.html"));
                string value = "";
                foreach (string key in dicArr.Keys)
                {
                    if (key.Contains(@"<td><input name=""NET_RTSPPORT"" id=""NET_RTSPPORT"""))
                    {
                        value = key;
                        break;
                    }

                }
                // Passes value= and the double-quote character as delimiters to
                // ConfigParser.ExtractValue. The result must parse as an int, or 554 is returned.
                value = ConfigParser.ExtractValue(value, "value=", new char[] { '"' }, new char[] { '"' });
                if (!int.TryParse(value, out port))
                {
                    //if parsing faild return standart port 554
                    return 554;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the extraction is logged with its message, and
                // the port falls back to 554.
                Logger.LogEvent("Ошибка при попытке получить RTSP-порт через GET-запрос. Возможно требуется изменить прошивку камеры на V1.103A-006. По умолчанию установлен порт 554" + ex.Message);
                port = 554;
            }

            return port;
        }
        protected override string GetStreamPath()
        {
            // Secondary maps to the main path /video1 and Primary to the sub path /video1s. Any
            // other stream type returns null.
            string addPart = null;
            if (subParams.StreamType == StreamTypes.Secondary)
            {
                addPart = GetMainStreamPath();
            }
            else if (subParams.StreamType == StreamTypes.Primary)
            {
                addPart = GetSubStreamPath();
            }
            // The audio suffix is appended to the Path property, not to addPart, so the returned
            // string does not contain it.
            if (conParams.IsSoundOn)
            {
                Path += "+audio1";
            }
            return addPart;
        }

        protected override string GetMainStreamPath()
        {
            return "/video1";
        }

        protected override string GetSubStreamPath()
        {
            return "/video1s";
        }

        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            // Credentials for both posts come straight from the connection parameters.
            NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

            string ipaddress = NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.IpAddress, conParams.Address);
            // Passes "80" as the fallback for the port part. int.Parse throws FormatException if
            // the resulting text is not numeric.
            int port = int.Parse(NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.Port, "80"));

            string resp = null;
            string requestStr = null;
            if (!subParams.IsUsingCamResolutionSetting)
            {
                string sizeString = ResolutionFormatter.ImageSizeToString(subParams.VideoResolution);

                // Width is read from the fourth character up to the first x, and height from
                // everything after it. The formatter's string must therefore have three leading
                // characters before WIDTHxHEIGHT, or int.Parse throws.
                int sIndex = sizeString.IndexOf("x");
                int width = int.Parse(sizeString.Substring(3, sIndex - 3));
                int heigth = int.Parse(sizeString.Substring(sIndex + 1, sizeString.Length - sIndex - 1));

                // Ranges are tested top to bottom and the first match wins, while a size matching
                // none keeps 0. For example, 704x576 fails the 352–640 width checks and lands on
                // 640–720 with height at least 480, giving 8. 1280x720 gives 16, and 320x240
                // matches nothing and sends 0.
                string resolution = "0";
                if (width >= 352 && width < 640 && heigth >= 240 && heigth < 288)
                {
                    resolution = "3";
                }
                else if (width >= 352 && width < 640 && heigth >= 288 && heigth < 480)
                {
                    resolution = "7";
                }
                else if (width >= 352 && width < 640 && heigth >= 480 && heigth < 576)
                {
                    resolution = "2";
                }
                else if (width >= 352 && width < 640 && heigth >= 576)
                {
                    resolution = "6";
                }
                else if (width >= 640 && width < 720 && heigth >= 480)
                {
                    resolution = "8";
                }
                else if (width >= 720 && width < 800 && heigth >= 240 && heigth < 288)
                {
                    resolution = "1";
                }
                else if (width >= 720 && width < 800 && heigth >= 288 && heigth < 480)
                {
                    resolution = "5";
                }
                else if (width >= 720 && width < 800 && heigth >= 480 && heigth < 576)
                {
                    resolution = "0";
                }
                else if (width >= 720 && width < 800 && heigth >= 576 && heigth < 600)
                {
                    resolution = "4";
                }
                else if (width >= 800 && width < 1024 && heigth >= 600 && heigth < 768)
                {
                    resolution = "9";
                }
                else if (width >= 1024 && width < 1280 && heigth >= 768)
                {
                    resolution = "10";
                }
                else if (width >= 1280 && width < 1440 && heigth >= 720 && heigth < 960)
                {
                    resolution = "16";
                }
                else if (width >= 1280 && width < 1440 && heigth >= 960 && heigth < 1024)
                {
                    resolution = "11";
                }
                else if (width >= 1280 && width < 1440 && heigth >= 1024)
                {
                    resolution = "12";
                }
                else if (width >= 1440 && width < 1600 && heigth >= 900)
                {
                    resolution = "13";
                }
                else if (width >= 1600 && width < 1680 && heigth >= 900)
                {
                    resolution = "14";
                }
                else if (width >= 1680 && width < 1920 && heigth >= 1050 && heigth < 1080)
                {
                    resolution = "15";
                }
                else if (width >= 1920 && heigth >= 1080)
                {
                    resolution = "17";
                }

                requestStr = string.Format("http://{0}/myEgi.egi", conParams.Address);
                // The resolution code is sent as VID_RESOLUTION data in ASCII, and the request URL
                // and the camera's reply are logged.
                resp = HttpHelper3.SendRequest(nc, requestStr, "VID_RESOLUTION=" + resolution , System.Text.Encoding.ASCII);
                Logger.LogEvent("Смена разрешения." + Environment.NewLine + "Запрос: " + requestStr + Environment.NewLine + "Ответ: " + Environment.NewLine + resp);
            }
            // Frame rate is handled independently of resolution, so either, both or neither
            // request may be sent depending on the two IsUsingCam flags.
            if (!subParams.IsUsingCamFrameRateSetting)
            {

                string frameRate = "0";
                // The twelve listed rates map to codes that fall as the rate rises: 30 gives 0, 25
                // gives 1 and 1 gives 11. The in-between rates such as 7 or 12 break without
                // assignment and keep the initial 0, as does every rate reaching default. All of
                // these are sent with the same code as 30.
                switch (subParams.LiveFrameRate)
                {
                    case 1:
                        frameRate = "11";
                        break;
                    case 2:
                        frameRate = "10";
                        break;
                    case 3:
                        frameRate = "9";
                        break;
                    case 4:
                        frameRate = "8";
                        break;
                    case 5:
                        frameRate = "7";
                        break;
                    case 6:
                        frameRate = "6";
                        break;
                    case 8:
                        frameRate = "5";
                        break;
                    case 10:
                        frameRate = "4";
                        break;
                    case 15:
                        frameRate = "3";
                        break;
                    case 20:
                        frameRate = "2";
                        break;
                    case 25:
                        frameRate = "1";
                        break;
                    case 30:
                        frameRate = "0";
                        break;
                    case 7:
                        break;
                    case 9:
                        break;
                    case 11:
                        break;
                    case 12:
                        break;
                    case 13:
                        break;
                    case 14:
                        break;
                    case 16:
                        break;
                    case 17:
                        break;
                    case 18:
                        break;
                    case 19:
                        break;
                    case 21:
                        break;
                    case 22:
                        break;
                    case 23:
                        break;
                    case 24:
                        break;
                    case 26:
                        break;
                    case 27:
                        break;
                    case 28:
                        break;
                    case 29:
                        break;
                    default:
                        frameRate = "0";
                        break;
                }

                requestStr = string.Format("http://{0}/myEgi.egi", conParams.Address);
                // Posted to the same myEgi.egi endpoint as VID_FRAMERATE and logged the same way
                // as the resolution change.
                resp = HttpHelper3.SendRequest(nc, requestStr, "VID_FRAMERATE=" + frameRate , System.Text.Encoding.ASCII);
                Logger.LogEvent("Смена фпс." + Environment.NewLine + "Запрос: " + requestStr + Environment.NewLine + "Ответ: " + Environment.NewLine + resp);
            }
        }               
    }
