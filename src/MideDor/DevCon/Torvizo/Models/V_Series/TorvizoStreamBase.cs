/*
 * Receives live H.264 video, audio and motion data over one TCP connection. OpenConnection picks
 * the port, creates the detection helper when motion detection is enabled, connects and
 * authenticates. Authenticate sends the credentials, then a request block that depends on the
 * sub-stream count and the sound and detection settings. ReceiveLoop then reads boundary-delimited
 * chunks and routes each one by its three-digit type prefix to a video assembler, the sound
 * assembler or the detection helper. Assembled frames are raised as primary or extra video, and as
 * main and optionally alternative audio.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing;
using Basic.Parsing.TransportLevel.Pattern;
using MideDor.DevCon.Torvizo.Models.V_Series.Detection;
using MideDor.DevCon.Torvizo.Models.V_Series.Video;

namespace MideDor.DevCon.Torvizo.Models.V_Series
{
    public abstract class TorvizoStreamBase : FrameProviderBase9
    {
        private Torvizo_VSeries_DetectionHelper _detectionHelper;
        private FrameAssembler3 _mainVideoAssembler;
        private FrameAssembler3 _alternativeVideoAssembler;
        private SoundFrameAssembler _soundAssembler;
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private int _port;
        /// <summary>
        /// Every video chunk is searched for this four-byte sequence, and any bytes before it are
        /// cut off before the chunk goes to an assembler.
        /// </summary>
        private byte[] _startCode = new byte[] { 0, 0, 0, 1 };
        private readonly IFrameContext _frameContext = new H264VideoCodec(false);
        /// <summary>
        /// The one fixed audio format passed to the sound assembler with each audio chunk.
        /// </summary>
        private readonly IAudioFormat _audioFormat = new PcmAudioDecoder(8000, 16, 1, GBitOrder.LeastSignificantFirst);
        private readonly ByteDataChunk _chunk = new ByteDataChunk();
        /// <summary>
        /// True when more than one sub-stream parameter is given. It selects the stream request,
        /// the creation of the second assembler and the duplicate raising of sound.
        /// </summary>
        private readonly bool _hasAlternativeStream;

        protected TorvizoStreamBase(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(conParams, subParams)
        {
            // A null subParams throws here.
            if (subParams.Length > 1)
                this._hasAlternativeStream = true;
        }

        protected override bool OpenConnection()
        {
            // A port defined in the external storage under the DevicePort key takes priority;
            // otherwise DevicePort itself is used.
            this._port = this.conParams.ExternalNetworkPortStorage[TorvizoDeviceFinder.DevicePort].IsExternallyDefined ? this.conParams.ExternalNetworkPortStorage[TorvizoDeviceFinder.DevicePort].PortValue : TorvizoDeviceFinder.DevicePort;
            if (this.conParams.IsCamMDEnabled)
            {
                // The helper is created before connecting, and only under the same flag that later
                // makes Authenticate request detection data and ProcessDetectionChunk use the
                // helper.
                this._detectionHelper = new Torvizo_VSeries_DetectionHelper(conParams, this.OnMotionRegions, this.OnMotionEnded);
                this._detectionHelper.Initialize();
            }
            // Authenticate runs only after Connect has set _stream. Neither step returns false:
            // failures surface as exceptions.
            return this.Connect() && this.Authenticate();
        }

        private bool Connect()
        {
            this._tcpClient = SocketFactory.CreateTcpClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
            // TcpClient.Connect throws SocketException on failure, so the true returned below is
            // reached only when a connection exists.
            this._tcpClient.Connect(this.Host, this._port);
            this._stream = this._tcpClient.GetStream();
            return true;
        }

        private bool Authenticate()
        {
            var commandPrefix = new byte[] { 49, 48, 49, 94 };
            var userName = Encoding.UTF8.GetBytes(CameraCredentials.UserName);
            var separator = new byte[] { 94 };
            var password = Encoding.UTF8.GetBytes(CameraCredentials.Password);
            var boundary = new byte[] { 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
            // The credentials command is the prefix, user name, separator, password and boundary,
            // in that order, and it is written on its own before the request block.
            var authBytes = ByteArrayHelper.Concat(commandPrefix, ByteArrayHelper.Concat(userName, ByteArrayHelper.Concat(separator, ByteArrayHelper.Concat(password, boundary))));
            this._stream.Write(authBytes, 0, authBytes.Length);
            // Each command in this fixed block ends with the same 12-byte boundary that
            // CreateChunkReader splits incoming data on.
            authBytes = new byte[] { 49, 51, 48, 94, 48, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 55, 50, 94, 48, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 52, 50, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 48, 50, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 56, 51, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 53, 51, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 52, 57, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 56, 52, 94, 48, 94, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 56, 53, 94, 48, 94, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 52, 48, 94, 48, 94, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 56, 54, 94, 48, 94, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 50, 57, 94, 48, 94, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
            if (!this._hasAlternativeStream)
            {
                var mainStreamRequest = new byte[] { 49, 48, 51, 94, 48, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
                authBytes = ByteArrayHelper.Concat(authBytes, mainStreamRequest);
            }
            else
            {
                // With an alternative stream, the main stream request is followed by a second
                // request in the same write.
                var bothStreamsRequest = new byte[] { 49, 48, 51, 94, 48, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10, 49, 56, 48, 94, 48, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
                authBytes = ByteArrayHelper.Concat(authBytes, bothStreamsRequest);
            }
            if (this.conParams.IsSoundOn)
            {
                var soundRequest = new byte[] { 49, 48, 56, 94, 48, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
                authBytes = ByteArrayHelper.Concat(authBytes, soundRequest);
            }
            if (this.conParams.IsCamMDEnabled)
            {
                var detectionRequest = new byte[] { 49, 50, 50, 94, 48, 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
                authBytes = ByteArrayHelper.Concat(authBytes, detectionRequest);
            }
            this._stream.Write(authBytes, 0, authBytes.Length);
            var response = new byte[32];
            // A single Read may return fewer than 21 bytes. If it returns fewer than 3, the code
            // is taken partly from the zeroed buffer and falls to the default branch.
            var read = this._stream.Read(response, 0, 21);

            var code = Encoding.UTF8.GetString(response, 0, 3);
            switch (code)
            {
                case "201":
                    Logger.Info("Аутентификация пройдена успешно.");
                    return true;
                // Code 202 means rejected credentials; like any unknown reply it throws, so
                // OpenConnection never returns false from here.
                case "202":
                    Logger.Info("Аутентификация не пройдена. Логин или пароль неверны.");
                    throw new UnauthorizedException();
                default:
                    Logger.Warn("Аутентификация не пройдена. Ответ камеры: " + Encoding.UTF8.GetString(response, 0, read));
                    throw new UnauthorizedException();
            }
        }

        protected override void CloseSocket()
        {
            // Setting the field to null makes a repeated call do nothing.
            if (this._tcpClient != null)
            {
                this._tcpClient.Close();
                this._tcpClient = null;
            }
        }

        protected override void ReceiveLoop()
        {
            // The assemblers are created and their handlers are attached before the first chunk is
            // read, so no frame is lost.
            this._mainVideoAssembler = new FrameAssembler3(this.ReferencedBytes);
            this._mainVideoAssembler.FrameReceived += this.OnPrimaryVideoFrame;

            if (this._hasAlternativeStream)
            {
                this._alternativeVideoAssembler = new FrameAssembler3(this.ReferencedBytes);
                this._alternativeVideoAssembler.FrameReceived += this.OnAlternateVideoFrame;
            }

            this._soundAssembler = new SoundFrameAssembler(this.ReferencedBytes);
            this._soundAssembler.FrameReceived += this.OnSoundFrame;

            var source = ServiceLocator.CreateBorderReader<IChunkSource>(this.BorderReader);
            // The loop has no exit of its own; it ends only when ReadChunk or a handler throws.
            while (true)
            {
                var message = source.ReadChunk();
                this.DispatchChunk(message);
            }
        }

        protected override ChunkParser CreateChunkReader()
        {
            var end = new byte[] { 36, 36, 98, 111, 117, 110, 100, 97, 114, 121, 13, 10 };
            // The boundary serves as both the start and the end pattern over _stream, so this
            // reader depends on Connect having run.
            var p = new BorderPatternMatcher(this._stream, end, end, default(IncomingBorder));
            return p;
        }

        private void DispatchChunk(ByteDataChunk chunk)
        {
            // Chunks of 6 bytes or fewer are dropped. The first three bytes of each remaining
            // chunk are parsed as a decimal type, and int.Parse throws FormatException on
            // non-digit text, which ends ReceiveLoop. Types without a case are ignored.
            if (chunk.Length <= 6) return;
            var type = (KmrnPayloadType)int.Parse(Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, 3));
            switch (type)
            {
                case KmrnPayloadType.MainVideo:
                    this.ProcessVideoChunk(chunk, ChannelStreamTypes.Primary);
                    break;
                case KmrnPayloadType.AlternativeVideo:
                    this.ProcessVideoChunk(chunk, ChannelStreamTypes.ExtraStream);
                    break;
                case KmrnPayloadType.Audio:
                    this.ProcessAudioChunk(chunk);
                    break;
                case KmrnPayloadType.Detection:
                    this.ProcessDetectionChunk(chunk);
                    break;
            }
        }

        private void ProcessVideoChunk(ByteDataChunk chunk, ChannelStreamTypes streamType)
        {
            if (chunk == null || chunk.Length == 0)
                return;

            // IndexOfSequence returns an absolute buffer index. For example, with BeginOffset 100,
            // Length 50 and the sequence at 110, skipped is 10, so BeginOffset becomes 110 and
            // Length 40. The type prefix is removed this way.
            var startIndex = ByteSequenceSearch.IndexOfSequence(chunk, this._startCode);
            // A chunk with no start sequence is discarded.
            if (startIndex == -1)
                return;
            var skipped = startIndex - chunk.BeginOffset;
            chunk.BeginOffset = startIndex;
            chunk.Length -= skipped;

            if (streamType == ChannelStreamTypes.Primary)
            {
                this._mainVideoAssembler.Submit(chunk, true, this._frameContext);
                return;
            }
            if (streamType == ChannelStreamTypes.ExtraStream)
            {
                this._alternativeVideoAssembler.Submit(chunk, true, this._frameContext);
            }
        }

        protected virtual void OnPrimaryVideoFrame(RawVideoFrame frame)
        {
            this.RaiseVideoFrame(ChannelStreamTypes.Primary, frame);
        }

        protected virtual void OnAlternateVideoFrame(RawVideoFrame frame)
        {
            this.RaiseVideoFrame(ChannelStreamTypes.ExtraStream, frame);
        }

        private void ProcessAudioChunk(ByteDataChunk chunk)
        {
            if (chunk == null || chunk.Length == 0)
                return;
            this._soundAssembler.PushPayload(chunk, this._audioFormat);
        }

        protected void ProcessDetectionChunk(ByteDataChunk chunk)
        {
            if (chunk == null || chunk.Length <= 0) return;
            // The helper exists only under this same flag, set in OpenConnection.
            if (this.conParams.IsCamMDEnabled)
            {
                this._detectionHelper.ProcessDetectionData(chunk);
            }
        }

        private void OnSoundFrame(RawSoundFrame frame)
        {
            // A single sound stream feeds both audio outputs: the same frame is raised as main
            // audio and, when an alternative stream exists, also as alternative audio.
            this.RaiseSoundFrame(ChannelStreamTypes.MainAudio, frame);
            if (this._hasAlternativeStream)
            {
                this.RaiseSoundFrame(ChannelStreamTypes.AlternativeAudio, frame);
            }
        }
    }
}
