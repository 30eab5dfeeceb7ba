/*
 * Alarm sub-stream that opens two TCP connections to the same address. AuthClient logs in on the
 * auth port and keeps its background loop running, and a second connection two ports higher
 * carries the alarm data. Frames on the alarm connection are cut by a parser using MdPacketHeader.
 * RecieveData returns a copy of the last parsed frame or null, and GetAlarmDataType classifies a
 * frame by one byte; disconnecting tears down the auth client, then the data socket, then the base
 * state.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm;
using Basic.Device.Alarm.Detection;
using Basic.Parsing.TransportLevel.Custom;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using MideDor.DevCon.KENO.IO;
using MideDor.DevCon.KENO.Models.KenoAlt.Video;

namespace MideDor.DevCon.KENO.Alarm
{
    public class Keno_AlarmSubStream : AlarmSubStreamBase<byte[], DetectionArea>
    {
        public const int AuthPortDefaultValue = 5050;

        private const int AlarmPortOffset = 2;

        private AuthClient _authClient;

        private TcpClient _alarmDataClient;

        private NetworkStream _alamDataStream;

        private FrameParser _parser;

        public Keno_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            this.SetBitRatesPerFrame(80);
        }

        protected override bool _ConnectRoutine()
        {
            // The port is looked up with the default value 5050 as the key, and the stored
            // PortValue is what gets used.
            var authPort = this.ConParams.ExternalNetworkPortStorage[AuthPortDefaultValue].PortValue;

            this._authClient = new AuthClient(this.GetExternalAuthCredentials(), this.ExternalIPAddress, authPort, conParams.IsNarrow, conParams.IsIpv6Enabled);
            // Login must finish before the data connection is opened; if it throws, the routine
            // exits before any alarm socket exists.
            this._authClient.ConnectAndLogin();

            this._alarmDataClient = SocketFactory.GetSocket(conParams.IsNarrow, conParams.IsIpv6Enabled);
            // For example, an auth port of 5050 gives alarm port 5052.
            this.alarmPort = authPort + AlarmPortOffset;
            this._alarmDataClient.Connect(this.ExternalIPAddress, this.alarmPort);
            this._alamDataStream = this._alarmDataClient.GetStream();

            this.MdHelper = new Keno_DetectionHelper(
                conParams,
                this.ProcessJobAndClearQueue,
                this.EnqueueAliveSignalIfNeed);
            this.MdHelper.Initialize();

            this.IOHelper = new Keno_IOHelper(this.GenerateIOEvent);

            return true;
        }

        protected override void _DisconnectAndFreeRoutine()
        {
            if (this._authClient != null)
            {
                this._authClient.Disconnect();
                this._authClient = null;
            }

            if (this._alarmDataClient != null)
            {
                SocketCloser.CloseSocket(this._alarmDataClient);
                this._alarmDataClient = null;
            }

            base._DisconnectAndFreeRoutine();
        }

        protected override void _ReceiveFrames()
        {
            // The parser is created over PrimBuffer and told to frame by MdPacketHeader before the
            // base receive loop starts using it.
            this._parser = ParserFactory.Create<FrameParser>(this.PrimBuffer);
            this._parser.Init<MdPacketHeader>();

            base._ReceiveFrames();
        }

        protected override AlarmType GetAlarmDataType(byte[] alarmData)
        {
            // Byte 380 equal to 3 gives MotionDetection and 0 gives Input; any other value, or
            // null data, gives None.
            if (alarmData != null && alarmData[380] == 3)
            {
                return AlarmType.MotionDetection;
            }

            if (alarmData != null && alarmData[380] == 0)
            {
                return AlarmType.Input;
            }

            return AlarmType.None;
        }

        protected override byte[] RecieveData()
        {
            if (!this._alarmDataClient.Connected)
            {
                throw new EndOfStreamException();
            }

            // Returns null when no unread bytes are waiting, and Keno_DetectionHelper allows null
            // samples.
            if (this._alamDataStream.DataAvailable)
            {
                var alarmFrame = _parser.GetLastFrame();

                // Copies just the frame's slice, starting at BeginOffset and Length bytes long,
                // into a new array of exact size.
                var recievedDataCopy = new byte[alarmFrame.GetFrameData().Length];
                Buffer.BlockCopy(alarmFrame.GetFrameData().Buffer, alarmFrame.GetFrameData().BeginOffset, recievedDataCopy, 0, alarmFrame.GetFrameData().Length);

                return recievedDataCopy;
            }
            
            return null;
        }

        protected override FrameParserBase CreateFrameReader()
        {
            return new StreamFrameReader(this._alamDataStream, null);
        }
    }
}
