/*
 * Implements an RTSP client that tunnels over two HTTP connections sharing one session cookie: a
 * GET connection that carries every response back, and a POST connection that carries requests
 * out. IsConnected opens the GET side first, checks for a 200 reply, and only then opens the POST
 * side. The Build*Request methods write the RTSP text, advance the shared CSeq counter and return
 * the text Base64-encoded. The Parse*Response methods accept only a 200 status, except that a 401
 * to DESCRIBE switches AuthType for the requests built after it. StopSession closes both sockets
 * and nulls them, so the next IsConnected starts from fresh connections.
 */
using System;
using System.Linq;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Net.Sockets;

namespace MideDor.DevCon.Compro.Basic.RTP
{
    /// <summary>
    /// Subclasses inherit the whole tunnel handshake and the RTSP request set; the connection
    /// settings given to the constructor go straight to the base class.
    /// </summary>
    public abstract class TunnelledRtspClient : RtspClientBase2
    {
        /// <summary>
        /// Connection that sends the GET; ReadResponse reads every response from this socket.
        /// </summary>
        protected TcpClient ControlSocket;
        /// <summary>
        /// Connection that sends the POST; SendRequest writes every command type other than Init1
        /// to this socket.
        /// </summary>
        protected TcpClient DataSocket;
        /// <summary>
        /// The request templates append "1" to this value, so the request line reads, for example,
        /// "GET /live HTTP/1.1"; the same value is also the marker for finding the status code in
        /// the GET reply.
        /// </summary>
        protected string HttpVersion = "HTTP/1.";

        public TunnelledRtspClient(string host, string urlSuffix, RtspStreamType streamType, string username, int port, string password, bool requiresAuthentication, bool keepAliveEnabled) : base(host, urlSuffix, streamType, username, port, password, requiresAuthentication, keepAliveEnabled)
        {
        }

