/*
 * Runs an RTSP session through an HTTP tunnel made of two TCP connections that carry the same
 * x-sessioncookie value. IsConnected opens the GET connection, which returns data, and checks for
 * a 200 status on it before it opens the POST connection, which carries commands. SendRequest
 * picks a connection by command type, and ReceiveResponse always reads from the GET connection.
 * Each Get*Url method builds one RTSP request, advances cSeq and returns the request text
 * Base64-encoded. Each Is*ResponseValid method accepts only an RTSP 200 status. Stop releases both
 * connections after the base session stops.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class HttpTunnelRtspClient3 : RtspSessionBase4
{
    /// <summary>
    /// Connection that carries the HTTP GET; every response is read from it, including replies to
    /// tunnelled RTSP commands.
    /// </summary>
    protected TcpClient responseSocket;
    /// <summary>
    /// Connection that carries the HTTP POST; every request except Init1 is written to it.
    /// </summary>
    protected TcpClient tunnelSocket;
    /// <summary>
    /// Ends with a dot because every request format appends "1", which yields "HTTP/1.1". The
    /// unappended prefix is the key used to find the status code in the GET reply.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    public HttpTunnelRtspClient3(string serverIP, string url, RtspStreamType streamType, string Login, int qualityFactor, string Password, bool StreamType, bool collectStats)
        : base(serverIP, url, streamType, Login, qualityFactor, Password, StreamType, collectStats)
    {
    }

    public override bool Stop()
    {
        // The base session is stopped before the sockets close, and its result is kept unless a
        // close throws.
        bool result = base.Stop();
        // Each socket is closed in its own try block, so an exception on one does not skip closing
        // the other.
        try
        {
            if (responseSocket != null)
            {
                // The 1 ms timeouts keep any pending send or receive from holding up Close.
                responseSocket.SendTimeout = 1;
                responseSocket.ReceiveTimeout = 1;
                responseSocket.Close();
                // Clearing the field lets a second Stop call skip this socket.
                responseSocket = null;
            }
        }
        catch (Exception exception)
        {
            Logger.WriteExceptionInfo(exception, "");
            result = false;
        }
        try
        {
            if (tunnelSocket != null)
            {
                tunnelSocket.SendTimeout = 1;
                tunnelSocket.ReceiveTimeout = 1;
                tunnelSocket.Close();
                tunnelSocket = null;
            }
        }
        catch (Exception exception)
        {
            Logger.WriteExceptionInfo(exception, "");
            result = false;
        }
        return result;
    }

    protected override bool IsConnected()
    {
        try
        {
            // The cookie is a new Guid, so each session has its own.
            string sessionCookie = Guid.NewGuid().ToString("N");
            responseSocket = SocketFactory.CreateClient(useTcp, useUdp);
            // GET header: the request target is password, Host is userName:port, and the
            // Authorization header is left out only when both host and path are empty. The
            // credential is Base64 of host + ":" + path.
            string getRequest = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", password, HttpVersion, sessionCookie, ClientInfo.UserAgent, userName, port, BitConverterHelper.ToBase64Ascii(host + ":" + path));
            tunnelSocket = SocketFactory.CreateClient(useTcp, useUdp);
            // POST header with the same cookie and a fixed Content-Length. Concatenating 32767
            // with " " puts "32767 " with a trailing space into the header. Host carries no port
            // here.
            string postRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", password, HttpVersion, sessionCookie, 32767 + " ", ClientInfo.UserAgent, userName, BitConverterHelper.ToBase64Ascii(host + ":" + path));
            // Only the GET socket connects at first. The POST socket connects only after the GET
            // reply is accepted.
            responseSocket.Connect(userName, port);
            if (!SendRequest(getRequest, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }
            string getResponse;
            if ((getResponse = ReceiveResponse(readTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            // The status token is read from the reply by TextParser, using HttpVersion as the key
            // and spaces as delimiters.
            string statusCode = TextParser.GetFieldValue(getResponse, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
            // An empty token or any code other than 200 fails the connect. A non-numeric token
            // makes Convert.ToInt32 throw, which the catch below turns into false.
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            // The POST header is only sent; nothing is read back for it, so true here means only
            // that both headers went out.
            tunnelSocket.Connect(userName, port);
            if (!SendRequest(postRequest, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            return true;
        }
        catch (Exception x)
        {
            Logger.WriteExceptionInfo(x, "");
            return false;
        }
    }

    protected override bool SendRequest(string requestMessage, RtspCommandType action)
    {
        try
        {
            // Init1 goes to the GET socket, and any other command type goes to the tunnel socket.
            // A null socket or stream gives false instead of an exception.
            if (action == RtspCommandType.Init1)
            {
                if (responseSocket != null && responseSocket.GetStream() != null)
                {
                    return RtspSessionBase4.SendCommand(responseSocket.GetStream(), requestMessage, action);
                }
            }
            else if (tunnelSocket != null && tunnelSocket.GetStream() != null)
            {
                return RtspSessionBase4.SendCommand(tunnelSocket.GetStream(), requestMessage, action);
            }
            return false;
        }
        catch (Exception x)
        {
            Logger.WriteExceptionInfo(x, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int bytesToRead, RtspCommandType action)
    {
        try
        {
            // The action argument does not choose the socket; reads always use the GET connection
            // and headerTerminator.
            if (responseSocket != null && responseSocket.GetStream() != null)
            {
                return RtspSessionBase4.ReadResponse(responseSocket.GetStream(), headerTerminator, bytesToRead, action);
            }
            return null;
        }
        catch (Exception x)
        {
            Logger.WriteExceptionInfo(x, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string GetDescribeUrl()
    {
        string request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n" + (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path) ? "" : "Authorization: Basic {4}\r\n") + "\r\n", userName, password, cSeq++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path));
        // The whole request, headers and blank line included, is Base64-encoded because it travels
        // as tunnel body data.
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool IsDescribeResponseValid(string response)
    {
        string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // As with the other status checks in this file, a non-numeric token throws from
        // Convert.ToInt32. No catch here handles it, so the exception reaches the caller.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string GetSetupVideoUrl()
    {
        // Video SETUP builds its target from connection.RequestUrl and connection.SessionId, and
        // unlike audio SETUP and PLAY it sends no Session header.
        string request = string.Format("SETUP {0}/{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\n" + (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path) ? "" : "Authorization: Basic {4}\r\n") + "\r\n", connection.RequestUrl, connection.SessionId, cSeq++, ClientInfo.UserAgent, BitConverterHelper.ToBase64Ascii(host + ":" + path));
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool IsSetupVideoResponseValid(string response)
    {
        string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string GetSetupAudioUrl()
    {
        // Any query string is removed before the track suffix is added. For example,
        // "/live.sdp?res=1" becomes "/live.sdp", and a value without "?" is used unchanged.
        int queryStart = password.IndexOf("?");
        string basePath = string.Empty;
        if (queryStart == -1)
        {
            basePath = password;
        }
        else
        {
            basePath = password.Substring(0, queryStart);
        }
        string request = string.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\nSession: {5}\r\n" + (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", userName, basePath, connection.UserName, cSeq++, ClientInfo.UserAgent, connection.Server, BitConverterHelper.ToBase64Ascii(host + ":" + path));
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool IsSetupAudioResponseValid(string response)
    {
        string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string GetPlayUrl()
    {
        // PLAY uses the same target as DESCRIBE and the same Session value as audio SETUP.
        string request = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\n" + (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(path) ? "" : "Authorization: Basic {5}\r\n") + "\r\n", userName, password, cSeq++, ClientInfo.UserAgent, connection.Server, BitConverterHelper.ToBase64Ascii(host + ":" + path));
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool IsPlayResponseValid(string response)
    {
        string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string GetTeardownUrl()
    {
        // Unlike the other requests, TEARDOWN always carries an Authorization header, even when
        // host and path are both empty.
        string request = string.Format("TEARDOWN rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\nAuthorization: Basic {5}\r\n\r\n", userName, password, cSeq++, ClientInfo.UserAgent, connection.Server, BitConverterHelper.ToBase64Ascii(host + ":" + path));
        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Only an RTSP 200 status counts as a successful teardown.
    /// </summary>
    protected override bool IsTeardownResponseValid(string response)
    {
        string statusCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }
}
