using System.Collections.Generic;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Protocols.Modbus;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Quido.DigitalInputs
{
    /// <summary>
    /// The Quido ETH module's inputs (QuidoEthPlugin's events and picture streams): polls the module's /fresh.xml page,
    /// the one its outputs' states come from (QuidoDigitalIoProvider), and raises the states of its "din" elements as
    /// the channel's inputs. As the Modbus modules' stream, it sends a placeholder picture about once a second so the
    /// stream still carries video.
    /// </summary>
    public class Quido_ETH_AlarmSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private const int MockMjpegFrameSendTimeoutMs = 1000;

        private readonly PlainVideoCodec _mjpegCodec = new PlainVideoCodec();

        private VideoStreamDecoder _mockMjpegPayloadProcessor;

        private int? _lastFrameUpdateTime;

        public Quido_ETH_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new ModbusIOHelper(OnInputSignalLevelChanged);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            return true;
        }

        protected override void ClearSources()
        {
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            _mockMjpegPayloadProcessor = new VideoStreamDecoder(memoryManager);
            _mockMjpegPayloadProcessor.FrameReceived += PushFrame;

            base.PlaybackLoop(cancellationToken);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            if (TickTimeout.ExpireAndRestart(ref _lastFrameUpdateTime, MockMjpegFrameSendTimeoutMs, false))
                _mockMjpegPayloadProcessor.Submit(FrameKinds.MockMjpegPayload, true, _mjpegCodec);

            var inputs = new List<DigitalPort>();
            string text = HttpDeviceHelper.GetTextWithOptions(credentials, "http://" + conParams.Address + "/fresh.xml", false, true, null, "\r\n", false, 15000);
            if (!string.IsNullOrEmpty(text))
                QuidoXmlParser.ParseDigitalPorts(text, QuidoXmlParser.DigitalInputElement, (index, value) => inputs.Add(new DigitalPort(index, value)));
            return inputs;
        }
    }
}