        public override bool StopSession()
        {
            // The base teardown runs before either socket is closed, while both connections are
            // still open.
            bool result = base.StopSession();
            try
            {
                if (ControlSocket != null)
                {
                    // One-millisecond timeouts keep Close from waiting long on a connection that
                    // has stopped responding.
                    ControlSocket.SendTimeout = 1;
                    ControlSocket.ReceiveTimeout = 1;
                    ControlSocket.Close();
                    // Nulling the field stops a second StopSession from closing it again and lets
                    // IsConnected assign a new client.
                    ControlSocket = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                result = false;
            }
            // Each socket has its own try block, so a failure closing the control socket still
            // lets the data socket close; either failure makes the method return false.
            try
            {
                if (DataSocket != null)
                {
                    DataSocket.SendTimeout = 1;
                    DataSocket.ReceiveTimeout = 1;
                    DataSocket.Close();
                    DataSocket = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                result = false;
            }
            // The result is false if the base StopSession failed or if either Close threw.
            return result;
        }

        protected override bool IsConnected()
        {
            try
            {
                // A new Guid gives each tunnel its own cookie. It ties this GET to this POST.
                string sessionCookie = Guid.NewGuid().ToString("N");
                // Both sockets are assigned before any connect, so after a failure at any later
                // step StopSession still finds and closes whichever exists.
                ControlSocket = SocketFactory.CreateClient(RequiresAuthentication, KeepAliveEnabled);
                // The Authorization line, and so the {6} placeholder, appears only when Username
                // or Password is non-empty; string.Format ignores the unused argument otherwise.
                // Example: Username "admin" and Password "" still add the header, encoding
                // "admin:".
                string getRequest = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", UrlSuffix, HttpVersion, sessionCookie, ClientInfo.UserAgent, Host, Port, BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", Username, Password)));
                DataSocket = SocketFactory.CreateClient(RequiresAuthentication, KeepAliveEnabled);
                // Shares sessionCookie with the GET request, which is how the server pairs the two
                // connections.
                string postRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", UrlSuffix, HttpVersion, sessionCookie, "32767 ", ClientInfo.UserAgent, Host, BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", Username, Password)));
                // Only the control socket is connected here; the data socket waits until the GET
                // has been accepted.
                ControlSocket.Connect(Host, Port);
                // Init1 makes SendRequest write to ControlSocket.
                if (!SendRequest(getRequest, RtspCommandType.Init1))
                {
                    Logger.Log("Неудача при посылке GET-запроса камере.");
                    return false;
                }
                string response;
                // The response is read from ControlSocket, the same connection that carried the
                // GET.
                if ((response = ReadResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                    return false;
                }
                string statusCode = TextParser.GetFieldValue(response, HttpVersion, new char[]
                {
                    ' '
                }, new char[]
                {
                    ' '
                });
                // An empty code fails before conversion; a non-numeric code makes Convert.ToInt32
                // throw, which the catch below turns into false.
                if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
                {
                    return false;
                }
                // Init2 routes the POST to DataSocket; success is returned without reading any
                // reply to the POST.
                DataSocket.Connect(Host, Port);
                if (!SendRequest(postRequest, RtspCommandType.Init2))
                {
                    Logger.Log("Неудача при посылке POST-запроса камере.");
                    return false;
                }
                return true;
            }
			catch (Exception ex)
            {
                Logger.LogError2(ex, "");
                return false;
            }
        }

        /// <summary>
        /// Routes by command type alone: Init1 goes to the control socket and every other type to
        /// the data socket. It returns false if the chosen socket is null or an exception is
        /// thrown.
        /// </summary>
        protected override bool SendRequest(string request, RtspCommandType commandType)
        {
            try
            {
                if (commandType == RtspCommandType.Init1)
                {
                    if (ControlSocket != null && ControlSocket.GetStream() != null)
                    {
                        return RtspClientBase2.SendCommand(ControlSocket.GetStream(), request, commandType);
                    }
                }
                else if (DataSocket != null && DataSocket.GetStream() != null)
                {
                    return RtspClientBase2.SendCommand(DataSocket.GetStream(), request, commandType);
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
                return false;
            }
        }

        /// <summary>
        /// Ignores commandType when choosing the socket and always reads from ControlSocket up to
        /// HeaderTerminator; null means no socket or a failed read.
        /// </summary>
        protected override string ReadResponse(int timeout, RtspCommandType commandType)
        {
            try
            {
                if (ControlSocket != null && ControlSocket.GetStream() != null)
                {
                    return RtspClientBase2.ReadCommandResponse(ControlSocket.GetStream(), HeaderTerminator, timeout, commandType);
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
                return null;
            }
        }

        /// <summary>
        /// The header is added only for Basic and DigestWithoutQop; any other AuthType sends
        /// OPTIONS with no Authorization line.
        /// </summary>
        protected override string BuildOptionsRequest()
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                // Builds the Basic token directly from "user:password" and ends the line with
                // CRLF, so the format string below still ends with exactly one blank line.
                authorization = "Authorization: Basic " + BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", Username, Password)) + "\r\n";
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                authorization = "Authorization: Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "OPTIONS", ConnectionState.Authorization.Method, "") + "\r\n";
            }
            // The post-increment puts the current counter in CSeq and leaves the next value for
            // the following request. Example: SequenceNumber 3 gives "CSeq: 3" and leaves 4. With
            // no authorization, "{3}\r\n" reduces to the blank line that ends the headers.
            string request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n", ConnectionState.SequenceNumber++, ClientInfo.UserAgent, ConnectionState.SessionId, authorization);
            // The RTSP text is returned Base64-encoded rather than as plain text, as are all the
            // request builders here.
            return BitConverterHelper.ToBase64Ascii(request);
        }

        protected override bool ParseOptionsResponse(string response)
        {
            string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // Any status other than 200 fails, and an empty code fails without conversion; a
            // non-numeric code throws out of this method.
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildDescribeRequest()
        {
            string request = "";
            // With no authentication the Authorization header is left out entirely; every other
            // AuthType always writes the header.
            if (AuthType == AuthenticationType.NoAuthentication)
            {
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", Host, UrlSuffix, ConnectionState.SequenceNumber++, ClientInfo.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    // The digest uses the method name "DESCRIBE" and the realm and nonce stored
                    // from the last 401 challenge, so ConnectionState.Authorization must already
                    // be set.
                    authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "DESCRIBE", ConnectionState.Authorization.Method, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", Host, UrlSuffix, ConnectionState.SequenceNumber++, ClientInfo.UserAgent, authorization);
            }
            return BitConverterHelper.ToBase64Ascii(request);
        }

        protected override bool ParseDescribeResponse(string response)
        {
            string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // A 401 is handled before the general check so that the challenge updates AuthType for
            // the requests built after it.
            if (!(statusCode == ""))
            {
                if (Convert.ToInt32(statusCode) == 401)
                {
                    // Basic is tested first, so a challenge that offers both Basic and Digest
                    // selects Basic.
                    if (response.Contains("Basic"))
                    {
                        AuthType = AuthenticationType.Basic;
                    }
                    else if (response.Contains("Digest") && !response.Contains("qop"))
                    {
                        AuthType = AuthenticationType.DigestWithoutQop;
                        // Only this branch stores the challenge; the digest builders read Realm,
                        // Nonce and Method from it.
                        ConnectionState.Authorization = new DigestChallenge3(response, "rtsp://" + Host + UrlSuffix);
                    }
                    else if (response.Contains("Digest") && response.Contains("qop"))
                    {
                        AuthType = AuthenticationType.DigestWithQop;
                    }
                    // A 401 always returns false, even after AuthType changes. If none of the
                    // schemes matches, AuthType stays as it was.
                    return false;
                }
            }
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildVideoSetupRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.NoAuthentication)
            {
                // The SETUP target is ContentBase followed directly by the video track URL. This
                // first SETUP sends no Session header, and Transport requests interleaved RTP over
                // TCP.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", ConnectionState.ContentBase, ConnectionState.VideoTrackUrl, ConnectionState.SequenceNumber++, ClientInfo.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    // Digest for SETUP uses the same stored challenge as DESCRIBE but the method
                    // name "SETUP".
                    authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "SETUP", ConnectionState.Authorization.Method, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", ConnectionState.ContentBase, ConnectionState.VideoTrackUrl, ConnectionState.SequenceNumber++, ClientInfo.UserAgent, authorization);
            }
            return BitConverterHelper.ToBase64Ascii(request);
        }

        protected override bool ParseVideoSetupResponse(string response)
        {
            string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildAudioSetupRequest()
        {
            int queryIndex = UrlSuffix.IndexOf("?");
            string path = string.Empty;
            if (queryIndex == -1)
            {
                path = UrlSuffix;
            }
            else
            {
                path = UrlSuffix.Substring(0, queryIndex);
            }
            string request = "";
            if (AuthType == AuthenticationType.NoAuthentication)
            {
                // Unlike the video SETUP, this includes the Session ID, so it depends on
                // ConnectionState.SessionId being set before it is built.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", ConnectionState.ContentBase, ConnectionState.AudioTrackUrl, ConnectionState.SequenceNumber++, ConnectionState.SessionId, ClientInfo.UserAgent);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "SETUP", ConnectionState.Authorization.Method, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", ConnectionState.ContentBase, ConnectionState.AudioTrackUrl, ConnectionState.SequenceNumber++, ConnectionState.SessionId, ClientInfo.UserAgent, authorization);
            }
            return BitConverterHelper.ToBase64Ascii(request);
        }

        protected override bool ParseAudioSetupResponse(string response)
        {
            string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildPlayRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.NoAuthentication)
            {
                // "npt=0.000-" asks for playback from the start with no end point; the request
                // targets ContentBase itself, not a track URL.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n", ConnectionState.ContentBase, ConnectionState.SequenceNumber++, ClientInfo.UserAgent, ConnectionState.SessionId);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "PLAY", ConnectionState.Authorization.Method, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", ConnectionState.ContentBase, ConnectionState.SequenceNumber++, ClientInfo.UserAgent, authorization, ConnectionState.SessionId);
            }
            return BitConverterHelper.ToBase64Ascii(request);
        }

        protected override bool ParsePlayResponse(string response)
        {
            string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildTeardownRequest()
        {
            string request = "";
            if (AuthType == AuthenticationType.NoAuthentication)
            {
                // TEARDOWN is sent on ContentBase with the current Session ID and takes the next
                // CSeq like every other builder.
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n", ConnectionState.ContentBase, ConnectionState.SequenceNumber++, ClientInfo.UserAgent, ConnectionState.SessionId);
            }
            else
            {
                string authorization = "";
                if (AuthType == AuthenticationType.Basic)
                {
                    authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
                }
                else if (AuthType == AuthenticationType.DigestWithoutQop)
                {
                    authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "TEARDOWN", ConnectionState.Authorization.Method, "");
                }
                else if (AuthType == AuthenticationType.DigestWithQop)
                {
                    authorization = "";
                }
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", ConnectionState.ContentBase, ConnectionState.SequenceNumber++, ClientInfo.UserAgent, authorization, ConnectionState.SessionId);
            }
            return BitConverterHelper.ToBase64Ascii(request);
        }

        protected override bool ParseTeardownResponse(string response)
        {
            string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // An empty code fails without conversion; a non-numeric code throws out of this
            // method.
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            return true;
        }
    }
}
