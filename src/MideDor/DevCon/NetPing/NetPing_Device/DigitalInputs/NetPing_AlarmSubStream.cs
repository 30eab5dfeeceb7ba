using System.Collections.Generic;
using System.Threading;
using Basic.Device.Alarm;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.NetPing.NetPing_Device.DigitalInputs
{
    /// <summary>
    /// The NetPing module's inputs (NetPingPlugin's events and picture streams): asks the module its type once, then
    /// polls its ports' page (NetPingStateReader, as the outputs controller does) and raises the input ports' levels as
    /// the channel's inputs through NetPing_IOHelper. As the Quido and Modbus modules' streams, it sends a placeholder
    /// picture about once a second so the stream still carries video.
    /// </summary>
    public class NetPing_AlarmSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private const int MockMjpegFrameSendTimeoutMs = 1000;

        private readonly PlainVideoCodec _mjpegCodec = new PlainVideoCodec();

        private VideoStreamDecoder _mockMjpegPayloadProcessor;

        private int? _lastFrameUpdateTime;

        private NetPingStateReader _stateReader;

        private NetPingStateReader.NetPingDevType _devType;

        public NetPing_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new NetPing_IOHelper(OnInputSignalLevelChanged);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            _stateReader = new NetPingStateReader(conParams, new CgiWebClient(false));
            _devType = _stateReader.GetDeviceType();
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

            string state = _stateReader.GetPortsState(_devType);
            return state == null ? new List<DigitalPort>() : NetPingStateReader.ParsePortsState(state, NetPingStateReader.PortType.DigitalInput);
        }
    }
}
