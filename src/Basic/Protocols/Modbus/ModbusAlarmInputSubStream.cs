/*
 * Reads a Modbus unit's discrete inputs as an alarm source. OpenStream asks the subclass for the
 * unit description and connects a ModbusTcpConnection. PlaybackLoop then creates a decoder whose
 * frames go to PushFrame and hands over to the base loop. Each RecieveData call may submit a
 * placeholder MJPEG payload before reading the inputs. The constructor gives ModbusIOHelper
 * OnInputSignalLevelChanged as its callback. Any outputs controller created later shares the same
 * connection and unit description.
 */
namespace Basic.Protocols.Modbus
{
    using Gardalor.IpDevices.IO;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Device.Alarm;
    using System.Collections.Generic;
    using Basic.Exceptions;
    using Gardalor.Frames.Video;
    using System.Threading;

    public abstract class ModbusAlarmInputSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>, IDigitalOutputsControllerFactory
    {
        /// <summary>
        /// Interval in milliseconds given to TickTimeout for placeholder MJPEG payloads.
        /// </summary>
        private const int MockMjpegFrameSendTimeoutMs = 1000;

        private ModbusTcpConnection _modbusTcpClient;

        private VideoStreamDecoder _mockMjpegPayloadProcessor;
        
        private readonly PlainVideoCodec _mjpegCodec = new PlainVideoCodec();

        private ModbusDeviceInfo _modbusDeviceInfomation;

        /// <summary>
        /// Starts null and is passed by ref, so TickTimeout can keep its timing state across
        /// RecieveData calls.
        /// </summary>
        private int? _lastFrameUpdateTime;

        protected abstract ModbusDeviceInfo GetModbusDeviceInfomation();

        protected ModbusAlarmInputSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new ModbusIOHelper(OnInputSignalLevelChanged);
        }

        /// <summary>
        /// Only ConnectionException is caught and turned into a logged false; any other failure,
        /// including one from GetModbusDeviceInfomation, propagates.
        /// </summary>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            try
            {
                _modbusDeviceInfomation = GetModbusDeviceInfomation();
                _modbusTcpClient = new ModbusTcpConnection(conParams, _modbusDeviceInfomation, tcpClientFactory, memoryManager);
                _modbusTcpClient.Connect();

                return true;
            }
            catch (Exceptions.ConnectionException exception)
            {
                LogFacade.LogErrorMessage("Не удалось подключиться к модулю удаленного ввода-вывода.", exception.Message);

                return false;
            }
        }

        protected override void ClearSources()
        {
            _modbusTcpClient.Dispose();
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // RecieveData submits to this decoder without a null check, so it must be created
            // before any RecieveData call.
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
            // When the timeout check reports true, one placeholder MJPEG payload goes to the
            // decoder; the input reading below happens on every call either way.
            if (TickTimeout.ExpireAndRestart(ref _lastFrameUpdateTime, MockMjpegFrameSendTimeoutMs, false))
            {
                _mockMjpegPayloadProcessor.Submit(
                    FrameKinds.MockMjpegPayload,
                    true,
                    _mjpegCodec);
            }

            var input = _modbusTcpClient.ReadDiscreteInputs();

            return input;
        }

        /// <summary>
        /// Meaningful only after OpenStream, since it passes the current connection and unit
        /// description; the controller shares that connection rather than opening its own.
        /// </summary>
        public IDigitalOutputsController CreateDigitalOutputsController()
        {
            return new ModbusDigitalOutputsController(_modbusTcpClient, ConParams, _modbusDeviceInfomation);
        }
    }
}
