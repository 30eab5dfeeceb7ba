/*
 * Plays archived video from the recorder by pairing HTTP control requests with an RTSP stream on
 * port 554. RegisterPlaybackAuthority obtains a key and keeps it in playbackKey. StartStream then
 * posts playback_start with that key and the local start time, and opens the base RTSP stream
 * unless the device answers with an Error code. StopStream posts playback_stop and
 * playback_authority_unregister with the same key before stopping the base stream. The key must be
 * registered before StartStream runs, because otherwise an empty key is sent. Fragment lists come
 * from ArchiveFragmentLoader, and the RTSP PLAY text comes from RtspPlayRequest2.
 */
using Newtonsoft.Json;

    internal class ArchivePlaybackStream : ArchiveFrameProvider
    {
        private readonly ArchiveFragmentLoader fragmentLoader;
        private readonly HttpRequester httpRequester;

        private string playbackKey = string.Empty;

        public ArchivePlaybackStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
        {
            fragmentLoader = new ArchiveFragmentLoader(conParams);
            httpRequester = new HttpRequester();
            // The stream options are set to H.264 when the provider is constructed.
            StreamOptions2.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
        }

        protected override FragmentSource CreateSession(StreamRequest request)
        {
            // The session covers the base provider's beginTime to endTime range and is given
            // "1.000" as its protocol version, matching GetProtocolVersion.
            return new RtspPlayRequest2(request, tcpClientFactory, beginTime, endTime, "1.000");
        }

        protected override System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime begin, System.DateTime end)
        {
            return fragmentLoader.GetArchiveFragments(begin, end);
        }

        protected override System.TimeSpan GetRetryDelay()
        {
            // Т.к. между запросом на запуск воспроизведения и самим воспроизведением требуется определённый таймаут, то этот метод переопределяется 
            return System.TimeSpan.FromSeconds(2);
        }


        /// <summary>
        /// The base check runs first; if it fails, no request reaches the device and the previous
        /// key is kept.
        /// </summary>
        protected override bool RegisterPlaybackAuthority()
        {
            //Получение ключа аунтефикации
            if (base.RegisterPlaybackAuthority() == false) return false;

            using (new Basic.Utils.Threading.HashLock<string>(base.ConParams.Address))
            {
                var actionUrl = "/datasearch/playback_authority_register";

                var responce = CameraCommandSender.ExecuteGetRequest(httpRequester, conParams, actionUrl);

                var deserializeResponse = JsonConvert.DeserializeObject<PlaybackStatusResponse>(responce);

                // Only a Code of "Error", in any letter case, counts as a refusal; any other code
                // stores the returned Key.
                if (deserializeResponse.Code.Equals("Error", System.StringComparison.InvariantCultureIgnoreCase)) return false;

                playbackKey = deserializeResponse.Key;
            }

            return true;
        }

        protected override void StartStream()
        {
            // When the device refuses playback_start, the method returns without starting the base
            // stream, so no RTSP session is opened.
            if(PlaybackStartFailed()) return;

            base.StartStream();
        }

        /// <summary>
        /// Returns true on failure, not success: an Error code is logged with the device's message
        /// and reported as true, and any other code gives false.
        /// </summary>
        private bool PlaybackStartFailed()
        {
            var actionUrl = "/datasearch/playback_start";
            // Form-encoded body carrying the registered key and the start time produced by
            // FormatPlaybackTime.
            var body = string.Format("KEY={0}&PBtime={1}", playbackKey, FormatPlaybackTime());

            var responce = CameraCommandSender.ExecutePostRequest(httpRequester, conParams, actionUrl, body);

            var deserializeResponse = JsonConvert.DeserializeObject<PlaybackStatusResponse>(responce);

            // Если регистратор записал поток данных, то его нужно воспроизвести при помощи встроенного rtsp-клиента
            if (deserializeResponse.Code.Equals("Error", System.StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.LogVerbose(string.Format("Запрос {0} вернул ошибку {1}", actionUrl, deserializeResponse.Message));
                return true;
            }
            return false;
        }

        protected override void StopStream()
        {
            // An empty key means nothing is registered, so only the base stream is stopped.
            if (playbackKey == string.Empty)
            {
                base.StopStream();
                return;
            }

            using (new Basic.Utils.Threading.HashLock<string>(base.ConParams.Address))
            {
                var actionUrl2 = "/datasearch/playback_stop";

                // Playback must be stopped before the key is unregistered; a failed stop is logged
                // and the key is still unregistered.
                var responce2 = CameraCommandSender.ExecutePostRequest(httpRequester, conParams, actionUrl2, string.Format("KEY={0}", playbackKey));

                var deserializeResponse2 = JsonConvert.DeserializeObject<PlaybackStatusResponse>(responce2);
                if (deserializeResponse2.Code.Equals("Error", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.LogVerbose(string.Format("Playback stop запрос вернул ошибку: {0}", deserializeResponse2.Message));
                }

                var actionUrl = "/datasearch/playback_authority_unregister";

                var responce = CameraCommandSender.ExecutePostRequest(httpRequester, conParams, actionUrl, string.Format("KEY={0}", playbackKey));
                // The key is cleared right after the unregister request and before its reply is
                // read, so even an Error reply leaves the provider unregistered locally and a
                // second StopStream takes the short path.
                playbackKey = string.Empty;

                var deserializeResponse = JsonConvert.DeserializeObject<PlaybackStatusResponse>(responce);
                if (deserializeResponse.Code.Equals("Error", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.LogVerbose(string.Format("Playback unregister запрос вернул ошибку: {0}", deserializeResponse.Message));
                }
            }

            base.StopStream();
        }

        protected override string GetStreamPath()
        {
            // The playback path is CH, then the zero-based channel in two digits, then MPB; channel 1
            // gives /CH00MPB.
            return string.Format("/CH{0:D2}{1}", conParams.ChannelNum - 1, "MPB");
        }

        protected override string GetProtocolVersion()
        {
            return "1.000";
        }

        /// <summary>
        /// 554 is the standard RTSP port.
        /// </summary>
        protected override int GetPort()
        {
            return 554;
        }

        /// <summary>
        /// Fields are written in local time without zero padding, so a start at 9:05:03 in the
        /// morning sends its time part as 9:5:3, after year/month/day.
        /// </summary>
        private string FormatPlaybackTime()
        {
            System.DateTime time = beginTime.ToLocalTime();
            var dateTime = string.Format("{0}/{1}/{2} {3}:{4}:{5}", time.Year, time.Month, time.Day,
                time.Hour, time.Minute, time.Second);
            return dateTime;
        }

        /// <summary>
        /// Only normal speed, 1x, is offered for this playback.
        /// </summary>
        public static readonly double[] DefaultSpeeds = new double[] { 1d };
    }
