/*
 * Drives a camera's pan, tilt and presets over a long-lived TCP connection that carries XML
 * messages. Reinitialization must run first: it asks the device over HTTP for the PTZ port,
 * connects, sends the login, and starts a heartbeat thread and a receive thread. Every outgoing
 * message goes through SendCommand, which writes signature, length and payload under a lock shared
 * with the heartbeat thread. Replies are parsed as IpeyeMessageHeader frames on the receive
 * thread, and a preset list answer fills PresetNames and signals the event that GetPresetsNames
 * waits on. CleanUp closes the socket and stops both threads.
 */
using System;
using System.Linq;
using System.Net.Sockets;

using Gardalor.IpDevices.PTZ;

namespace MideDor
{
    /// <summary>
    /// Камера IPEYE-3811
    /// </summary>
    public class IpeyePtzCamera : PtzControllerBase
    {
        #region Fields

        /// <summary>
        /// Width of the big-endian payload length written after the signature.
        /// </summary>
        private const int LengthFieldSize = 4;

        /// <summary>
        /// Turns payload lengths into the four bytes placed after the signature.
        /// </summary>
        private readonly PayloadLengthReader lengthReader;

        private const int MaxByteValue = 255;
        /// <summary>
        /// Cap on the names kept from one preset list answer.
        /// </summary>
        private const int MaxPresetsInList = 20;
        /// <summary>
        /// Speed bounds handed to ScaleSpeed for both pan and tilt.
        /// </summary>
        private const int MinSpeed = 2;

        /// <summary>
        /// Скорость
        /// </summary>
        private const int MaxSpeed = 6;

        /// <summary>
        /// Интервал отправки Keep-Alive сообщений
        /// </summary>
        private const int KeepAliveIntervalMs = 10 * 1000;

        private const int DefaultPtzPort = 8091;
        private const int ResponseTimeoutMs = 15 * 1000;

        private const string RightCommand = "right";
        private const string LeftCommand = "left";
        private const string UpCommand = "up";
        private const string DownCommand = "down";
        private const string RightUpCommand = "right_up";
        private const string RightDownCommand = "right_down";
        private const string LeftUpCommand = "left_up";
        private const string LeftDownCommand = "left_down";
        private const string StopCommand = "stop";
        private const string GetPresetListCommand = "GetPresetList";
        private const string CallPresetCommand = "callpreset";
        private const string BackCommand = "back";
        /// <summary>
        /// As in the other templates, '.' marks a line break. BuildPacket replaces every '.' with
        /// '\n' before sending.
        /// </summary>
        private const string HeartbeatMessage = @"<XML_TOPSEE>.<MESSAGE_HEADER.Msg_type=""AUXPTZ_HEARTBEAT_MESSAGE"".Msg_code=""CMD_HEARTBEAT"".Msg_flag=""0""./><MESSAGE_BODY/>.</XML_TOPSEE>";

        TcpClient tcpClient;
        System.IO.Stream stream;
        WorkerThread receiveThread;
        WorkerThread keepAliveThread;
        int ptzPort;
        /// <summary>
        /// Picks the socket type created in Reinitialization.
        /// </summary>
        protected bool secureConnection;

        /// <summary>
        /// Auto-reset, so one Set releases one wait. An answer that arrives with nobody waiting
        /// leaves the event set, and the next GetPresetsNames wait then returns at once.
        /// </summary>
        readonly System.Threading.AutoResetEvent presetListReceived = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Serializes the two stream writes of each message between callers and the heartbeat
        /// thread.
        /// </summary>
        readonly object packetWriteLock = new object();

        #endregion Fields

        #region C-tor

        public IpeyePtzCamera(string address, string login, string password, Guid camId, int? httpPortNumber = null, bool useSecureConnection = false)
            : base(address, login, password, camId, httpPortNumber, null, null)
        {
            lengthReader = new PayloadLengthReader();
            // 255 sets all eight low bits of the direction value.
            Capabilities.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)MaxByteValue;
            Capabilities.HomePositionSupports = true;
            secureConnection = useSecureConnection;
        }

