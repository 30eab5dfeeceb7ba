/*
 * Sends audio to a camera over a raw TCP connection, optionally wrapped in TLS, by writing a
 * hand-built HTTP/1.0 POST header and then the undecoded bytes of each sound frame as the body.
 * OpenStream sets the target path and authenticator, clears any old challenge and connects. Before
 * each frame is written, ReadResponseStatus checks whether the camera has sent anything back. On
 * the first 401 it builds a digest challenge from that reply, drops the connection and reconnects
 * with an Authorization header. A second 401 raises UnauthorizedException. The tcpClient, stream
 * and digestChallenge fields are shared by all of these steps.
 */
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.Exceptions;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Exceptions;


    public class AxisAudioTransmitter : AudioStreamBase
    {
        protected TcpClient tcpClient;
        protected System.IO.Stream stream;
        private HttpAuthenticator digestAuthenticator;
        private AuthenticationProvider digestChallenge;
        private readonly Regex httpStatusRegex;

        public AxisAudioTransmitter(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) 
            : base(conParams, subParams)
        {
            // Captures the digits after an HTTP/1.x prefix; for example "HTTP/1.1 401
            // Unauthorized" yields httpCode 401.
            httpStatusRegex = new Regex(@"HTTP/1.\d\s*(?<httpCode>\d+)");
        }

        protected virtual string AudioPath
        {
            get
            {
                return @"/axis-cgi/audio";
            }
        }

        /// <summary>
        /// The authorization line carries its own CRLF, so the final "\r\n" always ends the header
        /// block; with no challenge the request ends "Content-Length: 0\r\n\r\n".
        /// </summary>
        private string BuildRequest()
        {
            var authStr = string.Empty;

            if (digestChallenge != null)
            {
                authStr = string.Format("Authorization: {0}\r\n", digestChallenge.BuildAuthorizationHeader("POST"));
            }

            var request =
                string.Format(
                    "POST {0} HTTP/1.0\r\n" +
                    "User-Agent: {1}\r\n" +
                    "Host: {2}\r\n" +
                    "Connection: Keep-Alive\r\n" +
                    "Cache-Control: no-cache\r\n" +
                    "Content-Type: audio/basic\r\n" +
                    "Content-Length: 0\r\n" +
                    "{3}\r\n",
                    auxiliaryText, ClientInfo.UserAgent, ipAddress, authStr);
            return request;
        }

        /// <summary>
        /// Does not block: it returns at once when nothing is waiting on the socket. Header lines
        /// are read up to the first empty line and joined with no separators. Any status other than
        /// 401 is accepted silently.
        /// </summary>
        protected void ReadResponseStatus()
        {
            if (tcpClient.Available == 0)
            {
                return;
            }

            var stremReader = new System.IO.StreamReader(stream);
            var response = string.Empty;
            var line = stremReader.ReadLine();
            while (!string.IsNullOrEmpty(line))
            {
                response += line;
                line = stremReader.ReadLine();
            }


            var match = httpStatusRegex.Match(response);
            if (!match.Success)
            {
                throw new ParsingException("Не удалось получить статус запроса");
            }

            var httpCode = Int32.Parse(match.Groups["httpCode"].Value);

            if (httpCode == 401)
            {
                // Only the first 401 is retried; digestChallenge then stays set, so a 401 on the
                // reconnected stream throws instead of looping.
                if (digestChallenge == null)
                {
                    digestChallenge = digestAuthenticator.CreateAuthenticator(response);
                    // The old stream and client must be released before Connect replaces both
                    // fields.
                    ClearSources();
                    Connect();
                    return;
                }
                throw new UnauthorizedException("Не удалось пройти авторизацию на камере для передачи звука");
            }
        }

        /// <summary>
        /// The request header is written as soon as the connection is made, so frame data written
        /// later follows it as the body.
        /// </summary>
        private void Connect()
        {
            tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            tcpClient.Connect(ipAddress, port);
            stream = ConnectionHelper.IsSecureConnectionEnabled(ConParams) ?
                CreateSslStream(tcpClient) : tcpClient.GetStream();

            var request = BuildRequest();
            var content = Encoding.UTF8.GetBytes(request);
            stream.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Must run before any frame is sent. The port is settled before auxiliaryLabel is built.
        /// Resetting digestChallenge makes each reopen start without authorization.
        /// </summary>
        protected override bool OpenStream(CancellationToken b)
        {
            SetServerAndPort(80);
            auxiliaryText = AudioPath + "/transmit.cgi";
            var scheme = ConnectionHelper.IsSecureConnectionEnabled(conParams) ? "https" : "http";
            auxiliaryLabel = string.Format(@"{0}://{1}:{2}{3}", scheme, ipAddress, port, auxiliaryText);
            digestAuthenticator = new HttpAuthenticator(credentials, auxiliaryText);
            digestChallenge = null;
            Connect();
            return true;
        }

        protected override void ClearSources()
        {
            stream.Dispose();
            SocketCloser.ReleaseClient(tcpClient);
        }

        protected override void ProcessSoundFrame(RawSoundFrame b)
        {
            // The status is checked before writing, so after a 401 reconnect this frame goes to
            // the new connection.
            ReadResponseStatus();
            stream.Write(b.UndecodedRefData.Buffer, b.UndecodedRefData.Offset, b.UndecodedRefData.Length);
        }

        private System.IO.Stream CreateSslStream(TcpClient b)
        {
            // leaveInnerStreamOpen is true, so disposing the SSL stream leaves the network stream
            // open; the client itself is released separately in ClearSources.
            var stream = new System.Net.Security.SslStream(b.GetStream(), true);
            stream.AuthenticateAsClient(ipAddress);
            return stream;
        }
    }
