// ReSharper disable once CheckNamespace
internal class OptionsRequest : RtspRequest
{
    #region Public Members

    public readonly string Url;

    #endregion Public Members

    #region Construction

    public OptionsRequest(string url, int cSeq) : base(cSeq)
    {
        Url = url;
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// The auth flag goes to OptionsResponse unchanged along with this CSeq.
    /// </summary>
    public OptionsResponse CreateResponse(bool auth)
    {
        return new OptionsResponse(CSeq, auth);
    }

    /// <summary>
    /// Throws RtspBadRequestException when the text does not begin with an OPTIONS request line or
    /// carries no numeric CSeq.
    /// </summary>
    public static OptionsRequest Parse(string str)
    {
        var urlStr = ExtractUrl(OptionsRegex, str);
        var cSeq = ParseCSeq(str);
        return new OptionsRequest(urlStr, cSeq);
    }

    #endregion Public Methods
}
