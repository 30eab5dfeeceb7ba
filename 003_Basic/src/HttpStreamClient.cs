/*
 * Opens one HTTP response to a device and keeps its body stream and headers. Open builds the URL,
 * then tries the request with no credentials, next with Basic (or with the raw credential when
 * preemptive auth is set), and last with Digest added; a final 401 becomes UnauthorizedException.
 * SendRequest picks GET, POST or PUT from the settings and stores the response headers on each
 * call. Close releases the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

using Basic.Data;
using Basic.Exceptions;
using Basic.Net.Http;
using Basic.Protocols.Http;

using Gardalor.Frames.Video;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;




public class HttpStreamClient {
    private Stream responseStream;
    /// <summary>
    /// Set by each SendRequest call; the PUT branch leaves it null because that path returns no
    /// headers.
    /// </summary>
    private Dictionary<string, string> responseHeaders;
    private readonly NetworkCredential credentials;
    private readonly string host;
    private readonly int port;
    private readonly string path;
    private readonly bool useIpv6;
    private readonly string scheme;
    public Stream ResponseStream {
        get {
            return this.responseStream;
        }
        private set {
            this.responseStream = value;
        }
    }
    public Dictionary<string, string> ResponseHeaders {
        get {
            return this.responseHeaders;
        }
        private set {
            this.responseHeaders = value;
        }
    }
    /// <summary>
    /// Used when the caller passes null settings. Otherwise the caller's instance replaces it and
    /// is shared by reference, not copied.
    /// </summary>
    private readonly HttpRequestSettings settings = new HttpRequestSettings();
    private readonly CgiWebClient logger = new CgiWebClient();
    public HttpStreamClient(string host, int port, string path, NetworkCredential credentials, bool useHttps, HttpRequestSettings settings = null, bool useIpv6 = false) {
        this.host = host;
        this.port = port;
        this.path = path;
        this.credentials = credentials;
        this.useIpv6 = useIpv6;
        if (settings != null) {
            this.settings = settings;
        }
        // useHttps only chooses the URL scheme; the port is used exactly as given.
        this.scheme = (useHttps ? "https" : "http");
    }
    public void Open() {
        string url = string.Format("{0}://{1}:{2}{3}", new object[] {
            this.scheme,
            this.host,
            this.port,
            this.path
        });
        try {
            this.ResponseStream = this.SendRequest(null, url);
            return;
        } catch (Exception ex) {
            // Failures are told apart by message text. Only a message containing 401 moves on to
            // credentials, unless preemptive auth is on, in which case any failure does.
            if (!ex.Message.Contains("401") && !this.settings.PreemptiveAuth) {
                throw;
            }
        }
        Uri uri = new Uri(url);
        CredentialCache credentialCache = new CredentialCache();
        try {
            if (!this.settings.PreemptiveAuth) {
                // The credential is registered for the authority only (scheme, host and port), so
                // it covers any path there. With both name and password empty, nothing is added
                // and the request goes out without credentials again.
                if (!string.IsNullOrEmpty(this.credentials.UserName) || !string.IsNullOrEmpty(this.credentials.Password)) {
                    credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Basic", this.credentials);
                }
                this.ResponseStream = this.SendRequest(credentialCache, url);
            } else {
                this.ResponseStream = this.SendRequest(this.credentials, url);
            }
            return;
        } catch (Exception ex) {
            if (!ex.Message.Contains("401")) {
                throw;
            }
            // Preemptive auth has no Digest fallback.
            if (this.settings.PreemptiveAuth) {
                throw new UnauthorizedException();
            }
        }
        try {
            // The same cache is reused, so any Basic entry from the previous step stays alongside
            // the Digest one.
            if (!string.IsNullOrEmpty(this.credentials.UserName) || !string.IsNullOrEmpty(this.credentials.Password)) {
                credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", this.credentials);
            }
            this.ResponseStream = this.SendRequest(credentialCache, url);
        } catch (Exception ex) {
            if (!ex.Message.Contains("401")) {
                throw;
            }
            throw new UnauthorizedException();
        }
    }
    public void Close() {
        if (this.ResponseStream != null) {
            this.ResponseStream.Close();
            // Nulled so that a second Close, as from repeated ClearSources calls, does nothing.
            this.ResponseStream = null;
        }
    }
    private Stream SendRequest(ICredentials requestCredentials, string url) {
        Stream result = null;
        Dictionary<string, string> headers = null;
        HttpRequestType method = this.settings.Method;
        switch (method) {
        case HttpRequestType.Get:
            result = HttpDeviceHelper.GetStreamWithHeaders(requestCredentials, url, out headers, this.settings.PreemptiveAuth, this.useIpv6);
            break;
        case HttpRequestType.Post:
            result = HttpDeviceHelper.PostFormStreamWithHeaders(requestCredentials, url, this.settings.Message, this.settings.Encoding, out headers, this.settings.PreemptiveAuth, this.settings.ContentType, this.useIpv6);
            break;
        case HttpRequestType.Put: {
            // PUT takes the constructor's credentials whatever the stage passes in, and runs
            // through HttpRequestExecutor with the logger client.
            RequestSettings requestParameters = new RequestSettings(url, this.useIpv6) {
                Cookie = this.settings.ContentType,
                Credentials = this.credentials
            };
            WebRequestData messageContent = new WebRequestData(this.settings.Message);
            result = HttpRequestExecutor.ExecutePutRequestStream(this.logger, requestParameters, messageContent);
            break;
        }
        }
        this.ResponseHeaders = headers;
        return result;
    }
}
