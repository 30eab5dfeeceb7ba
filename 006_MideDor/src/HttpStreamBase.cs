/*
 * Opens an HTTP GET to ContentBase and keeps the request, response and response stream for
 * subclasses to read. Up to three attempts are made in order: without credentials, with a Basic
 * Authorization header, and with Digest credentials through a CredentialCache. The next attempt is
 * made only when the exception message contains "401". Any other failure returns false. A 401 on
 * the last attempt throws UnauthorizedException. ClearSources releases whichever of the three
 * objects are set.
 */
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Net;
using System.Threading;
using Basic.Net;

    public abstract class HttpStreamBase : CameraStreamBase
    {
        protected HttpWebRequest request;
        protected HttpWebResponse response;
        protected System.IO.Stream stream;
        protected Int32 timeoutMs;

        protected HttpStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            // The same value serves as both the connect/response timeout and the read/write
            // timeout: 15000 ms, or 45000 ms on a slow connection.
            timeoutMs = 15000;
            if (IsSlowConnection())
            {
                timeoutMs *= 3;
            }
        }

        protected override bool OpenStream(CancellationToken b)
        {
            #region Попытка подключения без авторизации
            try
            {
                Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
                request = (HttpWebRequest)WebRequest.Create(ContentBase);
                request.Method = "GET";
                request.UserAgent = ClientInfo.UserAgent;
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;

                if (ClientInfo.IsProxyDisabled())
                {
                    // A null Proxy makes HttpWebRequest bypass the default system proxy.
                    request.Proxy = null;
                }

                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                return true; 
            }
            catch (Exception ex)
            {
                // Closing the error response frees its connection before the next attempt is made.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Close();
                // The 401 case is detected from the message text, not from the status code.
                if (!ex.Message.Contains("401"))
                {
                    return false;
                }
            }
            #endregion
            #region Попытка подключения с авторизацией
            try
            {
                Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
                request = (HttpWebRequest)WebRequest.Create(ContentBase);
                request.Method = "GET";
                request.UserAgent = ClientInfo.UserAgent;
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;
                if (ClientInfo.IsProxyDisabled())
                {
                    request.Proxy = null;
                }

                // When both user name and password are empty, no header is added and this attempt
                // repeats the anonymous request.
                if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
                {
                    string credentials = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
                    request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", credentials));
                }

                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                return true;
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("401"))
                {
                    return false;
                }
            }
            #endregion
            #region Попытка подключения с авторизацией (используя дайджест = hash)
            try
            {
                request = (HttpWebRequest)WebRequest.Create(ContentBase);
                request.Method = "GET";
                request.UserAgent = ClientInfo.UserAgent;
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;
                if (ClientInfo.IsProxyDisabled())
                {
                    request.Proxy = null;
                }

                if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
                {
                    // GetLeftPart(Authority) keys the credentials to scheme, host and port, so
                    // they apply to any path on that server, and only for the Digest scheme.
                    var uri = new Uri(ContentBase); 
                    CredentialCache cache = new CredentialCache {
                        { new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", credentials }
                    };
                    request.Credentials = cache;
                }

                Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                return true;
            }
            catch (Exception ex)
            {
                // Reaching this point with a 401 means all three methods were refused.
                if (ex.Message.Contains("401"))
                {
                    throw new UnauthorizedException();
                }
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Aborting the request first stops any pending transfer. Each field is nulled after
        /// release, so repeated calls are harmless.
        /// </summary>
        protected override void ClearSources()
        {
            if (request != null)
            {
                request.Abort();
                request = null;
            }
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
            if (response != null)
            {
                response.Close();
                response = null;
            }
        }
    }
