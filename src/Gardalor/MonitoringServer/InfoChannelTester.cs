/*
 * Builds a real-time camera channel for one channel id and subscribes a private event queue to it,
 * while a background thread started by the constructor runs newEventCame. TestStart creates the
 * channel from the configuration and attaches the queue under this instance's subscription id.
 * TestStop detaches that subscription and aborts the thread. If the constructor receives no
 * configuration, the server URL, login and password must be set before TestStart, because channel
 * creation then loads the configuration from the server.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using CommonTools.DataQueue;

namespace Gardalor.MonitoringServer
{
    partial class InfoChannelTester
    {
        private RealTimeCameraChannel rtChannel;
        private Thread eventsThread;
        public bool isRecording = false;
        public CommonConfig cmnConf;
        public int frameCounter = 0;

        private string serverUrl;
        /// <summary>
        /// The server URL, Login and Password are only read by CreateRTFChannel, when no
        /// configuration was passed in, and again for the proxy branch's authorization.
        /// </summary>
        public string SerevrUrl
        {
            get
            {
                return serverUrl;
            }
            set
            {
                serverUrl = value;
            }
        }
        private string login;
        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
            }
        }
        private string password;
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
        //Очередь для приема событий
        private DataQueue<CoreEvent> eventQueue = new DataQueue<CoreEvent>(30, false, false);

        //Идентификатор нашей подписки на события
        private Guid subscrId = Guid.NewGuid();
        public object lockObj = new object();
        public DateTime LastMDTime = DateTime.MinValue;
        public DateTime LastRecTime = DateTime.MinValue;
        public bool LastMDTimeNull = true;
        public Guid id = Guid.Empty;
        public bool IsExistError = true;

        public InfoChannelTester(CommonConfig config, Guid id)
        {
            this.id = id;
            //Запускаем поток, обрабатывающий получаемые события вида "в канале появился новый кадр"
            cmnConf = config;            
            // The thread starts here, before any channel exists, and no other method starts it.
            // After TestStop has aborted it, the same instance never processes events again.
            eventsThread = new Thread(newEventCame);
            eventsThread.IsBackground = true;
            eventsThread.Start();
        }

        public RealTimeCameraChannel CreateRTFChannel(Guid channelId)
        {
            try
            {
                // The configuration is loaded lazily and only once, because it is kept in cmnConf.
                // Later calls reuse it even if the credentials change.
                if(cmnConf == null)
                {
                    AuthInfo authInfo = AuthInfo.CreateFromStrings(login, password);
                    ConfigProvider configProvider = new ConfigProvider(serverUrl, authInfo, 60000);
                    cmnConf = configProvider.GetSingleUserConfig();
                }
                // Any exception in this block, such as an unknown channel id or a failed
                // configuration load, is logged in the catch below, and the method returns null
                // instead of throwing.
                SecChannel channelConf = cmnConf.ChannelsConfig.GetChannel(channelId);

                //Создаем объект канала
                RealTimeCameraChannel channel = new RealTimeCameraChannel(true);

                //Создаем получателя событий
                EventReceiver eventReceiver = new EventReceiver(channelId);

                //Устанавливаем получателя событий
                channel.EventReceiver = eventReceiver;

                //Если канал должен работать через прокси
                if (channelConf.IsProxyEnabled)
                {
                    //Создаем объект отправки команд
                    channel.CommandProcessor = new ServerCommandProcessor(channel);

                    //Создаем объект обеспечения различных типов доступа к видеопотоку
                    channel.CameraService = new ProxyCameraServiceProvider(new Gardalor.Config.ConfigProviding.ServerForChannelResolver(new CommonConfigHolder(cmnConf)), new MultiServerConfigReader(new CommonConfigHolder(cmnConf)),
                                                                   channelConf.ExtractConnectionParameters(),
                                                                   channelConf.ExtractSubStreamParameters(), AuthInfo.CreateFromStrings(login, password));
                }
                else //Иначе канал работает напрямую
                {
                    //Создаем объект отправки команд
                    channel.CommandProcessor = new ServerCommandProcessor(channel);

                    //Создаем объект обеспечения различных типов доступа к видеопотоку
                    channel.CameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channelConf);
                }

                // Identity and name are set after the command processor and camera service are
                // wired, and do not depend on whether the proxy or direct branch was taken.
                channel.ChannelId = channelId;
                channel.Name = channelConf.Name;
                // Auto-start is turned off for the motion-detection and audio streams. The checks
                // below then disable stream types completely when the channel configuration
                // forbids them.
                channel.DisableAutoStart(ChannelStreamTypes.MdStream);
                channel.DisableAutoStart(ChannelStreamTypes.Audio);

                //Если звук на камере запрещен, то должен быть запрещен задматыватель звука
                if (!channelConf.IsSoundOn)
                    channel.DisableStreamType(ChannelStreamTypes.SoundMainStream);

                //Если говорилка запрещена в конфигурации - никакая программа их заварить не может
                if (!channelConf.IsTransmitSoundOn)
                    channel.DisableStreamType(ChannelStreamTypes.Audio);

                //Если детектор запрещен в конфигурации - никакая программа их заварить не может
                if (!channelConf.IsCamMDEnabled)
                    channel.DisableStreamType(ChannelStreamTypes.MdStream);

                return channel;
            }
            catch (Exception err)
            {
                Log.writeError(err, "Ошибка при создании канала реального времени");
                return null;
            }
        }

        public void TestStart()
        {
            try
            {
                // The channel id is the one given to the constructor. If creation failed,
                // rtChannel is null and the next call throws, which the catch here logs.
                rtChannel = CreateRTFChannel(id);
                // The queue is attached under subscrId, which is unique to this instance, so
                // TestStop removes only this tester's subscription.
                rtChannel.AttachEventQueue(subscrId, eventQueue);
            }
            catch(Exception err)
            {
                Log.writeError(err, "Ошибка при старте канала реального времени");
            }
        }

        public void TestStop()
        {
            try
            {
                // Detaching comes before aborting the thread, so no new events are put on the
                // queue while the reader is stopped.
                if (rtChannel != null)
                    rtChannel.DetachEventQueue(subscrId);
                if (eventsThread != null)
                {
                    // Setting the field to null makes a second TestStop skip the abort. The
                    // channel object itself stays in rtChannel after stopping.
                    eventsThread.Abort();
                    eventsThread = null;
                }
            }
            catch(Exception err)
            {
                Log.writeError(err, string.Empty);
            }
        }
    }
}
