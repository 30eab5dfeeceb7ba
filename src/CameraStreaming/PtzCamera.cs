/*
 * Controls a pan-tilt-zoom camera by sending HTTP commands to its ptz.cgi endpoint and reports
 * which features it offers. InitializeCapabilities must run first. It creates the HTTP client, the
 * light and lens controllers and the command prefix that every other method appends parameters to,
 * then fills Capabilities from the camera's info=1 reply. Movement, zoom, focus and iris calls
 * turn caller values into query parameters, and most of them send without waiting through
 * GetCommandAsync. Position and preset queries use the blocking GetCommand and parse the reply
 * text. AxisHttpClient builds each request with one shared cookie container and logs failed
 * background sends instead of raising them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

namespace CameraStreaming
{
    /// <summary>
    /// Every command method reads fields that only InitializeCapabilities assigns, so it has to be
    /// called before anything else on an instance.
    /// </summary>
    class AxisPtzController : StreamHelpers.PtzControllerBase
    {
        // Диапазон зума
        static readonly StreamHelpers.CoordinateMapper ZoomMapper = new StreamHelpers.CoordinateMapper(100, 1, 9999, 1);

        // HTTP-клиент для команд
        private AxisHttpClient httpClient;

        // Команда управления камерой
        private string ptzCommand;

        // Чтение параметров устройства
        private AxisDeviceInfoReader deviceInfoReader;

        /// <summary>
        /// Gates ReadPresets. It is set from whether the info reply contains "query", and forced to
        /// true when the camera gave no reply at all.
        /// </summary>
        private bool queryCommandsSupported;
        private AxisLightController lightController;

        /// <summary>
        /// Finds "name = integer" pairs anywhere in a reply, so "tilt=-12" yields tilt and -12; for
        /// "tilt=-12.5" only -12 is captured, because the digits after a point are not matched.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex ParameterRegex =
            new System.Text.RegularExpressions.Regex(@"(?<parameter>\w+)\s*=\s*(?<value>-?\d+)");

        private AxisLensController lensController;

        public AxisPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters a) : base(a) {}

        // Initialize PTZ driver
        public override void InitializeCapabilities()
        {
            // Create device info reader
            deviceInfoReader = new AxisDeviceInfoReader(ConnectionParams, null);
            // Create HTTP client
            httpClient = new AxisHttpClient(ConnectionParams);
            // Get camera source
            var source = deviceInfoReader.GetVideoSource();
            // All commands are this prefix plus "&name=value" pairs; for example, source 1 with
            // GoHome gives "/axis-cgi/com/ptz.cgi?camera=1&move=home".
            ptzCommand = "/axis-cgi/com/ptz.cgi?camera=" + source;

            Capabilities.SetAbsolutePositionSupports = true;
            Capabilities.SetRelativePositionSupports = true;
            Capabilities.ManualIrisSupports = true;
            Capabilities.AutoIrisSupports = true;
            Capabilities.NightModeSupports = true;
            Capabilities.GetAbsolutePositionSupports = true;
            
            // Both controllers take the source and client created above, so these lines have to
            // stay after them.
            lightController = AxisLightController.Create(source, httpClient);
            lensController = AxisLensController.Create(source, httpClient);

            // Infrared support comes only from the light controller and does not depend on the
            // info reply.
            Capabilities.InfraredLightSupports = lightController.IsSupported();

            // Получить параметры
            string status = httpClient.GetCommand(ptzCommand + @"&info=1");

            // Протестировать устройство еще раз
            if (string.IsNullOrEmpty(status))
            {
                status = httpClient.GetCommand(ptzCommand + @"&info=1");
            }

            // Устройство не поддерживает команды GET. Выставить имеющие смысл параметры
            if (string.IsNullOrEmpty(status))
            {
                // With no reply after two tries, features are assumed rather than probed, and the
                // method returns before any text checks.
                queryCommandsSupported = true;

                // Continuous zoom and focus are reported only when the lens controller does not
                // handle zoom or focus itself.
                Capabilities.ContiniousZoomSupports = !lensController.SupportsZoom();
                Capabilities.ContiniousFocusSupports = !lensController.SupportsFocus();

                Capabilities.ZoomSupports = Capabilities.ManualFocusSupports =
                                            Capabilities.AreaZoomSupports = Capabilities.MoveToSupports =
                                                Capabilities.HomePositionSupports = Capabilities.AutoFocusSupports = true;

                // Both direction sets get the same 255 value that the probing path below assigns
                // when the matching move command is listed.
                Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection)255;
                Capabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
                return;
            }

            // Устройство поддерживает команды GET
            queryCommandsSupported = status.IndexOf("query", StringComparison.Ordinal) != -1;

            // Continuous zoom needs both "rzoom" and "continuouszoommove"; either one alone leaves
            // it off.
            Capabilities.ContiniousZoomSupports = status.IndexOf("rzoom", StringComparison.Ordinal) != -1 &&
                                               status.IndexOf("continuouszoommove", StringComparison.Ordinal) != -1;
            // Обычный зум поддерживается либо если он есть, либо есть непрерывный.
            Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports || lensController.SupportsZoom();

            Capabilities.ContiniousFocusSupports = status.IndexOf("rfocus", StringComparison.Ordinal) != -1 &&
                                                status.IndexOf("continuousfocusmove", StringComparison.Ordinal) !=
                                                -1;
            // Manual focus also counts as supported when only the lens controller can focus.
            Capabilities.ManualFocusSupports = Capabilities.ContiniousFocusSupports || lensController.SupportsFocus();

            Capabilities.AreaZoomSupports = status.IndexOf("areazoom", StringComparison.Ordinal) != -1;
            Capabilities.MoveToSupports = status.IndexOf("center", StringComparison.Ordinal) != -1;

            // Прочитать статус домашней позиции
            if (!string.IsNullOrEmpty(status) &&
                Regex.Match(status, @"move=.*home\s*").Success)
            {
                // The regex needs "move=" followed later on the same line by "home"; without a
                // match, HomePositionSupports keeps whatever value it already had.
                Capabilities.HomePositionSupports = true;
            }

            // Прочитать статус направлений
            Capabilities.SupportedContiniousMoveDirections = (status.IndexOf("continuouspantiltmove", StringComparison.Ordinal) != -1
                                                           )
                ? (PanTiltDirection)255
                : (PanTiltDirection)0;
            // Прочитать статус направлений
            if (status.IndexOf("rpan", StringComparison.Ordinal) != -1
                || status.IndexOf("rtilt", StringComparison.Ordinal) != -1)
            {
                // Either "rpan" or "rtilt" alone sets the step directions to 255; with neither,
                // they are set to 0.
                Capabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
            }
            else
            {
                Capabilities.SupportedStepMoveDirections = (PanTiltDirection)0;
            }

            // Выставить скорость движения
            if (status.IndexOf("speed", StringComparison.Ordinal) != -1)
            {
                // When the reply mentions speed, a speed of 100 is sent once in the background and
                // its result is not checked.
                httpClient.GetCommandAsync(ptzCommand + "&speed=100");
            }

            // Прочитать статус автофокуса
            Capabilities.AutoFocusSupports = (status.IndexOf("autofocus", StringComparison.Ordinal) != -1) ||
                                            lensController.SupportsFocus();
        }

        // Обработка презетов PTZ

        // Получить массив с наименованием доступных пресетов
        public override string[] GetPresets()
        {
            // The stored Presets array is refreshed on every call, and GoToPreset indexes it, so
            // preset numbers refer to the order of the most recent read.
            Presets = ReadPresets();
            return Presets;
        }

        // Передвинуть камеру в указанный пресет
        public override void GoToPreset(int a)
        {
            // The preset is addressed by its name, escaped for the URL; an index outside the
            // stored array throws IndexOutOfRangeException.
            httpClient.GetCommandAsync(ptzCommand + "&gotoserverpresetname=" + Uri.EscapeDataString(Presets[a]));
        }

        public override void GoHome()
        {
            httpClient.GetCommandAsync(ptzCommand + "&move=home");
        }

        public override void SetAbsolutePosition(int p, int t, int z)
        {
            // Only zoom is converted to device units; pan and tilt are sent exactly as given.
            int zz = (int)ZoomMapper.ToDevice(z);
            var aa = String.Format("{0}&pan={1}&tilt={2}&zoom={3}", ptzCommand, p, t, zz);
            httpClient.GetCommandAsync(aa);
        }

        public override Gardalor.IpDevices.PTZ.AbsoluteCameraPosition GetAbsolutePosition()
        {
            // Запросить положение камеры
            Gardalor.IpDevices.PTZ.AbsoluteCameraPosition pos;
            // This is a blocking query; a reply that contains none of pan, tilt or zoom counts as
            // a failure.
            if (TryParsePosition(httpClient.GetCommand(ptzCommand + @"&query=position"), out pos))
                return pos;

            // Если позиция камеры неизвестна, то сообщить об ошибке и вернуть нулевой вектор
            StreamHelpers.Logger.Error(@"Couldn't to get absolute position of the camera. {16797c43-2f3f-4a1c-bead-09ae5466bded}");
            // On failure the method returns a zero position instead of throwing, and only the log
            // records the problem.
            return new Gardalor.IpDevices.PTZ.AbsoluteCameraPosition(0, 0, 0);
        }

        public override void SetRelativePosition(int p, int t, double z)
        {
            // Relative zoom maps the caller's -100..100 range onto the -9999..9999 range of rzoom,
            // while the pan and tilt steps pass through unchanged.
            int zz = (int)StreamHelpers.CoordinateMapper.Map(z, -100, 100, -9999, 9999);
            var aa = String.Format("{0}&rpan={1}&rtilt={2}&rzoom={3}", ptzCommand, p, t, zz);
            httpClient.GetCommandAsync(aa);
        }

        public override void OpenIris(int value)
        {
            // The iris step is converted with the zoom mapper; CloseIris sends the same conversion
            // with a minus sign written in front.
            int zz = (int)ZoomMapper.ToDevice(value);
            var aa = String.Format("{0}&riris={1}", ptzCommand, zz);
            httpClient.GetCommandAsync(aa);
        }

        // Диафрагма (уменьшение значения) до заданного значения
        public override void CloseIris(int value)
        {
            int zz = (int)ZoomMapper.ToDevice(value);
            var aa = String.Format("{0}&riris=-{1}", ptzCommand, zz);
            httpClient.GetCommandAsync(aa);
        }

        public override void AutoIris()
        {
            httpClient.GetCommandAsync(ptzCommand + @"&autoiris=on");
        }

        public override void TurnInfraredOn()
        {
            lightController.TurnOn();
        }

        public override void TurnInfraredOff()
        {
            lightController.TurnOff();
        }

        public override void AutoFocus()
        {
            // The lens controller takes priority, and the ptz.cgi autofocus switch is used only
            // when it has no focus support.
            if (lensController.SupportsFocus())
            {
                lensController.EnableAutoFocus();
                return;
            }
            else
            {
                httpClient.GetCommandAsync(ptzCommand + @"&autofocus=on");
            }
        }

        public override void FocusFar(int step)
        {
            // Far focus sends a positive step and FocusNear a negated one. Both go to the lens
            // controller when it supports focus, and otherwise to an rfocus command through
            // RelativeFocus.
            if (lensController.SupportsFocus())
            {
                lensController.Focus(step);
                return;
            }

            // Резкость изменяется плавно
            RelativeFocus(step);
        }

        public override void FocusNear(int step)
        {
            var stepVal = -step;
            if (lensController.SupportsFocus())
            {
                lensController.Focus(stepVal);
                return;
            }

            // Резкость изменяется плавно
            RelativeFocus(stepVal);
        }

        public override void BacklightOn()
        {
            httpClient.GetCommandAsync(ptzCommand + @"&backlight=on");
        }

        public override void BacklightOff()
        {
            httpClient.GetCommandAsync(ptzCommand + @"&backlight=off");
        }

        public override void MovePanTiltStep(int x, int y)
        {
            // Each axis is scaled by ScaleSpeed and sent as its own blocking rpan or rtilt
            // request. An axis whose input is 0 sends nothing, so MovePanTiltStep(0, 0) makes no
            // request.
            int dx = this.ScaleSpeed(x, 15, 1, 100, 1, true);
            int dy = this.ScaleSpeed(y, 15, 1, 100, 1, true);

            if (x != 0) httpClient.GetCommand($"{ptzCommand}&rpan={dx}");
            if (y != 0) httpClient.GetCommand($"{ptzCommand}&rtilt={dy}");
        }

        public override void ZoomIn(int a)
        {
            // Zoom follows the same pattern as focus: the lens controller is used when it supports
            // zoom, otherwise rzoom; ZoomOut is identical with the step negated.
            if (lensController.SupportsZoom())
                lensController.Zoom(a);
            else
                RelativeZoom(a);
        }

        public override void ZoomOut(int a)
        {
            var stepVal = -a;

            if (lensController.SupportsZoom())
                lensController.Zoom(stepVal);
            else
                RelativeZoom(stepVal);
        }

        public override void CenterOn(Point a, Size b)
        {
            // The target point is sent together with the width and height of the image it was
            // measured in.
            var aa = String.Format("{0}&center={1},{2}&imagewidth={3}&imageheight={4}",
                ptzCommand, a.X, a.Y, b.Width, b.Height);
            httpClient.GetCommandAsync(aa);
        }

        // Функция приближения областью
        public override void AreaZoomTo(Rectangle a, Size b)
        {
            // Рассчитать целевую точку. Она соответствует центу заданного прямоугольника
            int centerX = a.X + a.Width / 2;
            int centerY = a.Y + a.Height / 2;

            // The zoom value is 100 times the ratio of the image diagonal to the rectangle
            // diagonal. For example, an 800x600 image and a 100x100 rectangle at (200,100) give
            // centre 250,150 and z = 100*sqrt(1000000/20000) = 707 after truncation.
            int z = (int)(100.0 * Math.Sqrt((double)(b.Width * b.Width + b.Height * b.Height) /
                (a.Width * a.Width + a.Height * a.Height)));

            var aa = String.Format("{0}&areazoom={1},{2},{3}&imagewidth={4}&imageheight={5}",
                ptzCommand, centerX, centerY, z, b.Width, b.Height);
            httpClient.GetCommandAsync(aa);
        }

        // Обработать принятые от камеры данные о презетах
        internal static List<string> ParsePresetNames(string a)
        {
            // Each match needs "number = name" followed by a carriage return, so a final line
            // without one is skipped. The number is discarded and names keep their reply order;
            // for example, "2=Gate\r\n" yields "Gate".
            var rx = new Regex(@"(?<num>\d+)\s*=\s*(?<name>.*)\r");
            var res = new List<string>();
            foreach (Match match in rx.Matches(a))
            {
                if (match.Success) res.Add(match.Groups["name"].Value);
            }

            return res;
        }

        /// <summary>
        /// Returns true when at least one of pan, tilt or zoom is present, and missing ones stay 0;
        /// for example, "pan=30\ntilt=-5" gives (30, -5, 0). Null or empty text returns false with
        /// pos null.
        /// </summary>
        internal static bool TryParsePosition(string a, out AbsoluteCameraPosition pos)
        {
            pos = null;
            if (string.IsNullOrEmpty(a)) return false;

            var data = ParseParameters(a);
            bool f = false;

            int x = 0, y = 0;
            int zz = 0;
            if (data.ContainsKey("pan"))
            {
                x = data["pan"];
                f = true;
            }

            if (data.ContainsKey("tilt"))
            {
                y = data["tilt"];
                f = true;
            }

            if (data.ContainsKey("zoom"))
            {
                zz = (int)ZoomMapper.FromDevice(data["zoom"]);
                f = true;
            }

            if (!f) return false;

            pos = new Gardalor.IpDevices.PTZ.AbsoluteCameraPosition(x, y, zz);
            return true;
        }

        // Общая команда управления

        protected override void StopContinuousPanTilt()
        {
            // Stop commands are sent in the background, while the start commands below use the
            // blocking GetCommand and so return only after their request completes.
            httpClient.GetCommandAsync(ptzCommand + @"&continuouspantiltmove=0,0");
        }

        protected override void StopContinuousZoom()
        {
            httpClient.GetCommandAsync(ptzCommand + @"&continuouszoommove=0");
        }

        protected override void StopContinuousFocus()
        {
            httpClient.GetCommandAsync(ptzCommand + @"&continuousfocusmove=0");
        }

        protected override void StartContinuousPanTilt(int x, int y)
        {
            httpClient.GetCommand(string.Format("{0}&continuouspantiltmove={1},{2}",
                ptzCommand, x, y));
        }

        protected override void StartContinuousZoom(int a)
        {
            httpClient.GetCommand(string.Format("{0}&continuouszoommove={1}",
                ptzCommand, a));
        }

        protected override void StartContinuousZoomOut(int a)
        {
            // Zoom out reuses continuouszoommove with the speed negated; a value of 0 sends the
            // same text as StopContinuousZoom.
            httpClient.GetCommand(string.Format("{0}&continuouszoommove={1}",
                ptzCommand, -a));
        }

        protected override void StartContinuousFocus(int a)
        {
            // Autofocus is switched off with a background request before the blocking focus move
            // is sent; the reverse variant does the same with the speed negated.
            httpClient.GetCommandAsync(ptzCommand + @"&autofocus=off");
            httpClient.GetCommand(string.Format("{0}&continuousfocusmove={1}",
                ptzCommand, a));
        }

        protected override void StartContinuousFocusReverse(int a)
        {
            httpClient.GetCommandAsync(ptzCommand + @"&autofocus=off");
            httpClient.GetCommand(string.Format("{0}&continuousfocusmove={1}",
                ptzCommand, -a));
        }

        static Dictionary<string, int> ParseParameters(string a)
        {
            var res = ParameterRegex.Matches(a);

            // Builds a name-to-value map from every ParameterRegex match. Dictionary.Add throws
            // ArgumentException when a name repeats, and int.Parse throws OverflowException for
            // values outside the int range.
            var resAsDict = new Dictionary<string, int>(res.Count);
            foreach (System.Text.RegularExpressions.Match m in res)
            {
                string para = m.Groups["parameter"].Value;
                int val = int.Parse(m.Groups["value"].Value);
                resAsDict.Add(para, val);
            }

            return resAsDict;
        }

        // Обработка пресетов PTZ

        private string[] ReadPresets()
        {
            var res = new List<string>();
            // Without query support, no request is sent and an empty array is returned with a
            // warning.
            if (!queryCommandsSupported)
            {
                StreamHelpers.Logger.Warning(@"This camera does not support presets", @"{17C7FBE0-18DA-4B96-B155-3379BA8A74F1}");
                return res.ToArray();
            }

            // Зачитать пресеты
            var command = (ConnectionParams.IsMultiChannelServer || ConnectionParams.PanoramicMode != null)
                ? "presetposcam"
                : "presetposall";
            // Multi-channel servers and panoramic mode ask for presetposcam; other devices ask for
            // presetposall. An empty reply also returns an empty array.
            var data = httpClient.GetCommand(ptzCommand + @"&query=" + command);
            if (string.IsNullOrEmpty(data))
            {
                StreamHelpers.Logger.Warning(@"Error receiving PTZ cameras presets", @"{1F9C1541-B7A6-452A-A771-6666F6B6BFD2}");
                return res.ToArray();
            }
            res = ParsePresetNames(data);

            return res.ToArray();
        }

        private void RelativeZoom(int a)
        {
            // Converts a -100..100 step to the -9999..9999 rzoom range and sends it in the
            // background; RelativeFocus below does the same for rfocus.
            int zz = (int)StreamHelpers.CoordinateMapper.Map(a, -100, 100, -9999, 9999);
            httpClient.GetCommandAsync(string.Format("{0}&rzoom={1}", ptzCommand, zz));
        }

        private void RelativeFocus(int a)
        {
            int zz = (int)StreamHelpers.CoordinateMapper.Map(a, -100, 100, -9999, 9999);
            httpClient.GetCommandAsync(string.Format("{0}&rfocus={1}", ptzCommand, zz));
        }
    }

    /// <summary>
    /// Synchronous methods return the reply text, while the asynchronous ones return at once and
    /// only log failures.
    /// </summary>
    class AxisHttpClient : IAxisCommandSender
    {
        private readonly ConnectionParameters connectionParameters;
        private readonly CgiWebClient httpSession = new CgiWebClient(false);
        /// <summary>
        /// A single container is attached to every request, so cookies set by one reply are sent
        /// with later requests.
        /// </summary>
        private CookieContainer cookies = new CookieContainer();

        private readonly StreamHelpers.AsyncRequestSender asyncSender =
            new StreamHelpers.AsyncRequestSender();

        public AxisHttpClient(ConnectionParameters a)
        {
            connectionParameters = a;
        }

        // Отправить запрос POST и получить ответ
        public string PostCommand(string a, string b)
        {
            // Passing false selects a POST request, and b becomes its body.
            var req = CreateRequest(a, false);
            return SendRequest(req, b);
        }

        // Отправить запрос GET и получить ответ
        public string GetCommand(string a)
        {
            var req = CreateRequest(a);
            return SendRequest(req);
        }

        // Асинхронно отправить запрос POST
        public void PostCommandAsync(string a, string b)
        {
            var req = CreateRequest(a, false);
            asyncSender.BeginSend(req, new WebRequestData(b), OnAsyncCommandCompleted, req);
        }

        // Асинхронно отправить запрос GET
        public void GetCommandAsync(string a)
        {
            var req = CreateRequest(a);
            asyncSender.BeginSend(req, null, OnAsyncCommandCompleted, req);
        }

        private HttpWebRequest CreateRequest(string a, bool b = true)
        {
            // Authentication is turned off in the request settings; the bool selects GET (the
            // default) or POST.
            var req = new StreamHelpers.RequestSettings(connectionParameters, a) { UseAuthentication = false };
            var result = b ? (HttpWebRequest)StreamHelpers.WebRequestFactory.CreateGetRequest(req) : (HttpWebRequest)StreamHelpers.WebRequestFactory.CreatePostRequest(req);
            result.CookieContainer = cookies;
            return result;
        }

        private string SendRequest(WebRequest a, string b = "")
        {
            StreamHelpers.Logger.Debug("PTZAxisCamera Send PTZ command " + a.RequestUri + "\ndata: " + b);
            WebRequestData data = null;
            // An empty body sends no data object at all rather than an empty payload.
            if (!string.IsNullOrEmpty(b)) data = new WebRequestData(b);

            return httpSession.DownloadString(a, data);
        }

        private void OnAsyncCommandCompleted(IAsyncResult a)
        {
            try
            {
                // Any exception from EndSend is logged, together with the URL when AsyncState
                // holds the request, and is not passed on.
                asyncSender.EndSend(a);
            }
            catch (Exception ex)
            {
                var msg = @"PTZ Axis cameras, Error in async command callback";
                var request = a.AsyncState as WebRequest;
                if (request != null) msg = msg + " Url=" + request.RequestUri;

                StreamHelpers.Logger.LogException(ex, msg);
            }
        }
    }
}
