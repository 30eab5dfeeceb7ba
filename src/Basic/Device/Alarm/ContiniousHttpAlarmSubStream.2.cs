/*
 * Alarm substream that reads a continuous HTTP response and treats each parsed chunk as a UTF-8
 * string payload. OpenStream first creates the helpers selected by the GetAlarmTypes flags, then
 * opens the HTTP client on the query from GetAlarmQuery. Only after that does it call the base
 * OpenStream, which initializes the motion helper, so the helpers must already exist. PlaybackLoop
 * builds the chunk parser from frameSource before the base loop starts calling RecieveData.
 * ClearSources closes the client and then frees the helpers.
 */
using System.Threading;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Common;
using Basic.Device.Alarm.Detection;
using System.Text;
using Atol.Data;
using Basic.Ex;

namespace Basic.Device.Alarm
{
    public abstract class ContiniousHttpAlarmSubStream<TArea> : AlarmSubStreamBase<string, TArea>
        where TArea : IAlarmArea, new()
    {
        HttpStreamClient _httpClient;

        private readonly HttpParserSettings _parserOptions = new HttpParserSettings();

        protected ContiniousHttpAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            SetPauseOnError(80);

            var alarmType = GetAlarmTypes();
            if (alarmType.HasFlag(AlarmType.DigitalInput))
            {
                // Creating a helper only for the reported flags leaves the other one null, which
                // makes the base loop and ClearSources skip it.
                IOHelper = CreateIOHelper();
            }

            if (alarmType.HasFlag(AlarmType.MotionDetection))
            {
                MdHelper = CreateMotionDetectionHelper();
            }

            var alarmQuery = GetAlarmQuery();
            _httpClient = new HttpStreamClient(ipAddress, UrlPrefix, alarmQuery, Credentials, conParams.IsSecureConnectionEnabled(), null, UsesIpv6);
            _httpClient.Open();

            return base.OpenStream(cancellationToken);
        }

        /// <summary>
        /// Both factory defaults throw, so a derived class whose GetAlarmTypes reports DigitalInput
        /// or MotionDetection must override the matching factory or OpenStream fails.
        /// </summary>
        protected virtual IDigitalInputsHelper<string> CreateIOHelper()
        {
            throw new System.NotImplementedException("CreateIOHelper");
        }

        protected virtual DetectionBaseHelper<string, TArea> CreateMotionDetectionHelper()
        {
            throw new System.NotImplementedException("CreateMotionDetectionHelper");
        }

        protected abstract AlarmType GetAlarmTypes();

        protected abstract string GetAlarmQuery();

        protected override ParserParameters CreateRtpParser()
        {
            return new ParserConfigurationStore(_httpClient.ResponseStream, _httpClient.ResponseHeaders, _parserOptions);
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            _parser = ServiceLocator.Create<ChunkIterator>(frameSource);

            base.PlaybackLoop(cancellationToken);
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var chunk = _parser.GetNextDataChunk(cancellationToken);
            // Only the chunk's BeginOffset..BeginOffset+Length slice of the shared buffer is
            // decoded, not the whole buffer.
            return Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        }

        protected override void ClearSources()
        {
            // The null-conditional call lets cleanup run when OpenStream never created the client.
            _httpClient?.Close();

            base.ClearSources();
        }
    }
}
