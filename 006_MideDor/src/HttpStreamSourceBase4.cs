/*
 * Opens an HTTP GET stream to a camera and releases it again, as the OpenStream and ClearSources
 * overrides of LegacyFrameProvider. OpenStream builds the request from auxiliaryLabel, applies the
 * timeout, the proxy choice and optional basic authentication, and keeps the request, response and
 * response stream in fields. ClearSources releases those three objects in turn.
 */
using System;
using System.Net;
using System.IO;
using Gardalor.RealTimeFrameProviding;
using System.Threading;

    public abstract class HttpStreamSourceBase4 : LegacyFrameProvider
	{

        #region Поля

        protected HttpWebRequest request;
        protected HttpWebResponse response;
        protected Stream responseStream;
        
        /// <summary>
        /// таймаут запроса на камеру в миллисс
        /// </summary>
        protected int timeoutMs; 

        #endregion

        #region Инициализация

        public HttpStreamSourceBase4( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
        {
            // The timeout is 15000 ms, or 45000 ms when IsNarrow is true.
            timeoutMs = 15000;
            if ( IsNarrow )
            {
                timeoutMs *= 3;
            }
        }

        #endregion

        #region Реализация абстрактных методов

        protected override bool OpenStream( CancellationToken stopMark)
        {
            // Each open gets a new session id and starts startTicks from zero.
            sessionId = Guid.NewGuid();
            startTicks = 0;

            LogFacade.LogDebugMessage( @"Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel );

            request = ( HttpWebRequest ) HttpWebRequest.Create( auxiliaryLabel );
            request.Method = @"GET";
            request.UserAgent = QueryStringHelper.ProductName;
            // Timeout limits the wait for GetResponse, and ReadWriteTimeout limits each read or
            // write on the response stream.
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;

            if ( UrlQueryBuilder.DoNotUseProxy )
            {
                request.Proxy = null;
            }

            // The authorization header is added when either the user name or the password is
            // non-empty.
            if ( !string.IsNullOrEmpty( credentials.UserName ) || !string.IsNullOrEmpty( credentials.Password ) )
            {
                var authSting = AuthenticationHelper.ComputeBasicAuthToken( credentials.UserName, credentials.Password );

                request.Headers.Add( HttpRequestHeader.Authorization, string.Format( @"Basic {0}", authSting ) );
            }

            // GetResponse throws on connection failures and error statuses, so OpenStream either
            // returns true or throws.
            response = ( HttpWebResponse ) request.GetResponse();
            responseStream = response.GetResponseStream();

            return true;
        }

        protected override void ClearSources()
        {
            // The request is aborted before the stream and response are closed. Each field is set
            // to null afterwards, so a repeated call does nothing.
            if ( request != null )
            {
                request.Abort();
                request = null;
            }

            if ( responseStream != null )
            {
                responseStream.Close();
                responseStream = null;
            }

            if ( response != null )
            {
                response.Close();
                response = null;
            }
        }

        #endregion
    }
