/*
 * Runs a background thread that keeps testing every enabled channel bound to one monitoring server
 * and merges each result into the shared AgentMain.ChannelStates table. It also decides whether an
 * error has newly appeared and so should raise an alarm. WorkerFunc picks the channels once and
 * then loops: CheckAllChannels calls CheckChannel for each channel and joins their alarm texts.
 * The loop then puts AgentMain.MailBody in front of that text and hands it to SendAlarmMessage,
 * while SNMP traps are sent channel by channel. Start launches the thread, Stop raises the flag
 * that ends the loop, and WaitFor joins the thread for up to three seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.Config;
using Gardalor.Monitoring;
using Localization.Strings;
using MacroscopSDK;

namespace Gardalor.MonitoringServer
{
    using ChannelInfo = Gardalor.Monitoring.ChannelInfo;
    /// <summary> Воркер, который опрашивает все камеры и делает контроль каждой из них.</summary>
    internal class CheckChannelsWorker : IFrameLog
    {
        /// <summary>Поток, занимающейся опросом.</summary>
        private readonly Thread _workerThread;

        /// <summary>текущий сервер.</summary>
        private readonly MonitoringServerSettings _serverSettings;

        /// <summary>Поведение мониторинга.</summary>
        private readonly IMonitoringBehaviour _behaviour;

        /// <summary>Декодер.</summary>
        private readonly FrameDecodingService _frameDecodingService;
        /// <summary>
        /// Holds the servers, channels and channel bindings. If it is null, the worker thread logs
        /// an error and exits right away, and Stopped still becomes true.
        /// </summary>
        private readonly CommonConfig _config;

        /// <summary>Объект обеспечивающий многопоточный доступ к переменной stopping.</summary>
        private readonly object stopLock = new object();

        private object lockSenderObject = new object();


        /// <summary> Последнее время, когда было отправлено письмо</summary>
        private DateTime lastTimeEmailSent = DateTime.MinValue;

        /// <summary> Последнее время, когда было отправлено СМС (в случае сбоя)</summary>
        private DateTime lastTimeSmsSent = DateTime.MinValue;

        /// <summary> Последнее время, когда был отправлен SnmpTrap</summary>
        private DateTime lastTimeSnmpTrapSent = DateTime.MinValue;

        /// <summary> Последнее время, когда была получена информация для свойств камеры типа высота и ширина</summary>
        public DateTime LastCheckInfoTime = DateTime.MinValue;

        /// <summary> Период обновления информации камеры для свойств камеры типа высота и ширина</summary>
        public TimeSpan InfoCheckPeriod = TimeSpan.FromHours(1);

        /// <summary> Предыдущее состояние</summary>
        private Dictionary<Guid, ChannelInfo> _previousChannelsInfoStatesForAlarmCheck = new Dictionary<Guid, ChannelInfo>();
        /// <summary>
        /// Minimum number of seconds between e-mails, copied once from AgentMain.SmtpInterval.
        /// Later changes in AgentMain do not reach this worker.
        /// </summary>
        private int minMailInterval;
        /// <summary>
        /// Minimum number of seconds between SNMP traps, copied once from AgentMain.SnmpInterval.
        /// </summary>
        private int minSnmpInterval;
        /// <summary>
        /// Minimum number of seconds between SMS messages: AgentMain.SmsSettings.interval, or 3600
        /// when no SMS settings exist at construction.
        /// </summary>
        private int minSmsInterval;

        private const string loggerName = nameof(CheckChannelsWorker);

        /// <summary>
        /// Logger for this worker. The IFrameLog implementation at the end of the class returns it,
        /// so the this.LogInfo and this.LogError calls write to it.
        /// </summary>
        private IMcLogger logger;

        /// <summary>Необходимо обновить информацию о камере.</summary>
        public bool NeedUpdateFrameSize => DateTime.UtcNow - LastCheckInfoTime > InfoCheckPeriod;

        /// <summary>Выдает true, если начат процесс остановки - флаг stopping стал true</summary> 
        public bool Stopping
        {
            // Reads the flag under stopLock. The loop and CustomSleep read the same volatile field
            // without the lock.
            get
            {
                lock (stopLock)
                {
                    return stopping;
                }
            }
        }

        /// <summary>Выдает true, если процесс остановки завершён.</summary> 
        public bool Stopped
        {
            // Becomes true only in WorkerFunc's finally block, after the thread has left its loop,
            // whether it ended normally or through an exception.
            get
            {
                lock (stopLock)
                {
                    return stopped;
                }
            }
        }

        /// <summary>переменная для остановки воркера</summary>     
        private volatile bool stopping;

        /// <summary>переменная выставления в true в конце метода WorkerFunc</summary>       
        private volatile bool stopped;

        /// <summary>Конструктор</summary>
        /// <param name="config"> конфигурация</param>
        /// <param name="serverSettings"> параметры подключения к конкретному серверу</param>
        /// <param name="behaviour"> Поведение мониторинга.</param>
        /// <param name="frameDecodingService"> Декодер.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public CheckChannelsWorker(CommonConfig config, MonitoringServerSettings serverSettings, IMonitoringBehaviour behaviour, FrameDecodingService frameDecodingService)
        {
            // Only behaviour and frameDecodingService are checked here. A null config is accepted
            // and handled once the thread runs.
            if (behaviour == null)
            {
                throw new ArgumentNullException("behaviour");
            }

            if (frameDecodingService == null)
            {
                throw new ArgumentNullException("frameDecodingService");
            }
            
            _config = config;
            _serverSettings = serverSettings;
            _behaviour = behaviour;
            _frameDecodingService = frameDecodingService;

            minSnmpInterval = AgentMain.SnmpInterval;
            minMailInterval = AgentMain.SmtpInterval;
            if (AgentMain.SmsSettings != null)
            {
                minSmsInterval = AgentMain.SmsSettings.interval;
            }
            else
            {
                minSmsInterval = 3600;
            }

            // The e-mail and SNMP timestamps start at construction, so the first e-mail or trap
            // waits a full interval. The SMS timestamp stays at DateTime.MinValue, so the first
            // SMS can be sent at once.
            lastTimeEmailSent = DateTime.UtcNow;
            lastTimeSnmpTrapSent = DateTime.UtcNow;


            // The stack is 10,000,000 bytes in a 64-bit process and 1,000,000 otherwise. As a
            // background thread it does not keep the process alive.
            _workerThread = new Thread(WorkerFunc, Environment.Is64BitProcess ? 10000000 : 1000000);
            _workerThread.IsBackground = true;
            // The thread name holds the object's hash code in hex, so that the threads of several
            // workers can be told apart in logs and debuggers.
            _workerThread.Name = string.Format("Check Channels Worker: {0:X}", GetHashCode());
            logger = Common.Logger.GetLogger(loggerName);
        }

        /// <summary>Начать работу каждого из логических устройств.</summary>
        public void Start()
        {
            // The thread can be started only once; calling Start a second time makes Thread.Start
            // throw.
            _workerThread.Start();
        }

        /// <summary>
        ///     Остановить работу логического устройства.
        ///     Устанавливает флаг остановки начала процесса остановки Stopping в true
        /// </summary>
        public void Stop()
        {
            lock (stopLock)
            {
                // Only raises the flag and does not wait. Call WaitFor afterwards to join the
                // thread.
                stopping = true;
            }
        }

        /// <summary>Возвращает состояние Closing, которое выдаёт true, если начат процесс остановки</summary>
        private bool IsClosing()
        {
            lock (stopLock)
            {
                return stopping;
            }
        }

        /// <summary> Функция, выполняющаяся в потоке</summary>
        private void WorkerFunc()
        {
            try
            {

                if (_config == null)
                {
                    this.LogError("Нет возможности опрашивать камеры, т.к. CommonConfig = null. fjhaw93r8ahse7w3");
                    return;
                }

                this.LogInfo("Запущен поток получения информации о камерах.");

                // Picks the server whose URL matches this worker's settings. If none matches,
                // server is null, the channel list below is empty, and every pass just sleeps one
                // second.
                SecServer server = _config.Servers.FirstOrDefault(srv => srv.GetServerUrl() == _serverSettings.ServerUrl);

                // The channel set is fixed here: enabled channels whose binding names this server.
                // Channels added to or enabled in the config later are not tested by this worker.
                var channels = new List<SecChannel>(_config.ChannelsConfig.SecChannels.Where(chDef => server != null && !chDef.IsDisabled && _config.ChannelsBindings[chDef.Id].ServerId == server.Id));
                // One resolver is kept for the thread's lifetime and passed to every CheckCamera
                // call in every pass.
                var archiveTestingTimeResolver = new ArchiveTestingTimeResolver();

                // The loop reads the volatile flag directly; Stop only sets it, so a stop takes
                // effect after the current pass over all channels, whose per-channel sleeps end
                // early once it is set.
                while (!stopping)
                {
                    try
                    {
                        try
                        {
                            // The text is non-empty only when at least one channel showed an
                            // alarmable error that was not present in its previous snapshot.
                            string chs = CheckAllChannels(channels, archiveTestingTimeResolver);
                            if (chs != string.Empty)
                            {
                                // MailBody is locked because it is shared. It is put in front of
                                // the combined text once per pass, not once per channel.
                                lock (AgentMain.MailBody)
                                {
                                    chs = AgentMain.MailBody + chs;
                                }

                                SendAlarmMessage(chs);

                            }

                        }
                        catch (Exception exp)
                        {
                            // An exception in one pass is logged and the loop goes on after the
                            // one-second pause. Channels after the failing one in that pass are
                            // skipped.
                            Common.Logger.LogError(exp, "Ошибка при работе CheckChannelsWorker. jfqw94rqw93awekl");
                        }
                    }
                    finally
                    {
                        // This one-second pause runs after every pass, even after an exception, on
                        // top of the sleeps after each channel.
                        Thread.Sleep(1000);
                    }

                }
            }
            catch (Exception exp)
            {
                // Catches exceptions raised outside the inner try, such as during channel
                // selection. These end the thread.
                Common.Logger.LogError(exp, "Неизвестная ошибка в CheckChannelsWorker. 84hahath48ha7");
            }
            finally
            {
                lock (stopLock)
                {
                    // stopping is cleared and stopped is set together under the lock, so once the
                    // thread is done Stopping reads false and Stopped reads true.
                    stopping = false;
                    stopped = true;
                }

                this.LogInfo("Остановлен поток получения информации о камерах.");
            }
        }

        /// <summary> Проверяет, все переданные камеры и выдает строку ошибки, в случае, если что-то сломалось.</summary>       
        /// <param name="channels"> Перечень камер для проверок.</param>
        /// <returns> Строка, в которой находится ошибка</returns>
        private string CheckAllChannels(IEnumerable<SecChannel> channels, ArchiveTestingTimeResolver archiveTestingTimeResolver)
        {
            // Error texts are joined in the order of the channel list, with nothing between them
            // except the line breaks each text starts with.
            string errors = string.Empty;

            foreach (SecChannel item in channels)
            {
                var chState = CheckChannel(item, archiveTestingTimeResolver);

                if (!string.IsNullOrEmpty(chState))
                {
                    errors += chState;
                }
            }

            // LastCheckInfoTime is refreshed only after the whole pass. This keeps
            // NeedUpdateFrameSize true for every channel in the pass, so with the one-hour period
            // all channels ask for frame size in the same pass.
            if (NeedUpdateFrameSize)
            {
                LastCheckInfoTime = DateTime.UtcNow;
            }

            return errors;
        }

        /// <summary>Проверяет, только состояние каждого из её logical-устройств (видео в реальном масштабе времени и/или архив).</summary>
        private string CheckChannel(SecChannel curTestingChannel, ArchiveTestingTimeResolver archiveTestingTimeResolver)
        {
            string chs = string.Empty;

            var channelId = curTestingChannel.Id;

            this.LogInfo($"Запущено тестирование камеры {curTestingChannel.Name}, IP адрес {curTestingChannel.Ip}, ID {channelId}");

            // A channel is probed unless its RTMainVideo is already marked Error in
            // AgentMain.ChannelStates. A channel with no entry is probed.
            bool needUpdate = true;
            lock (AgentMain.ChannelStates)
            {
                if (AgentMain.ChannelStates.ContainsKey(channelId))
                {
                    needUpdate = AgentMain.ChannelStates[channelId].FuncStatesByVS[ChFuncTypes.RTMainVideo] != ChFuncStates.Error;
                }
            }

            ChannelInfo curCheckResult = null;

            if (needUpdate)
            {
                // CheckCamera may return null. That case is handled below by returning no text.
                curCheckResult = TestCameras.CheckCamera(archiveTestingTimeResolver, curTestingChannel, _config, _serverSettings, AgentMain.IsDecoding, NeedUpdateFrameSize, _behaviour, _frameDecodingService);
            }
            else
            {
                this.LogInfo($"Камера {curTestingChannel.Name}, IP адрес {curTestingChannel.Ip}, ID {channelId} недоступна по сведениям инфо-канала, ее тестирование производится не будет.");
                // A channel that is not probed gets a state built with RTMainVideo set to Error,
                // and sound and archive set from the channel's settings.
                curCheckResult = ConstructStateForUnavailableChannel(curTestingChannel, _config);
            }

            // Returning here skips the sleep at the end, so the next channel is tested at once.
            if (curCheckResult == null)
            { // состояние ошибок не изменилось или сервер недоступен - вернемся в старое состояние.
                return string.Empty;
            }

            bool needSendSnmpTrap = false;

            // лочим глобальное состояние
            lock (AgentMain.ChannelStates)
            {
                if (AgentMain.ChannelStates.ContainsKey(channelId))
                {
                    var lastChannelsInfo = AgentMain.ChannelStates[channelId];

                    // The alarm baseline is seeded from the shared state the first time this
                    // worker meets the channel. An error already stored there therefore does not
                    // count as new.
                    if (!_previousChannelsInfoStatesForAlarmCheck.ContainsKey(channelId))
                    {
                        _previousChannelsInfoStatesForAlarmCheck[channelId] = lastChannelsInfo.DeepClone();
                    }

                    curCheckResult.IsUnknownState = false;
                    curCheckResult.ServerUrl = lastChannelsInfo.ServerUrl; // URL сервера для бд
                    curCheckResult.Name = lastChannelsInfo.Name;

                    if (lastChannelsInfo.DeviceCapabilities != null)
                    {
                        curCheckResult.DeviceCapabilities = lastChannelsInfo.DeviceCapabilities;
                    }

                    // The new frame size is kept only in a refresh pass, and only when both sides
                    // are non-zero. For example, if a refresh is due and the check returns 1920x0,
                    // the stored height and width are carried over.
                    if (!NeedUpdateFrameSize || (curCheckResult.FrameHeight == 0 || curCheckResult.FrameWidth == 0))
                    {
                        curCheckResult.FrameHeight = lastChannelsInfo.FrameHeight;
                        curCheckResult.FrameWidth = lastChannelsInfo.FrameWidth;
                    }

                    // The result's own function states are replaced by the stored FuncStatesByVS
                    // value, and the alarm checks below read that value.
                    curCheckResult.FuncStatesByVS = lastChannelsInfo.FuncStatesByVS;

                    // When real-time video is in error, sound and archive are set to Error or Off
                    // from the channel's settings. Their stored states are not trusted in that
                    // case.
                    if (curCheckResult.FuncStatesByVS[ChFuncTypes.RTMainVideo] == ChFuncStates.Error)
                    {
                        MakeErrorStatusesWhenHasErrorInRtMainVideo(curCheckResult, curTestingChannel);
                    }

                    // Stored under the result's own ChannelId, not under channelId.
                    AgentMain.ChannelStates[curCheckResult.ChannelId] = curCheckResult;
                }
                else
                {
                    this.LogError("ChannelStates не содержит необходимого идентификатора. jc89s4tha94o0");
                }
                // Every function type starts as not alarmable, and only RTMainVideo and
                // ArchiveVideo are switched by this server's IsChannelAlarm. The IO and DVR HDD
                // flags stay true when no settings exist for the server URL.
                Dictionary<ChFuncTypes, bool> mustAlarm = new Dictionary<ChFuncTypes, bool>();
                foreach (var item in Enum.GetValues(typeof(ChFuncTypes)))
                {
                    mustAlarm.Add((ChFuncTypes)item, false);
                }
                bool mustAlarm_IsAlarmOutput = true;
                bool mustAlarm_IsDvrHddAlarm = true;
                MonitoringServerSettings msSettings = null;
                // This lock is taken while ChannelStates is held. Any code that takes both locks
                // must take them in this same order, or the threads can deadlock.
                lock (AgentMain.ServersMonitoringSettings)
                {
                    if (AgentMain.ServersMonitoringSettings.TryGetValue(curCheckResult.ServerUrl, out msSettings))
                    {
                        mustAlarm[ChFuncTypes.RTMainVideo] = msSettings.IsChannelAlarm;
                        mustAlarm[ChFuncTypes.ArchiveVideo] = msSettings.IsChannelAlarm;

                        mustAlarm_IsAlarmOutput = msSettings.IsAlarmOutput;
                        mustAlarm_IsDvrHddAlarm = msSettings.IsDvrHddAlarm;
                    }
                }

                // The logged list names every function in error, whether or not it is alarmable or
                // new.
                string alarmFuncErrors = "";
                foreach (var item in Enum.GetValues(typeof(ChFuncTypes)))
                {
                    if (curCheckResult.IsFuncError((ChFuncTypes)item))
                    {
                        alarmFuncErrors += " " + ((ChFuncTypes)item).ToString();
                    }
                }
                if (alarmFuncErrors != "")
                {
                    this.LogInfo($"Результат: на камере {curTestingChannel.Name}, IP адрес {curTestingChannel.Ip}, ID {curTestingChannel.Id} тревоги: {alarmFuncErrors}");
                }

                var isAlarmAndAlarmStateChanged = false;

                var prevState = _previousChannelsInfoStatesForAlarmCheck[channelId];

                // True whenever any alarmable error is present, whether or not it is new. Only the
                // check inside decides whether alarm text is written.
                var isAlarm = CheckIsAlarm(curCheckResult, mustAlarm) || (curCheckResult.IsIOError && mustAlarm_IsAlarmOutput) || (curCheckResult.IsDvrHddError && mustAlarm_IsDvrHddAlarm);
                if (isAlarm)
                {
                    // если что-то сломалось, и камерой зафиксирована ошибка по одной из функциональностей, стоит пересчитать предыдущее состояние и запомнить его в качестве последнего.
                    isAlarmAndAlarmStateChanged = CheckIsAlarmAndAlarmStateChanged(curCheckResult, prevState, mustAlarm) || ((curCheckResult.IsIOError && !prevState.IsIOError) && mustAlarm_IsAlarmOutput) || ((curCheckResult.IsDvrHddError && !prevState.IsDvrHddError) && mustAlarm_IsDvrHddAlarm);

                    // The header line is followed by labels for every alarmable error present, not
                    // only the new one. For example, if RTMainVideo has just failed while
                    // ArchiveVideo was already failing, and IsChannelAlarm is true, both the
                    // real-time and the archive labels are written.
                    if (isAlarmAndAlarmStateChanged)
                    {
                        chs += "\r\n " + McMonitorAgent.LabelCameraError + " \"" + curCheckResult.Name + "\" (" + McMonitorAgent.CameraAddress + "=" + curCheckResult.Ip + " " + McMonitorAgent.ServerAddress + "=" + curCheckResult.ServerUrl + "):";

                        if (curCheckResult.IsFuncError(ChFuncTypes.RTMainVideo) && mustAlarm[ChFuncTypes.RTMainVideo])
                        {
                            chs += " " + McMonitorAgent.LabelRTError;
                        }

                        if (curCheckResult.IsFuncError(ChFuncTypes.ArchiveVideo) && mustAlarm[ChFuncTypes.ArchiveVideo])
                        {
                            chs += " " + McMonitorAgent.LabelArchiveError;
                        }

                        if (curCheckResult.IsIOError && mustAlarm_IsAlarmOutput)
                        {
                            chs += " " + McMonitorAgent.LabelIOError;
                        }

                        if (curCheckResult.IsDvrHddError && mustAlarm_IsDvrHddAlarm)
                        {
                            chs += " " + McMonitorAgent.LabelDvrHddError;
                        }
                    }

                    // The baseline is updated in both branches. An error therefore raises alarm
                    // text once, and again only after it clears and then comes back.
                    _previousChannelsInfoStatesForAlarmCheck[channelId] = curCheckResult.DeepClone();

                    // A trap is requested on every pass in which an alarmable error is present.
                    // Only minSnmpInterval in SendSnmpTrap limits how often traps are sent.
                    needSendSnmpTrap = true;
                }
                else
                {
                    _previousChannelsInfoStatesForAlarmCheck[channelId] = curCheckResult.DeepClone();
                }
            }

            if (needSendSnmpTrap)
            {
                SendSnmpTrap(curCheckResult);
            }

            // Only probed channels wait LocalTestingInterval seconds afterwards. Skipped channels
            // let the pass move on at once.
            if (needUpdate)
            {
                CustomSleep(AgentMain.LocalTestingInterval * 1000);
            }

            return chs;
        }

        /// <summary>
        /// если что-то сломалось и по видео ошибка - запись и ошибка по звукп должны быть отмечены как ошибки
        /// </summary>
        /// <param name="newState">новое состояние</param>
        /// <param name="curTestingChannel">исходные данные по каналу</param>
        public static void MakeErrorStatusesWhenHasErrorInRtMainVideo(ChannelInfo newState, SecChannel curTestingChannel)
        {
            // RTSound is Error only when both sound and sound recording are on; otherwise it is
            // Off. Archive is Error only when the archive is enabled.
            newState.FuncStatesByVS[ChFuncTypes.RTSound] = curTestingChannel.IsSoundOn && curTestingChannel.IsSoundRecOn ? ChFuncStates.Error : ChFuncStates.Off;
            newState.FuncStatesByVS[ChFuncTypes.ArchiveVideo] = curTestingChannel.ArchiveEnabled ? ChFuncStates.Error : ChFuncStates.Off;
        }

        private ChannelInfo ConstructStateForUnavailableChannel(SecChannel curTestingChannel, CommonConfig config)
        {
            // The server is looked up through the config by channel ID, and its URL and ID go into
            // the new ChannelInfo.
            SecServer cameraServer = config.GetServerByChannel(curTestingChannel.Id);
            string curServerUrl = cameraServer.GetServerUrl();

            var retVal = new ChannelInfo(curTestingChannel, cameraServer.Id, curServerUrl)
            {
                FuncStatesByVS = { [ChFuncTypes.RTMainVideo] = ChFuncStates.Error }
            };

            MakeErrorStatusesWhenHasErrorInRtMainVideo(retVal, curTestingChannel);

            return retVal;
        }

        /// <param name="newState">новое состояние</param>
        /// <param name="previousState">предыдущее состояние</param>
        /// <param name="mustAlarm">состояние должно быть Alarm (сообщить о нём оператору)</param>
        private static bool CheckIsAlarmAndAlarmStateChanged(ChannelInfo newState, ChannelInfo previousState, Dictionary<ChFuncTypes, bool> mustAlarm)
        {
            // Returns true at the first function type that is in error now, was not in error
            // before, and is alarmable. For example, an archive error now and before does not
            // count. An RTMainVideo error now that was fine before, with IsChannelAlarm true,
            // returns true.
            foreach (var item in Enum.GetValues(typeof(ChFuncTypes)))
            {
                bool curIsFuncError = newState.IsFuncError((ChFuncTypes)item);
                bool prevIsFuncError = previousState.IsFuncError((ChFuncTypes)item);

                if (curIsFuncError && !prevIsFuncError && mustAlarm[(ChFuncTypes)item])
                {
                    return true;
                }
            }

            return false;
        }

        /// <param name="newState">новое состояние</param>
        /// <param name="mustAlarm">состояние должно быть Alarm (сообщить о нём оператору)</param>
        private static bool CheckIsAlarm(ChannelInfo newState, Dictionary<ChFuncTypes, bool> mustAlarm)
        {
            // Returns true as soon as any function type is both in error now and alarmable. The
            // previous state is not looked at.
            foreach (var item in Enum.GetValues(typeof(ChFuncTypes)))
            {
                if (newState.IsFuncError((ChFuncTypes)item) && mustAlarm[(ChFuncTypes)item])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary> Отправляет письмо с ошибкой.</summary>      
        /// <param name="message"> Сообщение.</param>
        private void SendAlarmMessage(string message)
        {
            try
            {
                if (AgentMain.MailSending)
                {
                    var ti = (DateTime.UtcNow - lastTimeEmailSent).TotalSeconds;
                    // Convert.ToInt32 rounds the elapsed seconds, so with a 300 s interval, 299.6
                    // s counts as 300 and passes. The timestamp is set before sending, so a failed
                    // send still starts a new interval.
                    if (Convert.ToInt32(ti) >= minMailInterval)
                    {
                        lastTimeEmailSent = DateTime.UtcNow;

                        // The full message goes to the tester log just before the e-mail, and only
                        // when the e-mail interval allows it.
                        RtTester.RtTesterLogger.LogInfo(message);
                        AgentMain.EmailSender.SendMail(message, McMonitorAgent.LabelCameraError);
                    }
                }

                if (AgentMain.SmsSending)
                {
                    var ti = (DateTime.UtcNow - lastTimeSmsSent).TotalSeconds;
                    // Unlike the e-mail and SNMP checks, this comparison uses the elapsed seconds
                    // unrounded.
                    if (ti >= minSmsInterval)
                    {
                        // The SMS carries only the first 100 characters of the message. Since
                        // AgentMain.MailBody comes first, the camera details may be cut off.
                        int maxLen = 100;
                        int len = Math.Min(maxLen, message.Length);
                        string sub = message.Substring(0, len);
                        lastTimeSmsSent = DateTime.UtcNow;
                        lock (AgentMain.SmsSettings)
                        {
                            MessageSender.sendSms(AgentMain.SmsSettings, sub);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Common.Logger.LogError(err, "Ошибка в функции отправки сообщений для канала");
            }
        }

        // отправка snmp-trap
        private void SendSnmpTrap(ChannelInfo chanState)
        {
            try
            {
                if (AgentMain.SnmpTrap)
                {
                    var ti = (DateTime.UtcNow - lastTimeSnmpTrapSent).TotalSeconds;
                    // The same rounded-seconds check as for e-mail. The trap carries only the
                    // RTMainVideo and ArchiveVideo error flags, plus IP and server URL.
                    if (Convert.ToInt32(ti) >= minSnmpInterval)
                    {
                        lastTimeSnmpTrapSent = DateTime.UtcNow;
                        SNMPTrapSender.sendSNMPTrapForChannel(
                            chanState.ChannelId.ToString(),
                            chanState.IsFuncError(ChFuncTypes.RTMainVideo),
                            chanState.IsFuncError(ChFuncTypes.ArchiveVideo),
                            chanState.Ip,
                            chanState.ServerUrl);
                    }
                }
            }
            catch (Exception err)
            {
                // Failures in sending traps are logged with an empty message text and do not stop
                // the worker.
                Common.Logger.LogError(err, "");
            }
        }

        private void CustomSleep(int milliseconds)
        {
            // Sleeps in 100 ms steps and checks stopping before each step, so Stop cuts the wait
            // short within about 100 ms. For example, 5000 ms gives 51 steps, about 5.1 s, and 0
            // gives one 100 ms step.
            int loopCount = (milliseconds / 100) + 1;
            for (int i = 0; i < loopCount && !stopping; ++i)
            {
                Thread.Sleep(100);
            }
        }


        IMcLogger IFrameLog.LoggerInstance => logger;

        string IFrameLog.GetFormattedLogStr(string info)
        {
            // Log text is returned unchanged, with no worker-specific prefix.
            var retVal = info;
            return retVal;
        }

        internal bool WaitFor()
        {
            // Waits up to 3 s for the thread to finish. Returns false if it is still running, for
            // example while inside a camera check.
            return _workerThread.Join(3000);
        }
    }
}
