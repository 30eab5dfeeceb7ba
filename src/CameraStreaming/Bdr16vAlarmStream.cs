/*
 * Polls a recorder over HTTP for alarm state and passes that state to a digital-input helper and a
 * motion helper. OpenStream logs in and keeps the Set-Cookie value. It then reads sysconfig.xml to
 * collect closed alarm inputs into a list, and only after that opens the base stream. On each
 * poll, RecieveData fetches sys_state_get as JSON using the cookie; ClearSources logs out and
 * empties the list. The list instance is shared with the digital-input helper, so its contents at
 * poll time decide which port numbers the helper reports.
 */
namespace CameraStreaming
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Xml.Linq;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Device.Alarm;
    using Basic.Device.Alarm.DigitalInputs;
    using Basic.Device.Alarm.Detection;
    using StreamHelpers;
    using DeviceEvents;
    using Newtonsoft.Json;
    using MideDor.DevCon.Beward.Models.BDR16V.Alarm;

    internal class Bdr16vAlarmStream : AlarmSubStreamBase<BDR16V_AlarmStatus, IAlarmArea>
    {
        /// <summary>
        /// The Set-Cookie value from the login response, attached to the config, state and logout
        /// requests.
        /// </summary>
        private string sessionCookie;
        // Список номеров замкнутых тревожных входов.
        private readonly List<int> closedInputs;

        public Bdr16vAlarmStream(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            this.closedInputs = new List<int>();
            this.conParams = connectionParameters;
            // The helper gets this same list instance, not a copy, so the entries added in
            // OpenStream and removed in ClearSources are exactly what it sees.
            this.IOHelper = new Bdr16vDigitalInputsHelper(base.OnInputSignalLevelChanged, this.closedInputs);
            this.MdHelper = new MotionDetectionHelper5(connectionParameters, base.OnMotionDetected, base.OnNoMotionDetected);
        }

        protected override bool OpenStream(CancellationToken ct)
        {
            // Логинимся на сервере, сохраняем куки сессии.
            var loginRoot = new RequestSettings(this.conParams, "/auth/login");
            // If the login response has no Set-Cookie header, the open fails before any other
            // request is made.
            if (!CgiCommandExecutor.GetHeaders(WebRequestFactory.CreatePostRequest(loginRoot), null).TryGetValue("Set-Cookie", out this.sessionCookie))
            {
                return false;
            }

            var configRequest = new RequestSettings(this.conParams, "/sysconfig.xml");
            configRequest.SetCookie(this.sessionCookie);
            // Опрашиваем регистратор, чтобы узнать номера замкнутых тревожных входов.
            var config = XDocument.Parse(CgiCommandExecutor.DownloadString(WebRequestFactory.CreateGetRequest(configRequest)));
            // A config document without a root element fails the open.
            if (config.Root == null)
            {
                return false;
            }

            // Парсим полученный ответ.
            var eventElement = config.Root.Element("event");
            // Reads alarmIn1 through alarmIn4 from the event element as four hex strings.
            var alarmInValues = new string[4];
            for (var i = 0; i < 4; i++)
            {
                var elementName = "alarmIn" + (i + 1);
                alarmInValues[i] = eventElement.Element(elementName).Value;
            }

            this.CollectClosedInputs(alarmInValues);
            // The base stream opens only after the closed-input list is filled.
            return base.OpenStream(ct);
        }

        /// <summary>
        /// Parses each string as hex and adds every set bit position among the first InputCount
        /// bits; for example "5" (binary 101) adds 0 and 2.
        /// </summary>
        private void CollectClosedInputs(string[] values)
        {
            foreach (var hex in values)
            {
                var index = int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                if (index == 0)
                {
                    this.closedInputs.Add(index);
                }

                for (var j = 0; j < Bdr16vDigitalInputsHelper.InputCount; j++)
                {
                    if (ByteArrayExtentions.IsBitSet(index, j))
                    {
                        this.closedInputs.Add(j);
                    }
                }
            }
        }

        protected override AlarmType GetAlarmDataType(BDR16V_AlarmStatus data)
        {
            if (data != null)
            {
                return AlarmType.Empty;
            }

            return AlarmType.Undefined;
        }

        protected override void ClearSources()
        {
            var logoutCommand = "/logout";
            var logoutRoot = new RequestSettings(this.conParams, logoutCommand);
            logoutRoot.SetCookie(this.sessionCookie);
            CgiCommandExecutor.DownloadString(WebRequestFactory.CreatePostRequest(logoutRoot));
            // Clearing the shared list stops a reconnect from adding to the entries collected on
            // the previous open.
            this.closedInputs.Clear();
            base.ClearSources();
        }

        protected override BDR16V_AlarmStatus RecieveData(CancellationToken ct)
        {
            // One state request per poll; the JSON response is deserialized directly into the
            // status type.
            var command = "/information/sys_state_get";
            var stateRequest = new RequestSettings(this.conParams, command);
            stateRequest.SetCookie(this.sessionCookie);
            var json = CgiCommandExecutor.DownloadString(WebRequestFactory.CreateGetRequest(stateRequest));
            return JsonConvert.DeserializeObject<BDR16V_AlarmStatus>(json);
        }
    }

    internal class MotionDetectionHelper5 : DetectionBaseHelper<BDR16V_AlarmStatus, IAlarmArea>
    {
        public MotionDetectionHelper5(ConnectionParameters connectionParameters, Action<Rect[]> onMotionDetected, Action onMotionEnded) : base(connectionParameters, onMotionDetected, onMotionEnded, false)
        {
        }

        /// <summary>
        /// A null status gives null; Motion 0 gives false, and any other value gives true.
        /// </summary>
        protected override bool? _ProcessDetectionData(IAlarmArea detectionData, BDR16V_AlarmStatus status)
        {
            if (status == null)
            {
                return null;
            }

            // Motion = 0 - статическая сцена, 1 - движение.
            if (status.Motion == 0)
            {
                return false;
            }

            return true;
        }
    }

    internal class Bdr16vDigitalInputsHelper : DigitalInputsHelperBase<BDR16V_AlarmStatus>
    {
        /// <summary>
        /// The number of alarm bits examined, both when closed inputs are collected and when states
        /// are reported.
        /// </summary>
        public static int InputCount = 16;
        // Список номеров замкнутых тревожных входов.
        private readonly List<int> closedInputs;

        public Bdr16vDigitalInputsHelper(Action<int, int> onDigitalInputChanged, List<int> closedInputs) : base(onDigitalInputChanged)
        {
            this.closedInputs = closedInputs;
        }

        protected override void _ProcessDigitalInputsData(BDR16V_AlarmStatus status)
        {
            // Значение входов в hex формате
            // bit 0: digital alarm status - 1(триггер), 0(норма)
            // bit 1: motion alarm - 1(триггер), 0(норма)
            var hex = int.Parse(status.Alarm, System.Globalization.NumberStyles.HexNumber);
            for (var i = 0; i < InputCount; i++)
            {
                var state = ByteArrayExtentions.GetBit(hex, i);
                // Если вход разомкнут - значение -1.
                var number = this.closedInputs.IndexOf(i);
                base.AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(number, state));
            }
        }
    }
}
