/*
 * Receives audio from the camera and lists recorded archive fragments over HTTP. For audio,
 * OpenStream reads the session description before the base class opens the stream. PlaybackLoop
 * then feeds each received chunk, together with that session, into one SoundChannel whose finished
 * frames go to the base class. Multipart sessions are read from the response stream with a custom
 * header receiver, and any other session as RTP packets from the transport until cancellation. The
 * archive provider requests the recording list for a time range, turns the XML reply into
 * fragments and normalizes the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;


namespace CameraStreaming
{
    public class AxisAudioReceiveStream : StreamHelpers.AudioReceiveStreamBase
    {
        protected StreamHelpers.AudioSessionInfo audioSession;
        private StreamHelpers.SoundChannel soundChannel;

        public AxisAudioReceiveStream(ConnectionParameters a, SubStreamParameters b) : base(a, b) { }

        protected override bool OpenStream(CancellationToken a)
        {
            AxisDeviceInfoReader controller = new AxisDeviceInfoReader(DeviceSettings, SubStreamSettings);

            // Получить параметры аудиосессии
            audioSession = controller.GetAudioSession();

            return base.OpenStream(a);
        }

        protected override StreamHelpers.IFrameSource CreateFrameSource()
        {
            // Создать источник кадров
            return new StreamHelpers.RtpFrameSource(Transport.GetStream(), null);
        }

        protected override void PlaybackLoop(CancellationToken a)
        {
            // A new channel is created on each loop run and wired to the base handler before any
            // segment arrives, because both segment handlers write through it.
            soundChannel = new StreamHelpers.SoundChannel(SoundParameters);
            soundChannel.FrameReady += base.OnSoundFrame;

            if (audioSession is StreamHelpers.MultipartAudioSession)
            {
                var receiver = FrameReceiverFactory.Create<StreamHelpers.CustomHeaderReceiver>(ResponseStream);
                receiver.SegmentReceived += OnSegmentReceived;
                receiver.ReceiveLoop<AxisAudioHeader>(a);
                // Returning here keeps the RTP loop below from running for multipart sessions.
                return;
            }

            var gpp = new StreamHelpers.RtpPacketReader(Transport.GetStream());
            // One segment is read per pass, and cancellation is checked only between reads.
            while (!a.IsCancellationRequested)
            {
                var p = gpp.ReadSegment();
                ProcessSegment(p);
            }
        }

        private void OnSegmentReceived(CustomHeaderBase a, Basic.Data.ByteDataChunk b)
        {
            soundChannel.Process(b, audioSession);
        }

        private void ProcessSegment(Basic.Data.ByteDataChunk a)
        {
            soundChannel.Process(a, audioSession);
        }

        protected override string GetAudioPath()
        {
            return "/axis-cgi/audio/receive.cgi?httptype=singlepart";
        }
    }

    public class AxisArchiveFragmentProvider : StreamHelpers.ArchiveProviderBase
    {
        public AxisArchiveFragmentProvider(ConnectionParameters a) : base(a) { }

        // Получить список доступных фрагментов
        public override List<ArchiveFragment> GetFragments(DateTime start, DateTime end)
        {
            // Сформировать запрос списка фрагментов
            string query = string.Format(
                "/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime={0:o}&stoptime={1:o}&sortorder=ascending",
                start, end);

            // The start and stop times are formatted in round-trip ("o") form; multi-channel
            // servers also limit the list to this channel's source.
            if (ConnectionParams.IsMultiChannelServer) query += "&source=" + ConnectionParams.ChannelNum;

            var session = new CgiWebClient(false);
            var req = StreamHelpers.WebRequestFactory.CreateGetRequest(new StreamHelpers.RequestSettings(ConnectionParams, query));
            var txt = session.DownloadString(req);

            // An empty reply is treated as a connection failure rather than as an empty list.
            if (string.IsNullOrEmpty(txt)) throw new ConnectionException("Failed to get a list of fragments");

            // Разобрать ответ
            var xml = System.Xml.Linq.XDocument.Parse(txt).Root;
            var list = new List<ArchiveFragment>();
            if (xml != null)
            {
                // Only recording elements under a "recordings" child of the root are read, and
                // Descendants also includes nested ones.
                var recordings = xml.Element("recordings");
                if (recordings != null)
                    foreach (var el in recordings.Descendants("recording"))
                    {
                        // Получить начальное время
                        string t1S = (string)el.Attribute("starttime");
                        string t2S = (string)el.Attribute("stoptime");

                        // Recordings without a start time are skipped; RoundtripKind keeps the
                        // time kind given by the text.
                        if (string.IsNullOrEmpty(t1S)) continue;
                        DateTime startTime = DateTime.Parse(t1S, null, System.Globalization.DateTimeStyles.RoundtripKind);
                        // Если время окончания не задано, то считается - видеозапись ведется постоянно
                        // В этом случае формируем фиктивное время как текущее минус две минуты
                        DateTime endTime = !string.IsNullOrEmpty(t2S)
                            ? DateTime.Parse(t2S, null, System.Globalization.DateTimeStyles.RoundtripKind)
                            : DateTime.UtcNow.AddMinutes(-2);
                        // Время считается в UTC
                        list.Add(new ArchiveFragment(startTime, endTime));
                    }
            }

            // Normalize works on the list in place, and the result is what callers receive.
            ArchiveFragmentNormalizer.Normalize(list);
            return list;
        }
    }
}
