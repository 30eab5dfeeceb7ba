using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Rest.Exceptions;

/// <summary>
/// A raw request of the configuration's REST API (/configure): the REST controller's answer (JSON, open to every
/// origin) under the names its processors use. Execute answers the request; it runs only for the credentials the
/// server knows (the processor is registered with NeedAuth).
/// </summary>
internal abstract class ApiRequestProcessorBase : RestControllerBase
{
    private RestApiRequest _request;

    protected ApiRequestProcessorBase(IMcLogger logger) : base(logger)
    {
    }

    protected RestApiRequest Request
    {
        get { return _request ?? (_request = new RestApiRequest(HttpRequestContext)); }
    }

    protected ProcessorHttpResponse Response
    {
        get { return GetResponse(); }
    }

    /// <summary>The request with its answer, and the request as the processor changed it, to pass it on.</summary>
    protected ApiRequestContext RequestContext
    {
        get { return new ApiRequestContext(GetContext(), Request); }
    }

    /// <summary>The credentials the request was let in with.</summary>
    protected AuthInfo AuthorizedLogin
    {
        get { return GetAuthInfo(); }
    }

    public abstract void Execute();

    public override void ProcessRequest()
    {
        WriteCorsHeaders();
        Execute();
    }

    protected object HandleRestException(HttpStatusCode status, string message, Exception exception, bool needsLog)
    {
        return BuildErrorResponse(status, message, exception, needsLog);
    }

    /// <summary>A REST error answers with its status (404, 403, 400); any other failure is the server's (500).</summary>
    protected object HandleInternalServerError(Exception exception)
    {
        if (exception is RestNotFoundException || exception is RestForbiddenException
            || exception is RestParsingException || exception is RestUnknownException)
            return HandleException(exception);
        var message = string.Format("Internal server error ({0} | {1})", Request.RawUrl, Request.HttpMethod);
        return BuildErrorResponse(HttpStatusCode.InternalServerError, message, exception);
    }

    protected void SendVcioRequestResponse(object content)
    {
        WriteJsonResponse(content);
    }
}

/// <summary>A REST request as its processor reads it; its query parameters may be changed before it is passed on.</summary>
internal class RestApiRequest
{
    private readonly HttpListenerRequest _request;

    public RestApiRequest(HttpListenerRequest request)
    {
        _request = request;
        Parameters = new NameValueCollection(request.QueryString);
    }

    public string RawUrl
    {
        get { return _request.RawUrl; }
    }

    public string HttpMethod
    {
        get { return _request.HttpMethod; }
    }

    public bool IsHttps
    {
        get { return _request.IsSecureConnection; }
    }

    public NameValueCollection Parameters { get; private set; }

    public Stream InputStream
    {
        get { return _request.InputStream; }
    }

    /// <summary>The request's path with its (possibly changed) query.</summary>
    public string PathAndQuery
    {
        get
        {
            var query = string.Join("&", Array.ConvertAll(Parameters.AllKeys,
                key => key == null ? Uri.EscapeDataString(Parameters[key]) : Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(Parameters[key] ?? string.Empty)));
            return _request.Url.AbsolutePath + (query.Length > 0 ? "?" + query : string.Empty);
        }
    }
}

/// <summary>A REST request with its answer.</summary>
internal class ApiRequestContext
{
    public ApiRequestContext(ProcessorHttpContext context, RestApiRequest request)
    {
        Context = context;
        Request = request;
    }

    public ProcessorHttpContext Context { get; private set; }

    public RestApiRequest Request { get; private set; }
}
