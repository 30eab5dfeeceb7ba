/*
 * Pulls H.264 video from the camera over one HTTP connection on port 80. OpenStream first sends a
 * request chosen by stream type. If the status line lacks 200 OK, it closes that socket and sends
 * a plain H.264 request instead. CreateRtpParser builds a matcher over the same network stream
 * that splits it at the H.264 start code. PlaybackLoop feeds each read chunk into a frame
 * assembler whose finished frames go to PushFrame. OpenStream sets the socket and stream fields
 * that these methods share, so it must run first.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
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
    internal class H264FrameProvider : FrameProviderBase9
    {
        #region Variables

        /// <summary>
        /// Created anew on each PlaybackLoop call; it raises FrameReceived for every finished
        /// frame.
        /// </summary>
        private FrameAssembler3 _reader;
        protected TcpClient _socket;
        protected Stream _stream;
        /// <summary>
        /// Codec context passed with every chunk to the assembler; it is created once per provider
        /// and reused across chunks.
        /// </summary>
        private readonly IFrameContext _readBuffer = new H264VideoCodec(false);

        #endregion

        #region Constructors

        public H264FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fallback request that names only the codec, used when the stream-specific request is
        /// refused.
        /// </summary>
        private string GetContinuousVideoStreamRequest()
        {
            string request =
                string.Format(
                    "GET /api/video?encode=h264 HTTP/1.1\r\n" +
                    "Host: {0}\r\n\r\n"
                    ,
                    ipAddress
                );
            return request;
        }

        /// <summary>
        /// The main stream asks for h264(1); every other stream type gets h264(2).
        /// </summary>
        private string GetVideoStreamByRequest()
        {
            string request;
            if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
            {
                request =
                    string.Format(
                        "GET /api/video?encode=h264(1) HTTP/1.1\r\n" +
                        "Host: {0}\r\n\r\n"
                        ,
                        ipAddress
                    );
            }
            else
            {
                request =
                    string.Format(
                        "GET /api/video?encode=h264(2) HTTP/1.1\r\n" +
                        "Host: {0}\r\n\r\n"
                        ,
                        ipAddress
                    );
            }
            return request;
        }

        /// <summary>
        /// Returns true if either request gets 200 OK. ClearSources between the attempts closes the
        /// first socket, so the retry opens a fresh connection. Exceptions from connecting or
        /// writing escape to the caller instead of moving on to the fallback.
        /// </summary>
        protected override bool OpenStream(CancellationToken token)
        {
            SetServerAndPort(80);
            if (GetVideoStreamRequest(GetVideoStreamByRequest()))
            {
                return true;
            }
            ClearSources();
            return GetVideoStreamRequest(GetContinuousVideoStreamRequest());
        }

        /// <summary>
        /// Each call opens a new TcpClient and overwrites _socket and _stream, then checks only the
        /// first line of the reply.
        /// </summary>
        private bool GetVideoStreamRequest(string request)
        {
            _socket = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            _socket.Connect(ipAddress, port);
            _stream = _socket.GetStream();

            byte[] data = Encoding.UTF8.GetBytes(request);
            _stream.Write(data, 0, data.Length);

            string str_response = TcpExtensions.ReadLine(_stream);

            // Accepts "200 OK" with any spacing, including "200OK"; an empty line fails the match
            // and is logged as an invalid request.
            if (!Regex.IsMatch(str_response, "200\\s*OK"))
            {
                Logger.Warning("Запрос: " + request);
                if (string.IsNullOrEmpty(str_response))
                {
                    Logger.Warning("Неверный запрос для получения видеопотока");
                }
                else
                {
                    Logger.Warning("Ответ на запрос: " + str_response);
                }
                return false;
            }
            return true;
        }

        protected override void ClearSources()
        {
            // Nulling the field after closing makes a second call do nothing.
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }
        }

        /// <summary>
        /// The loop ends at the stop or when reading or parsing throws. It passes
        /// true, where the MPEG-4 provider passes false.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken token)
        {
            _reader = new FrameAssembler3(memoryManager);
            _reader.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(PushFrame);
            // This local reader yields chunks from the frame source; it is a different object from
            // the _reader field, which consumes them.
            PatternParser2 reader = frameAssembler.CreateParser<PatternParser2>(frameSource);

            while (!token.IsCancellationRequested)
            {
                ByteDataChunk data = reader.ReadChunk(token);
                _reader.Submit(data, true, _readBuffer);
            }
        }

        /// <summary>
        /// Reads straight from _stream, so it only works after OpenStream has connected; the start
        /// code is passed as both border patterns.
        /// </summary>
        protected override ChunkParser CreateRtpParser()
        {
            return new BorderPatternMatcher(
                _stream,
                H264FrameBuilder.StartCode,
                H264FrameBuilder.StartCode,
                IncomingBorder.First
                );
        }

        #endregion
    }
}
