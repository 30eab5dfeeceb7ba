/*
 * Pulls MPEG-4 video from the camera over an HTTP connection on port 80, in the same shape as the
 * H.264 provider but with MPEG-4 requests, start code and parsing. OpenStream tries the mpeg4(2)
 * request. On a reply without 200 OK, it closes the socket and retries with a plain MPEG-4
 * request. PlaybackLoop passes read chunks to a BorderDetectingParser, which flushes on chunks
 * starting with 'f' and hands finished frames to PushFrame. OpenStream sets the socket and stream
 * fields that CreateRtpParser reads, so OpenStream must run first.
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
    internal class Mpeg4FrameProvider : FrameProviderBase9
    {
        #region Variables

        /// <summary>
        /// Declared as the base assembler but holds a BorderDetectingParser, so that class's MPEG-4
        /// preprocessing override is in effect.
        /// </summary>
        private FrameAssembler3 _reader;
        protected TcpClient _socket;
        protected Stream _stream;
        /// <summary>
        /// Raw video codec context reused for every chunk, unlike the H.264 context in the other
        /// provider.
        /// </summary>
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
                    ipAddress
                );
            return request;
        }

        /// <summary>
        /// Requests mpeg4(2) whatever the stream type, so the main and sub stream slots receive the
        /// same request.
        /// </summary>
        private string GetVideoStreamByRequest()
        {
            string request;
            request =
                string.Format(
                    "GET /api/video?encode=mpeg4(2) HTTP/1.1\r\n" +
                    "Host: {0}\r\n\r\n"
                    ,
                    ipAddress
                );
            return request;
        }

        /// <summary>
        /// Returns true if either request is accepted. Exceptions from connecting or writing skip
        /// the fallback and reach the caller.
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
        /// Each call replaces _socket and _stream with a new connection. Only the first reply line
        /// is checked, and a false return leaves that socket open for the caller to close.
        /// </summary>
        private bool GetVideoStreamRequest(string request)
        {
            _socket = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            _socket.Connect(ipAddress, port);
            _stream = _socket.GetStream();

            byte[] data = Encoding.UTF8.GetBytes(request);
            _stream.Write(data, 0, data.Length);

            string str_response = TcpExtensions.ReadLine(_stream);

            // Matches "200 OK" with any spacing, including none; an empty line fails and is logged
            // as an invalid request.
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
            // Only the socket is closed and nulled; _stream keeps its reference until the next
            // request reassigns it.
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            _reader = new BorderDetectingParser(memoryManager);
            _reader.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(PushFrame);
            PatternParser2 reader = frameAssembler.CreateParser<PatternParser2>(frameSource);

            // The loop stops at the stop or on an exception from reading or parsing.
            while (!token.IsCancellationRequested)
            {
                ByteDataChunk data = reader.ReadChunk(token);
                _reader.Submit(data, false, _readBuffer);
            }
        }

        /// <summary>
        /// Reads from _stream, so it needs OpenStream to have connected; the MPEG-4 start code
        /// prefix is passed as both border patterns.
        /// </summary>
        protected override ChunkParser CreateRtpParser()
        {
            return new BorderPatternMatcher(
                _stream,
                Mpeg4FrameParser.StartCodePrefix,
                Mpeg4FrameParser.StartCodePrefix,
                IncomingBorder.First
                );
        }

        #endregion
    }
}