        #endregion C-tor

        /// <summary>
        /// The signs of the two directions pick one of eight moves, and the values go to ScaleSpeed
        /// for pan and tilt speed.
        /// </summary>
        protected override void MoveContinuous(int xDirection, int yDirection)
        {
            string directionName = BuildMoveCommand(xDirection, yDirection);
            SendCommand(directionName);
        }

        #region IPtzContinuous members

        public override void Stop()
        {
            // Stop is sent as the move command for (0, 0), which is the 'stop' cmd with no speed
            // tags.
            string directionName = BuildMoveCommand(0, 0);
            SendCommand(directionName);
        }
        #endregion

        #region IConnect members

        public override void Reinitialization()
        {
            // The port is looked up before connecting, and a failed lookup falls back to the
            // default port.
            ptzPort = GetPtzPort();

            tcpClient = SocketFactory.CreateClient(false, secureConnection);
            tcpClient.Connect(Address, ptzPort);
            stream = tcpClient.GetStream();

            // Login goes out before the heartbeat thread can write. User name and password are
            // XML-escaped, so characters like '<' or '&' cannot break the message.
            string cmdStr = string.Format(@"<XML_TOPSEE>.<MESSAGE_HEADER.Msg_type=""USER_AUTH_MESSAGE"".Msg_code=""CMD_USER_AUTH"".Msg_flag=""0""./><MESSAGE_BODY>.<USER_AUTH_PARAM.Username=""{0}"".Password=""{1}"".AuthMethod=""1""/>.</MESSAGE_BODY>.</XML_TOPSEE>", System.Security.SecurityElement.Escape(Credentials.UserName), System.Security.SecurityElement.Escape(Credentials.Password));
            SendCommand(cmdStr);

            // Both threads use the stream opened above, so they start only after it exists.
            keepAliveThread = WorkerThread.Start(SendKeepAlive, "IPEYE Keep-Alive Sending Thread");
            receiveThread = WorkerThread.Start(ReceiveData, "IPEYE 3811 Recieve Data Thread");
        }

