using System;
using System.Net.Sockets;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.OMNY.OmnyCam.IO.DigitalInputs;

namespace MideDor.DevCon.OMNY.OmnyCam.Detection
{
    /// <summary>
    /// The camera's inputs on the built alarm stream base (006 MacroscopPlugin22.cs registers it for the OMNY PRO's inputs,
    /// relays and sound), read from the camera's Omny control port (the PRO type's second port,
    /// CommonPortNames.OmnyServicePort, as the built Plugin.3.cs lists it for the family) and handed as they come to
    /// OMNY_DigitalInputsHelper, which raises each "INNER:ALARM:INPORT:port:state" it finds.
    /// </summary>
    internal class OmnyDetectionSubStream : AlarmSubStreamBase<byte[], IAlarmArea>
    {
        private readonly byte[] _buffer = new byte[4096];

        private TcpClient _tcpClient;

        private NetworkStream _stream;

        public OmnyDetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IsUsingRecieveTimeout = false;
            IOHelper = new OMNY_DigitalInputsHelper(OnInputSignalLevelChanged);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            SetServerAndPort(80);
            _tcpClient = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            _tcpClient.Connect(ipAddress, ConParams.ExternalNetworkPortStorage[CommonPortNames.OmnyServicePort].PortValue);
            _stream = _tcpClient.GetStream();
            return base.OpenStream(cancellationToken);
        }

        protected override AlarmType GetAlarmDataType(byte[] alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override byte[] RecieveData(CancellationToken cancellationToken)
        {
            int count = _stream.Read(_buffer, 0, _buffer.Length);
            if (count == 0)
                throw new ConnectionException("The camera closed its Omny control connection");
            var data = new byte[count];
            Buffer.BlockCopy(_buffer, 0, data, 0, count);
            return data;
        }

        protected override void ClearSources()
        {
            _tcpClient.CloseSafely();
            _tcpClient = null;
            base.ClearSources();
        }
    }
}
