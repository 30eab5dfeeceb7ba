// ReSharper disable once CheckNamespace
internal sealed class PauseRequest : RtspRequest
{
    #region Public Members

    public readonly string Url;

    #endregion Public Members

    #region Construction

    public PauseRequest(string url, int cSeq) : base(cSeq)
    {
        Url = url;
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// Throws RtspBadRequestException when the text does not begin with a PAUSE request line or has
    /// no numeric CSeq.
    /// </summary>
    public static PauseRequest Parse(string str)
    {
        var urlStr = ExtractUrl(PauseRegex, str);
        var cSeq = ParseCSeq(str);
        return new PauseRequest(urlStr, cSeq);
    }

    /// <summary>
    /// Answers with a plain OK carrying the same CSeq.
    /// </summary>
    public OkResponse CreateResponse()
    {
        return new OkResponse(CSeq);
    }

    #endregion Public Methods
}
