using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Detection
{
    /// <summary>
    /// The C/K/T series' motion stream on the camera's control port (6001, as ActiAudioStreamProvider): the 128-byte
    /// login (user name at 0, password at 64, the request byte at 32: 1, the alarm request), the camera's 128-byte
    /// answer, then its 13-byte alarm packets, which the built ActiMotionDetectionHelper reads ("ACTi9", the areas'
    /// bits in byte 12).
    /// </summary>
    internal class ACTi_DetectionSubStream : AlarmSubStreamBase<byte[], IAlarmArea>
    {
        private const int AlarmPacketLength = 13;

        private readonly CameraConfigReader _configReader;

        private readonly byte[] _packetBuffer = new byte[128];

        private TcpClient _tcpClient;

        private NetworkStream _stream;

        public ACTi_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _configReader = new CameraConfigReader(conParams);
            IsUsingRecieveTimeout = false;
            MdHelper = new CameraStreaming.ActiMotionDetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            SetServerAndPort(80);
            _tcpClient = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);

            var controlPort = ConParams.ExternalNetworkPortStorage[6001].IsExternallyDefined
                ? ConParams.ExternalNetworkPortStorage[6001].PortValue
                : _configReader.GetControlPort();
            _tcpClient.Connect(ipAddress, controlPort);
            _stream = _tcpClient.GetStream();

            var userName = Encoding.ASCII.GetBytes(credentials.UserName);
            var password = Encoding.ASCII.GetBytes(credentials.Password);
            Buffer.BlockCopy(userName, 0, _packetBuffer, 0, userName.Length);
            Buffer.BlockCopy(password, 0, _packetBuffer, 64, password.Length);
            _packetBuffer[32] = 1;
            _stream.Write(_packetBuffer, 0, _packetBuffer.Length);

            return _stream.Read(_packetBuffer, 0, _packetBuffer.Length) == _packetBuffer.Length && base.OpenStream(cancellationToken);
        }

        protected override AlarmType GetAlarmDataType(byte[] alarmData)
        {
            return AlarmType.MotionDetection;
        }

        protected override byte[] RecieveData(CancellationToken cancellationToken)
        {
            var packet = new byte[AlarmPacketLength];
            for (int read = 0; read < packet.Length; )
            {
                int count = _stream.Read(packet, read, packet.Length - read);
                if (count == 0)
                    throw new ConnectionException("The camera closed its control connection");
                read += count;
            }
            return packet;
        }

        protected override void ClearSources()
        {
            _tcpClient.CloseSafely();
            _tcpClient = null;
            base.ClearSources();
        }
    }
}
