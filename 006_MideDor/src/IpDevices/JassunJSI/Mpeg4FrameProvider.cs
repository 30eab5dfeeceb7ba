using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Parsing.TransportLevel.Pattern;

namespace IpDevices.JassunJSI
{
    /// <summary>
    /// MPEG-4 counterpart of the H.264 provider. It has the same connect-and-fallback flow but a
    /// different request and frame parser.
    /// </summary>
    internal class Mpeg4FrameProvider : FrameProviderBase9
    {
        #region Variables

        private FrameAssembler3 _reader;
        protected TcpClient _socket;
        protected Stream _stream;
        private readonly IFrameContext _readBuffer = new RawVideoCodec();

        #endregion

        #region Constructors

        public Mpeg4FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        #endregion

        #region Methods

        private string GetContinuousVideoStreamRequest()
        {
            string request =
                string.Format(
                    "GET /api/video?encode=mpeg4 HTTP/1.1\r\n" +
                    "Host: {0}\r\n\r\n"
                    ,
                    Host
                );
            return request;
        }

        /// <summary>
        /// Asks for mpeg4(2) whatever the stream type, unlike the H.264 provider, which picks the
        /// index by StreamType.
        /// </summary>
        private string GetVideoStreamByRequest()
        {
            string request;
            request =
                string.Format(
                    "GET /api/video?encode=mpeg4(2) HTTP/1.1\r\n" +
                    "Host: {0}\r\n\r\n"
                    ,
                    Host
                );
            return request;
        }

        /// <summary>
        /// The refused socket is closed before the retry opens a new one. This returns false only
        /// if both requests fail.
        /// </summary>
        protected override bool ConnectWithFallback()
        {
            DataChunkConnector(80);
            if (GetVideoStreamRequest(GetVideoStreamByRequest()))
            {
                return true;
            }
            CloseSocket();
            return GetVideoStreamRequest(GetContinuousVideoStreamRequest());
        }

        /// <summary>
        /// Succeeds only when the reply contains "200" and "OK", with optional whitespace between
        /// them. Otherwise the request and the reply are logged, and the still-open socket is left
        /// for the caller.
        /// </summary>
        private bool GetVideoStreamRequest(string request)
        {
            _socket = SocketFactory.Create(conParams.IsNarrow, conParams.IsIpv6Enabled);
            _socket.Connect(Host, Port);
            _stream = _socket.GetStream();

            byte[] data = Encoding.UTF8.GetBytes(request);
            _stream.Write(data, 0, data.Length);

            string str_response = ResponseReader.ReadResponse(_stream);

            if (!Regex.IsMatch(str_response, "200\\s*OK"))
            {
                Logger.RecordWarning("Запрос: " + request);
                if (string.IsNullOrEmpty(str_response))
                {
                    Logger.RecordWarning("Неверный запрос для получения видеопотока");
                }
                else
                {
                    Logger.RecordWarning("Ответ на запрос: " + str_response);
                }
                return false;
            }
            return true;
        }

        protected override void CloseSocket()
        {
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }
        }

        protected override void RunReadLoop()
        {
            // BorderDetectingParser drops chunks that begin with 'f' instead of emitting them as
            // frames.
            _reader = new BorderDetectingParser(_bytesMemoryManager);
            _reader.FrameReceived += new Action<RawVideoFrame>(OnFrameReady);
            IChunkSource reader = ServiceLocator.CreateBorderReader<IChunkSource>(_maxRead);

            // No exit path; the loop stops only on an exception from reading or parsing.
            while (true)
            {
                ByteDataChunk data = reader.ReadBytes();
                _reader.Submit(data, false, _readBuffer);
            }
        }

        protected override ChunkParser CreatePattern()
        {
            return new BorderPatternMatcher(
                _stream,
                ByteStreamBase.DefaultTimeout,
                ByteStreamBase.DefaultTimeout,
                IncomingBorder.Begin
                );
        }

        #endregion
    }
}
