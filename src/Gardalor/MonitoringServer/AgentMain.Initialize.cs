/*
 * Initialize reads the XML settings file in the executable's directory through a dynamic parser
 * and starts the camera-service module on the configured port. It then fills static fields for
 * decoding, SNMP, mail, SMS and test intervals. Each group has its own try block, so a bad group
 * is logged while later groups are still read. Next it builds per-server settings from the servers
 * list, or takes them from plugins when none were added. For each server it starts an info worker
 * wired to UpdateConfig and StartServer, plus a heartbeat worker, all keyed by normalized URL.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Macroscop;

using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.Monitoring;
using Gardalor.SNMP;


namespace Gardalor.MonitoringServer
{
    static partial class AgentMain
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public static void Initialize()
        {
            // Создаем логирование запросов
            LogUtils.CreateFileAppender("RequestLog", "[%date]%n%message%n%n");
            // logger receives status messages and is passed into the builder, while appLogger
            // receives the settings-read and port messages.
            logger = LogUtils.GetLogger("RequestLog");

            appLogger = LogUtils.GetAppLogger();

            try
            {
                // The path is built from the executable directory, not the working directory. A
                // missing or unparsable file throws into the outer catch, so nothing below runs.
                dynamic settings = new DynamicXmlParser(Path.Combine(Paths.GetExecutableDir(), SettingsFileName));

                appLogger.LogInfo("Прочитали настройки из xml");

                // считали порт модуля
                port = Convert.ToInt32(settings.port.ToString());
                // The port is required: if the element is absent or not an integer, the conversion
                // throws into the outer catch, and neither the module nor any worker starts.
                appLogger.LogInfo("Порт: " + port);

                // The module starts here, before the remaining settings are read, so it keeps
                // running even if later groups fail; _run holds the started instance.
                _builder = new MonitoringServerBuilder(logger, port);
                (_run = CameraServiceFactory.RunService<MonitoringServerModule>(_builder, new CommandLineOptions(Environment.GetCommandLineArgs(), true))).Start();

                // (необязательно) отключено по умолчанию
                if (settings.isDecoding != null)
                    isDecoding = settings.isDecoding.ToString() == "true";

                // isDecoding changes only when the element exists, and only the exact text "true"
                // enables it, so "True" or "1" leave it false.
                logger.LogInfo("Статус декодирования: " + isDecoding.ToString());

                // считали порт и ip snmp-сервера
                try
                {
                    // Steps in this block run in order until one throws: if snmpPort is "abc",
                    // snmpTrap and snmpIP get the new values while snmpPort and snmpInterval keep
                    // their previous ones.
                    if (settings.snmpTrap != null)
                        snmpTrap = settings.snmpTrap.ToString() == "true";
                    snmpIP = settings.snmpIP;
                    snmpPort = Convert.ToInt32(settings.snmpPort.ToString());
                    snmpInterval = Convert.ToInt32(settings.snmpInterval.ToString());
                }
                catch (Exception e)
                {
                    LogUtils.LogError(e, "Ошибка при инициализации snmp-настроек");
                }

                try
                {
                    // mailSending is assigned first, so it keeps the value read even when creating
                    // the sender or a later step throws; the SMTP port must parse as an integer.
                    mailSending = settings.mailSending.ToString() == "true";
                    _emailSender = new EmailSender(settings.smtpHost.ToString(), Convert.ToInt32(settings.smtpPort.ToString()), settings.smtpUserName.ToString(), settings.smtpPassword.ToString());

                    // The explicit check puts a readable message into the log below; the sender
                    // already exists at this point but gets no From address.
                    if (settings.mailFrom == null)
                        throw new GardalorException("Не задано поле mailFrom.");

                    _emailSender.From = settings.mailFrom.ToString();

                    // Each child element of mailTo is added as one recipient, in document order.
                    foreach (var mailTo in settings.mailTo.Children)
                        _emailSender.ToList.Add(mailTo.ToString());

                    mailBody = settings.mailBody.ToString();
                    // smtpInterval is read last, so a missing mailBody leaves it at its previous
                    // value.
                    smtpInterval = Convert.ToInt32(settings.smtpInterval.ToString());
                }
                catch (Exception e)
                {
                    LogUtils.LogError(e, "Проблема при инициализации отправки сообщений");
                }

                // в случае отправки смс
                try
                {
                    // The whole SMS group is skipped when there is no SmsSettings element;
                    // smsSending is read from the top level, not from inside SmsSettings.
                    if (settings.SmsSettings != null)
                    {
                        smsSending = settings.smsSending.ToString() == "true";
                        smsSettings = new MonitoringSmsSettings();

                        smsSettings.portName = settings.SmsSettings.portName;
                        smsSettings.baudRate = Convert.ToInt32(settings.SmsSettings.baudRate.ToString());

                        // Names are matched case-sensitively against the Parity member names; any
                        // other text, such as "even", falls back to None.
                        switch ((string)settings.SmsSettings.parity.ToString())
                        {
                            case "None":
                                smsSettings.parity = System.IO.Ports.Parity.None;
                                break;
                            case "Even":
                                smsSettings.parity = System.IO.Ports.Parity.Even;
                                break;
                            case "Mark":
                                smsSettings.parity = System.IO.Ports.Parity.Mark;
                                break;
                            case "Odd":
                                smsSettings.parity = System.IO.Ports.Parity.Odd;
                                break;
                            case "Space":
                                smsSettings.parity = System.IO.Ports.Parity.Space;
                                break;
                            default:
                                smsSettings.parity = System.IO.Ports.Parity.None;
                                break;
                        }

                        // smsSettings is already replaced by a new object, so if dataBits does not
                        // parse, it keeps the port, baud rate and parity set above and default
                        // values for the rest.
                        smsSettings.dataBits = Convert.ToInt32(settings.SmsSettings.dataBits.ToString());

                        // Unrecognized stop-bit text falls back to One, unlike parity, which falls
                        // back to None.
                        switch ((string)settings.SmsSettings.stopBits.ToString())
                        {
                            case "None":
                                smsSettings.stopBits = System.IO.Ports.StopBits.None;
                                break;
                            case "One":
                                smsSettings.stopBits = System.IO.Ports.StopBits.One;
                                break;
                            case "OnePointFive":
                                smsSettings.stopBits = System.IO.Ports.StopBits.OnePointFive;
                                break;
                            case "Two":
                                smsSettings.stopBits = System.IO.Ports.StopBits.Two;
                                break;
                            default:
                                smsSettings.stopBits = System.IO.Ports.StopBits.One;
                                break;
                        }

                        smsSettings.phoneNumber = settings.SmsSettings.phoneNumber;
                        // The interval is parsed last; a failure here leaves every other SMS field
                        // already filled.
                        smsSettings.interval = Convert.ToInt32(settings.SmsSettings.interval.ToString());
                    }
                }
                catch (Exception e)
                {
                    LogUtils.LogError(e, "Ошибка при инициализации настроек sms сообщения");
                }

                // временной интервал для цикла тестирования камер
                try
                {
                    // This interval is optional: absent keeps the current value, and a non-integer
                    // is logged and also keeps it.
                    if (settings.localTestingInterval != null)
                        localTestingInterval = Convert.ToInt32(settings.localTestingInterval.ToString());
                }
                catch (Exception e)
                {
                    LogUtils.LogError(e, "Некорректно задан временной интервал между тестированием камер");
                }

                // временной интервал для цикла
                try
                {
                    // Same rule as the local interval: absent or invalid leaves the current value.
                    if (settings.globalTestingInterval != null)
                        globalTestingInterval = Convert.ToInt32(settings.globalTestingInterval.ToString());
                }
                catch (Exception e)
                {
                    LogUtils.LogError(e, "Некорректно задан временной интервал между циклами тестирования");
                }

                // считали список читаемых сервером
                List<object> serversList = null;
                // Each child element of servers describes one monitored server.
                if (settings.servers != null)
                    serversList = settings.servers.Children;

                if (serversList != null)
                {
                    foreach (dynamic serverSettingsValue in serversList)
                    {
                        try
                        {
                            // Each server is built in its own try block, so one bad entry is
                            // logged and skipped without affecting the others.
                            var temp = new MonitoringServerSettings();
                            string serverUrl = serverSettingsValue.ServerUrl;
                            // The normalized URL becomes the key in every collection below, so
                            // later lookups must use the normalized form.
                            temp.ServerUrl = UrlUtils.NormalizeUrl(serverUrl);
                            temp.ServerLogin = serverSettingsValue.ServerLogin;
                            temp.ServerPass = serverSettingsValue.ServerPass;

                            // Each flag is optional; only "true" sets it, and an absent element
                            // leaves the default of MonitoringServerSettings.
                            if (serverSettingsValue.alarm_is_available != null)
                                temp.Alarm_is_available = serverSettingsValue.alarm_is_available.ToString() == "true";

                            if (serverSettingsValue.isAlarmCpu != null)
                                temp.IsAlarmCpu = serverSettingsValue.isAlarmCpu.ToString() == "true";

                            if (serverSettingsValue.isAlarmRam != null)
                                temp.IsAlarmRam = serverSettingsValue.isAlarmRam.ToString() == "true";

                            if (serverSettingsValue.isAlarmNtw != null)
                                temp.IsAlarmNtw = serverSettingsValue.isAlarmNtw.ToString() == "true";

                            if (serverSettingsValue.isAlarmOutput != null)
                                temp.IsAlarmOutput = serverSettingsValue.isAlarmOutput.ToString() == "true";

                            if (serverSettingsValue.isDvrHddAlarm != null)
                                temp.IsDvrHddAlarm = serverSettingsValue.isDvrHddAlarm.ToString() == "true";

                            if (serverSettingsValue.isChannelAlarm != null)
                                temp.IsChannelAlarm = serverSettingsValue.isChannelAlarm.ToString() == "true";

                            // A threshold that is not an integer throws, and the whole server
                            // entry is skipped.
                            if (serverSettingsValue.alarm_cpu != null)
                                temp.Alarm_cpu = Convert.ToInt32(serverSettingsValue.alarm_cpu.ToString());

                            if (serverSettingsValue.alarm_ram != null)
                                temp.Alarm_ram = Convert.ToInt32(serverSettingsValue.alarm_ram.ToString());

                            if (serverSettingsValue.alarm_ntw != null)
                                temp.Alarm_ntw = Convert.ToInt32(serverSettingsValue.alarm_ntw.ToString());


                            // CmnConfigs is filled only after this Add succeeds; if the second Add
                            // throws, the server stays in ServersMonitoringSettings without a
                            // CmnConfigs entry.
                            ServersMonitoringSettings.Add(temp.ServerUrl, temp);
                            // Each server gets a null configuration entry under its URL.
                            CmnConfigs.Add(temp.ServerUrl, null);
                        }
                        catch (Exception e)
                        {
                            LogUtils.LogError(e, "Ошибка при инициализации сервера");
                        }
                    }
                }
                else
                    logger.LogInfo("В настройках не задан ни один сервер");

                // Plugins are asked only when no server was added from the file, including when
                // every entry failed. These adds have no inner try, so an exception goes to the
                // outer catch before any worker starts.
                if (ServersMonitoringSettings.Count == 0)
                {
                    foreach (IMonitoringPlugin plugin in MonitoringServerBuilder.MonitoringPlugins)
                    {
                        foreach (var it in plugin.GetMonitoringServersSettings())
                        {
                            ServersMonitoringSettings.Add(it.ServerUrl, it);
                            CmnConfigs.Add(it.ServerUrl, null);
                        }
                    }
                }


                logger.LogInfo("Считали все настройки");

                // создаем рабочие объекты
                foreach (MonitoringServerSettings it in ServersMonitoringSettings.Values)
                {
                    // Each server gets one info worker, one state object and one heartbeat worker,
                    // all created from the same URL.
                    ServerInfoWorker serverInfoWorker = new ServerInfoWorker(it.ServerUrl);

                    // The handlers are attached before Start, so events raised once the worker
                    // runs reach UpdateConfig and StartServer.
                    serverInfoWorker.ConfigChangedEvent += new EventHandler(UpdateConfig);
                    serverInfoWorker.ServerStartedEvent += new EventHandler(StartServer);

                    VideoServerState serverState = new VideoServerState(it.ServerUrl);

                    // State and worker are registered under the URL before the worker is started.
                    ServerStates.Add(it.ServerUrl, serverState);
                    ServerInfoWorkers.Add(it.ServerUrl, serverInfoWorker);
                    serverInfoWorker.Start();


                    logger.LogInfo("Запустили мониторинг сервера: " + it.ServerUrl);

                    // Heartbeat workers are kept in a plain list rather than by URL, and each is
                    // added after it has started.
                    HeartbeatWorker heartbeatWorker = new HeartbeatWorker(it.ServerUrl);
                    heartbeatWorker.Start();
                    HeartbeatWorkers.Add(heartbeatWorker);
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled by an inner block ends Initialize here; workers
                // started for earlier servers keep running.
                LogUtils.LogError(ex, "Ошибка инициализации. jflhaseoijlksd");
            }

        }
    }
}