        public override void CleanUp()
        {
            // Threads are stopped in finally, so they still stop if closing the client throws.
            try
            {
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient = null;
                }
            }
            finally
            {
                if (receiveThread != null)
                {
                    receiveThread.Stop();
                    receiveThread = null;
                }

                if (keepAliveThread != null)
                {
                    keepAliveThread.Stop();
                    keepAliveThread = null;
                }
            }
        }
        #endregion

        #region Work with preset

        /// <summary>
        /// Возвращает список пресетов.
        /// </summary>
        public override string[] GetPresetsNames()
        {
            string strCom = BuildPtzCommand(GetPresetListCommand);
            SendCommand(strCom);
            // Waits up to 15 s. If no matching answer comes, PresetNames keeps its previous value
            // and that value is returned.
            presetListReceived.WaitOne(ResponseTimeoutMs);

            return PresetNames;
        }

        public override void SetPresetPosition(int presetIndex)
        {
            // Only indices 0 to 254 are sent, and others are dropped without error. The device
            // counts from one, so index 0 becomes <preset>1</preset>.
            if (presetIndex >= 0 && presetIndex < MaxByteValue)
            {
                int addIndex = presetIndex + 1;

                string presetXmlData = string.Format(@"<preset>{0}</preset>", addIndex);
                string strCom = BuildPtzCommand(CallPresetCommand, presetXmlData);
                SendCommand(strCom);
            }
        }
        public override void MoveToHome()
        {
            // Home is the device's 'back' command, sent with no parameters.
            string strCom = BuildPtzCommand(BackCommand);
            SendCommand(strCom);
        }

        #endregion Work with preset

        #region Private members

        /// <summary>
        /// Узнаем порт TCP для передачи потока данных и PTZ-команд
        /// </summary>
        private int GetPtzPort()
        {
            try
            {
                string httpGetUrl = string.Format(@"http://{0}:{1}{2}", Address, ChannelIndex, @"/cgi-bin/getptzport.cgi");
                string dataJson = HttpDeviceHelper.GetTextWithOptions(Credentials, httpGetUrl, false, true, null, "\r\n", false, ResponseTimeoutMs);
                // DefaultPtzPort is the fallback handed to the conversion, and an exception
                // anywhere in the lookup also yields it.
                return Basic.ConvertHelper.StringToInt(dataJson, DefaultPtzPort);
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при определении порта для отправки PTZ-команд {D4C3187D-0C5B-4F3D-8169-7DBD8104BD08}");
                return DefaultPtzPort;
            }
        }

        /// <summary>
        /// Обработка ответа камеры IPEYE-3811
        /// </summary>
        /// <param name="header"></param>
        /// <param name="chunk"></param>
        private void HandleAnswer(Basic.Parsing.TransportLevel.Custom.CustomHeaderBase header, Basic.Data.ByteDataChunk chunk)
        {
            try
            {
                // Every received payload is tried as a preset list, and payloads that don't match
                // are ignored.
                string strAnswer = System.Text.Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);

                if (!String.IsNullOrEmpty(strAnswer))
                {
                    // Worked example: for "3^1^2^5^" the first \d\^ consumes the leading 3^, and
                    // the captures are 1, 2 and 5. Each captured name is a single digit.
                    System.Text.RegularExpressions.Match patternMatch = System.Text.RegularExpressions.Regex.Match(strAnswer, @"\d\^((?<presetIndex>\d)\^)*");

                    if (patternMatch.Success)
                    {
                        var presetNames = new System.Collections.Generic.List<string>();

                        // TakeWhile stops once 20 names are kept.
                        foreach (var group in patternMatch.Groups["presetIndex"].Captures.Cast<System.Text.RegularExpressions.Capture>().TakeWhile(_ => presetNames.Count < MaxPresetsInList))
                        {
                            presetNames.Add(group.Value);
                        }

                        PresetNames = presetNames.ToArray();
                        presetListReceived.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при обработке ответа камеры IPEYE-3811 {861B6FDB-2D00-4A22-A9BE-2484CCDE5024}");
            }
        }

        private void ReceiveData(ThreadContext context)
        {
            try
            {
                SingleParser _frame = new SingleParser();
                _frame.PacketHandler = _frame.PacketHandler + new PacketHandler(HandleAnswer);

                CustomStreamParser _streamingStreamObj = new CustomStreamParser(stream, null);
                ((IParser)_frame).InitializeParameters(_streamingStreamObj);

                var cancellationToken = context.Token;
                // Reads frames sized by IpeyeMessageHeader until the token is cancelled. Any
                // exception is logged and ends this thread.
                _frame.ProcessPackets<IpeyeMessageHeader>(cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при получение данных с камеры {D14D62D9-88E7-4AA3-81D1-C41B14E28AE1}");
            }
        }

        /// <summary>
        /// Отправка Keep-Alive сообщений
        /// </summary>
        private void SendKeepAlive(ThreadContext context)
        {
            try
            {
                // Sends a heartbeat, then the throttle paces the loop to the 10 s interval.
                var pacer = new Throttle(KeepAliveIntervalMs);
                var cancellationToken = context.Token;

                // The try wraps the whole loop, so the first failed send ends heartbeats for this
                // connection.
                while (!cancellationToken.IsCancellationRequested)
                {
                    SendCommand(HeartbeatMessage);
                    pacer.WaitIfNeeded();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при отправке Keep-Alive сообщений {2FFCB990-8213-4A33-81BD-C4D552C5E4E6}");
            }
        }

        private void SendCommand(string command)
        {
            byte[] packet = BuildPacket(command);

            // Wire format: 4-byte signature, 4-byte big-endian payload length, then ASCII XML. The
            // signature is written separately, so the length covers only the XML. The keep-alive thread sends too: one
            // message at a time, or the two writes of each interleave on the wire.
            lock (packetWriteLock)
            {
                // The signature goes first, then the length and payload as built by BuildPacket.
                // The receive side reads the same layout through IpeyeMessageHeader.
                stream.Write(IpeyeMessageHeader.SignatureBytes, 0, IpeyeMessageHeader.SignatureBytes.Length);
                stream.Write(packet, 0, packet.Length);
            }
        }
        private byte[] BuildPacket(string command)
        {
            // Prefixes the XML declaration, turns '.' into '\n', and encodes the result as ASCII,
            // one byte per character.
            string promptData = string.Format(@"<?xml version=""1.0"" encoding=""GB2312"" ?>{0}", command.Replace(".", "\n"));
            byte[] payload = System.Text.Encoding.ASCII.GetBytes(promptData);

            byte[] lengthBytes = ((BigEndianReader)lengthReader).GetLengthBytes(payload.Length);
            // Length bytes come first, then the payload. A 100-byte payload makes a 104-byte
            // packet whose length field says 100, and SendCommand writes the signature separately.
            byte[] packet = new byte[payload.Length + LengthFieldSize];

            Buffer.BlockCopy(lengthBytes, 0, packet, 0, lengthBytes.Length);
            Buffer.BlockCopy(payload, 0, packet, LengthFieldSize, payload.Length);

            return packet;
        }

        private string BuildMoveCommand(int xDirection, int yDirection)
        {
            #region detect direction

            string direction;
            // Positive x is right and positive y is up. For example, (3, -2) gives right_down, (0,
            // 5) gives up and (0, 0) gives stop.
            if (xDirection > 0 && yDirection > 0)
            {
                direction = RightUpCommand;
            }
            else if (xDirection > 0 && yDirection < 0)
            {
                direction = RightDownCommand;
            }
            else if (xDirection < 0 && yDirection > 0)
            {
                direction = LeftUpCommand;
            }
            else if (xDirection < 0 && yDirection < 0)
            {
                direction = LeftDownCommand;
            }
            else if (xDirection > 0 && yDirection == 0)
            {
                direction = RightCommand;
            }
            else if (xDirection < 0 && yDirection == 0)
            {
                direction = LeftCommand;
            }
            else if (xDirection == 0 && yDirection > 0)
            {
                direction = UpCommand;
            }
            else if (xDirection == 0 && yDirection < 0)
            {
                direction = DownCommand;
            }
            else
            {
                direction = StopCommand;
            }
            #endregion

            string paramStr;
            // Stop carries no speed tags. Any move gets pan and tilt speeds from ScaleSpeed with
            // MaxSpeed 6 and MinSpeed 2.
            if (xDirection == 0 && yDirection == 0)
            {
                paramStr = string.Empty;
            }
            else
            {
                int hSp = base.ScaleSpeed(xDirection, MaxSpeed, MinSpeed, false);
                int vSp = base.ScaleSpeed(yDirection, MaxSpeed, MinSpeed, false);
                paramStr = BuildSpeedParams(hSp, vSp);
            }
            string dataStr = BuildPtzCommand(direction, paramStr);
            return dataStr;
        }
        private string BuildPtzCommand(string command, string parameters = "")
        {
            // The command goes into <cmd> and the parameters follow it inside <xml>, for example
            // <cmd>callpreset</cmd><preset>1</preset>.
            return string.Format(@"<XML_TOPSEE>.<MESSAGE_HEADER.Msg_type=""PTZ_CONTROL_MESSAGE"".Msg_code=""PTZ_CMD"".Msg_flag=""0""./><MESSAGE_BODY>.<xml><cmd>{0}</cmd>{1}</xml>.</MESSAGE_BODY>.</XML_TOPSEE>", command, parameters);
        }
        private string BuildSpeedParams(int panSpeed, int tiltSpeed)
        {
            return string.Format(@"<panspeed>{0}</panspeed><tiltspeed>{1}</tiltspeed>", panSpeed, tiltSpeed);
        }

        #endregion Private members
    }
}
