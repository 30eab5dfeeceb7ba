/*
 * Checks one channel's live video and sound from a background thread. Test starts TestRT, which
 * builds a real-time channel through CreateRTFChannel and subscribes to sub-stream A. It collects
 * three frames, optionally records the decoded frame size, and checks sound when the channel has
 * it. It then detaches and judges the frames with TestCameras. Results are published through
 * HasVideoErrors and HasSoundErrors, which start as true, so a test that has not finished reads as
 * failed. Callers can watch ReceiveFrameThread to know when the values are final.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;
using System.Threading;
using Gardalor.Threading;
using Gardalor.Monitoring;
using Gardalor.Ar;
using Gardalor.Decoding;
using Gardalor.NativeDecoding;

namespace Gardalor.MonitoringServer
{
    class RtTester
    {
        /// <summary>
        /// Сколько кадров проверять на битость.
        /// </summary>
        const int RtFramesCnt = 3;

        /// <summary>
        /// Replaced by a config fetched from the server in CreateRTFChannel when it is null.
        /// </summary>
        CommonConfig _cmnConf;
        /// <summary>
        /// Looked up once in the constructor; its IsSoundOn decides whether TestRT checks sound.
        /// </summary>
        SecChannel _secCh;

        /// <summary>
        /// Делегат поведения при мониторинге.
        /// </summary>
        private IMonitoringBehaviour _behaviour;

        /// <summary>
        /// Поток в котором должен выполняться мониторинг.
        /// </summary>
        public Thread ReceiveFrameThread = null;

        /// <summary>
        /// Address of the server that hosts the channel; used when the config must be fetched.
        /// </summary>
        private string _serverUrl;
        public string ServerUrl
        {
            get { return _serverUrl; }
        }

        private string _login;
        public string Login
        {
            get { return _login; }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
        }

        /// <summary>
        /// When false, TestRT never decodes frames, and FrameWidth and FrameHeight keep their
        /// values.
        /// </summary>
        private bool _needUpdateResolution { get; set; }

        /// <summary>
        /// Высота кадра.
        /// </summary>
        public int FrameHeight { get; set; }

        /// <summary>
        /// Ширина кадра.
        /// </summary>
        public int FrameWidth { get; set; }



        /// <summary>
        /// Идентификатор подписки.
        /// </summary>
        Guid _subscrId = Guid.NewGuid();

        /// <summary>
        /// Идентификатор канала.
        /// </summary>
        Guid _chId = Guid.Empty;

        /// <summary>
        /// Supplies the decoder used to read the frame size.
        /// </summary>
        readonly FrameDecodingService _frameDecodingService;

        /// <summary>
        /// Объект для блокировок проверочных атрибутов класса.
        /// </summary>
        public Object errLockObj = new Object();
        /// <summary>
        /// Показывает есть ли ошибки в данных. Видео.
        /// </summary>
        public bool HasVideoErrors = true;
        /// <summary>
        /// Показывает есть ли ошибки в данных.Аудио.
        /// </summary>
        public bool HasSoundErrors = true;

        /// <summary>
        /// Static, shared by all testers; log lines carry the channel id to tell them apart.
        /// </summary>
        public static IMcLogger RtTesterLogger = LoggerFactory.CreateLogger("RtTesterInfo");

        /// <summary>
        /// Создает экземпляр класса RtTester.
        /// </summary>
        /// <param name="config">Конфигурация.</param>
        /// <param name="chId">Идентификатор канала.</param>
        /// <param name="login">Логин для подключения к серверу.</param>
        /// <param name="password">Пароль для подключения к серверу.</param>
        /// <param name="needUpdateFrameSize">Нужно ли обновлять размер кадра.</param>
        public RtTester(CommonConfig config, Guid chId, string login, string password,
            bool needUpdateFrameSize, IMonitoringBehaviour behaviour, FrameDecodingService frameDecodingService)
        {
            if (behaviour == null)
                throw new ArgumentNullException("behaviour");

            if (frameDecodingService == null)
                throw new ArgumentNullException(nameof(frameDecodingService));

            // config is used at once to find the channel and its server, so it must be non-null
            // and contain chId.
            _chId = chId;
            _cmnConf = config;
            _secCh = _cmnConf.ChannelsConfig.GetChannel(chId);
            SecServer srv = config.GetServerByChannel(chId);
            _serverUrl = srv.GetServerUrl();
            _login = login;
            _password = password;
            _behaviour = behaviour;
            _frameDecodingService = frameDecodingService;
            this._needUpdateResolution = needUpdateFrameSize;
        }

        /// <summary>
        /// Получение и проверка кадров реального времени.
        /// </summary>
        /// <param name="state"></param>
        private void TestRT(object state)
        {
            // Unboxes the bool that Test passes to Thread.Start.
            bool isDecodingEnabled = (bool)state;
            // May hold nulls for frames that timed out; disposed after checking.
            List<FrameRef> frames = new List<FrameRef>();

            try
            {
                DependentFrameQueue frames_rtvideo = new DependentFrameQueue(1, 5000, false);
                // Returns null on failure; the calls on it below then throw, and the outer catch
                // marks video as failed.
                RealTimeCameraChannel channel = CreateRTFChannel(_chId);
                SoundQueue frames_sound = new SoundQueue(24, 0, false);

                try
                {
                    int iFrame = 0;
                    channel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, _subscrId, frames_rtvideo);//Подписались на видео
                    // After one timeout, the remaining iterations add null without waiting.
                    // Example: frame 1 arrives and frame 2 times out after 30 s, so frames holds
                    // [f1, null, null].
                    bool waitMoreFrame = false;

                    for (; iFrame < RtFramesCnt; iFrame++)
                    {
                        FrameRef frame = waitMoreFrame ? null : frames_rtvideo.Dequeue(30000);
                        if (frame == null)
                        {
                            RtTesterLogger.LogInfo($"{this._chId} reveive frame timeout");
                            waitMoreFrame = true;
                        }

                        // Only ObjectDisposedException is handled here; other decoding errors
                        // reach the outer catch and fail the whole video test.
                        try
                        {
                            //Получаем ширину и высоту кадра.
                            if (_behaviour.MustCheckFrameResolution && frame != null && frame.FrameWrapper.IsVideoFrame() && frame.IsCompleteFrameRef() && this._needUpdateResolution)
                            {
                                // Decoder and raw frame are disposed for each frame. Each
                                // qualifying frame overwrites the size, so the last complete video
                                // frame sets it.
                                using (var decoder = _frameDecodingService.CreateSoundDecoder(false))
                                {
                                    using (var rawFrame = decoder.DecodeVideoFrame(frame, true))
                                    {
                                        // A failed decode leaves the previous width and height.
                                        if (rawFrame != null)
                                        {
                                            FrameWidth = rawFrame.GetWidth();
                                            FrameHeight = rawFrame.GetHeight();
                                        }
                                    }
                                }
                            }
                        }
                        catch (ObjectDisposedException ex)
                        {
                            ex.ToLogException("Ошибка при попытки декодировать кадр и получить его ширину и высоту");
                        }
                        // Nulls are added too, so a finished loop always leaves RtFramesCnt
                        // entries.
                        frames.Add(frame);
                    }

                    //Проверка звука, если включен
                    try
                    {
                        // Sound is tested after the video frames, on the same subscription id, by
                        // waiting up to 30 s for one frame.
                        if (_secCh.IsSoundOn)
                        {
                            channel.AttachFrameQueue(ChannelStreamTypes.SoundMainStream, _subscrId, frames_sound);
                            FrameRef sndframe = frames_sound.Dequeue(30000);
                            // No sound frame within the wait means a sound error.
                            HasSoundErrors = (sndframe == null);
                            channel.DetachFrameQueue(ChannelStreamTypes.SoundMainStream, _subscrId);
                        }
                        else
                            HasSoundErrors = false;
                    }
                    catch (Exception exc)
                    {
                        // Sound failures are handled here, so the video result is still evaluated.
                        HasSoundErrors = true;
                        exc.ToLogException("Ошибка при тесте звука. TestRT.");
                    }
                }
                finally
                {
                    // Runs after success or failure: the video subscription is dropped, the
                    // channel is stopped and both queues are disposed. The sound subscription is
                    // detached only on the success path above.
                    channel.DetachFrameQueue(ChannelStreamTypes.SubStreamA, _subscrId);
                    channel.FullStopReceivingFrames();
                    frames_rtvideo.Dispose();
                    frames_sound.Dispose();
                }
            }
            catch (Exception e)
            {
                // Failure while receiving: video is marked bad and the frame checks are skipped.
                // HasSoundErrors keeps whatever value it had at this point.
                RtTesterLogger.LogInfo($"{this._chId} exception 1");
                HasVideoErrors = true;
                e.ToLogException("Ошибка при тесте реального времени. TestRT.");
                return;
            }

            try
            {
                //Проверка качества кадров в основном потоке.
                bool hasBadVideo = true;

                // With decoding enabled the full frame check runs, otherwise only the simple
                // check.
                if (isDecodingEnabled)
                {
                    hasBadVideo = !(TestCameras.CheckFrames(frames));
                }
                else
                {
                    hasBadVideo = !(TestCameras.SimpleCheckFrames(frames));
                }
                if (hasBadVideo)
                    RtTesterLogger.LogInfo($"{this._chId} error in CheckFrames");

                // Only this write takes the lock; the other assignments to the flags do not.
                lock (errLockObj)
                {
                    HasVideoErrors = hasBadVideo;
                }

                try
                {
                    // Timed-out slots are null and are skipped.
                    foreach (FrameRef fr in frames)
                    {
                        if (fr != null)
                            fr.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    exc.ToLogException("Error when free resources");
                    // Rethrown to the outer catch, which sets HasVideoErrors to true over the
                    // result just stored.
                    throw;
                }
                // Not reached when disposal throws.
                frames.Clear();
            }
            catch (Exception e)
            {
                RtTesterLogger.LogInfo($"{this._chId} exception 2");
                HasVideoErrors = true;
                e.ToLogException("");
            }
        }

        /// <summary>
        /// Builds a channel from the channel's config entry, with a proxy camera service and the
        /// stored credentials. Any exception is logged and gives null.
        /// </summary>
        public RealTimeCameraChannel CreateRTFChannel(Guid channelId)
        {
            try
            {
                // The config is fetched from the server only when none was kept.
                if (_cmnConf == null)
                {
                    AuthInfo info = AuthInfo.CreateFromStrings(_login, _password);
                    Gardalor.ConfigProviding.ConfigProvider confProvider = new Gardalor.ConfigProviding.ConfigProvider(_serverUrl, info, 60000);
                    _cmnConf = confProvider.GetSingleUserConfig();
                }
                SecChannel c = _cmnConf.ChannelsConfig.GetChannel(channelId);

                RealTimeCameraChannel channel = new RealTimeCameraChannel(true);
                ServerCommandProcessor cmdProcessor = new ServerCommandProcessor(channel);
                channel.CameraService = new ProxyCameraServiceProvider(new Gardalor.Config.ConfigProviding.ServerForChannelResolver(new CommonConfigHolder(_cmnConf)), new MultiServerConfigReader(new CommonConfigHolder(_cmnConf)), c.ExtractConnectionParameters(),
                    c.ExtractSubStreamParameters(),
                    AuthInfo.CreateFromStrings(_login, _password));
                channel.CommandProcessor = cmdProcessor;
                channel.ChannelId = channelId;
                channel.Name = c.Name;
                // Motion-detection and audio streams are not started automatically; the flags
                // below disable them completely when the channel has them turned off.
                channel.DisableAutoStart(ChannelStreamTypes.MdStream);
                channel.DisableAutoStart(ChannelStreamTypes.Audio);

                if (!c.IsSoundOn)
                    channel.DisableStreamType(ChannelStreamTypes.SoundMainStream);

                if (!c.IsTransmitSoundOn)
                    channel.DisableStreamType(ChannelStreamTypes.Audio);

                if (!c.IsCamMDEnabled)
                    channel.DisableStreamType(ChannelStreamTypes.MdStream);

                return channel;
            }
            catch (Exception e)
            {
                e.ToLogException("Ошибка при создании канала реального времени");
                return null;
            }
        }

        /// <summary>
        /// Returns as soon as the thread starts; the flags change only when TestRT finishes. If
        /// starting fails, the error is logged and the flags stay as they were.
        /// </summary>
        public void Test(bool isDecoding)
        {

            try
            {
                ReceiveFrameThread = new Thread(TestRT,
                    GlobalObjects.CPUResources.ExclusiveThreadsCount);

                // A background thread, so a test still waiting for frames does not keep the
                // process alive.
                ReceiveFrameThread.IsBackground = true;
                ReceiveFrameThread.Name = "Monitor RtTester";

                // The flag travels as the thread state and picks the check mode in TestRT.
                ReceiveFrameThread.Start(isDecoding);
            }
            catch (Exception e)
            {
                e.ToLogException("Ошибка при старте канала реального времени");
            }

        }
    }
}
