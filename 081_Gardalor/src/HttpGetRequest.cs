// ReSharper disable once CheckNamespace
internal class HttpGetRequest : RtspCommandsBuilder
{
    #region Public Members

    public readonly string Url;
    public readonly string SessionCookie;

    #endregion Public Members

    #region Construction

    public HttpGetRequest(string url, string sessionCookie)
    {
        Url = url;
        SessionCookie = sessionCookie;
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// The tunnel response needs nothing from the request.
    /// </summary>
    public TunnelResponse CreateResponse()
    {
        return new TunnelResponse();
    }

    /// <summary>
    /// Throws RtspBadRequestException when the text is not a GET with the tunnelled Accept header,
    /// but returns null when only the x-sessioncookie header is missing, so callers must check for
    /// null.
    /// </summary>
    public static HttpGetRequest Parse(string str)
    {
        var urlStr = ExtractUrl(HttpGetRegex, str);
        string sessionCookie;
        if (!TryExtractSessionCookie(str, out sessionCookie))
            return null;
        return new HttpGetRequest(urlStr, sessionCookie);
    }

    #endregion Public Methods
}
