/*
 * Reads motion events from an HTTP event stream that stays open for the whole session. OpenStream
 * sends the request and keeps the response stream, each RecieveData call reads one fixed 210-byte
 * block and decodes it as UTF-8, and ClearSources disposes the stream before the base cleanup. A
 * motion-detection helper is installed only when camera-side detection is enabled.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using StreamHelpers;
using EventStreamMotionDetectionHelper = CameraStreaming.MotionDetectionHelper7;

namespace CameraStreaming
{
    internal class EventStreamAlarmSubStream : AlarmSubStreamBase<String, IAlarmArea>
    {
        private Stream eventStream;
        /// <summary>
        /// Every read takes exactly this many bytes, so block boundaries line up with events only
        /// when events have this size.
        /// </summary>
        private readonly Byte[] buffer = new Byte[210];

        public EventStreamAlarmSubStream(ConnectionParameters Settings, SubStreamParameters StreamOptions) : base(Settings, StreamOptions)
        {
            if (conParams.IsCamMDEnabled)
                MdHelper = new EventStreamMotionDetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        }

        #region AlarmSubStreamBase<...> implementation

        protected override Boolean OpenStream(CancellationToken CloseConnectionSignal)
        {
            var XStreamPath = "/stream/event_stream.php?ch=1&strm=1&motion=1";

            var Req = new RequestSettings(conParams, XStreamPath);
            var WebReq = (HttpWebRequest)WebRequest.Create(Req.Address);
            WebReq.Credentials = Req.Credentials;

            // GetResponse throws on connection or HTTP errors, so base.OpenStream is reached only
            // once the stream exists.
            var WebResp = (HttpWebResponse)WebReq.GetResponse();
            eventStream = WebResp.GetResponseStream();

            return base.OpenStream(CloseConnectionSignal);
        }

        protected override AlarmType GetAlarmDataType(String AlarmDataItem) => AlarmType.MotionDetection;

        protected override void ClearSources()
        {
            eventStream.Dispose();
            base.ClearSources();
        }

        protected override String RecieveData(CancellationToken CloseConnectionSignal)
        {
            StreamExtensions.ReadFully(eventStream, buffer, 0, 210);

            // All 210 bytes are decoded, so any padding in the block stays in the returned string.
            return Encoding.UTF8.GetString(buffer);
        }

        #endregion AlarmSubStreamBase<...> implementation
    }
}
