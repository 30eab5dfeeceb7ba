/*
 * Opens an HTTP stream from a host one request at a time, moving from no credentials to Basic and
 * then to Digest authentication each time the previous attempt throws an exception whose message
 * contains "401". Connect builds the address and runs that sequence. Every attempt goes through
 * MakeHttpGetRequest, which picks GET or POST from the options and stores the received headers.
 * The stream stays in ResponseStream until Disconnect closes and clears it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor.IpDevices.Exceptions;
using Basic.Protocols.Http;

/// <summary>
/// Простой клиент http, позволяющий посылать Get и Post запросы, а также получать ответ в виде потока и строже в виде словаря
/// </summary>
public class CameraStreamClient
{
    private System.IO.Stream _stream;
    private Dictionary<string, string> _headers;
    
    public System.IO.Stream ResponseStream
    {
        get { return _stream; }
        private set { _stream = value; }
    }

    /// <summary>
    /// Заголовки полученного ответа
    /// </summary>
    public Dictionary<string, string> ResponseHeaders
    {
        get { return _headers; }
        private set { _headers = value; }
    }

    private readonly NetworkCredential _credentials;
    private readonly string _ip;
    private readonly int _port;
    private readonly string _query;
    private readonly HttpRequestOptions _settings = new HttpRequestOptions();
    private readonly bool _keepAlive;

    /// <summary>
    /// Создает новый экземпляр
    /// </summary>
    /// <param name="ip">ip-адрес хоста, к которому следует подключаться</param>
    /// <param name="port">порт</param>
    /// <param name="query">запрос</param>
    /// <param name="credentials">данные для входа</param>
    /// <param name="settings">параметры запроса</param>
    public CameraStreamClient(string ip, int port, string query, NetworkCredential credentials, HttpRequestOptions settings = null, bool keepAlive = false)
    {
        _ip = ip;
        _port = port; 
        _query = query;
        _credentials = credentials;
        _keepAlive = keepAlive;
        if (settings != null)
        {
            _settings = settings;
        }
    }

    /// <summary>
    /// Выполняет выбранный запрос, результат помещается в свойства ResponseStream и ResponseHeaders
    /// </summary>
    public void Connect()
    {
        var address = string.Format("http://{0}:{1}{2}", _ip, _port, _query);

        try 
        {
            ResponseStream = MakeHttpGetRequest(null, address);
            return;
        }
        catch(Exception ex)
        {
            // A failure without "401" is rethrown only when authentication is on. With NoAuth set,
            // any failure of this anonymous attempt falls through to the next step.
            if (!ex.Message.Contains("401") && !_settings.NoAuth)
                throw;
        }

        var uri = new Uri(address);
        // The Basic and Digest steps share one cache, so the Digest attempt still carries any
        // Basic entry added before it.
        var creds = new CredentialCache();

        #region Basic
        try
        {
            if (!_settings.NoAuth)
            {
                if (!string.IsNullOrEmpty(_credentials.UserName) || !string.IsNullOrEmpty(_credentials.Password))
                    creds.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Basic", _credentials);
                
                ResponseStream = MakeHttpGetRequest(creds, address);
            }
            else
            {
                // With NoAuth, the raw NetworkCredential is passed instead of the cache.
                ResponseStream = MakeHttpGetRequest(_credentials, address);
            }

            return;
        }
        catch(Exception ex)
        {
            if (!ex.Message.Contains("401"))
                throw;

            // NoAuth mode has no Digest stage, so a second 401 ends here.
            if (_settings.NoAuth)
                throw new UnauthorizedException();
        }
        #endregion

        #region Digest
        try
        {
            if (!string.IsNullOrEmpty(_credentials.UserName) || !string.IsNullOrEmpty(_credentials.Password))
                creds.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", _credentials);

            ResponseStream = MakeHttpGetRequest(creds, address);
        }
        catch(Exception exD)
        {
            // Any 401 in this last stage becomes UnauthorizedException, and any other error keeps
            // its original exception.
            if (!exD.Message.Contains("401"))
                throw;

            throw new UnauthorizedException();
        }
        #endregion
    }

    /// <summary>
    /// Освобождает ресурсы, завершает подключение
    /// </summary>
    public void Disconnect() 
    {
        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }
    }

    private System.IO.Stream MakeHttpGetRequest(System.Net.ICredentials credential, string address)
    {
        System.IO.Stream result = null;
        Dictionary<string, string> responseHeaders = null;
        // Only Get and Post are handled. Any other RequestType leaves both the result and the
        // headers null.
        switch (_settings.RequestType)
        {
            case HttpRequestType.Get:
                result = CgiHttpClient.GetStreamWithHeaders(credential, address, out responseHeaders, _settings.NoAuth, _keepAlive);
                break;

            case HttpRequestType.Post:
                result = CgiHttpClient.MakeHttpPostRequest(credential, address, _settings.RequestBody, _settings.BodyEncoding, out responseHeaders, _settings.NoAuth, _settings.UserAgent, _keepAlive);
                break;
        }
        // Headers are stored only after a call returns, so an attempt that throws leaves the
        // earlier value here.
        ResponseHeaders = responseHeaders;
        return result;
    }
}
