// ReSharper disable once CheckNamespace
internal class KeepAliveRequest : RtspRequest
{
    #region Construction

    private KeepAliveRequest(int cSeq) : base(cSeq)
    {
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// Replies not-implemented, carrying the request's CSeq.
    /// </summary>
    public NotImplementedResponse CreateResponse()
    {
        return new NotImplementedResponse(CSeq);
    }

    /// <summary>
    /// Reads only CSeq, so any text with a CSeq header parses; a missing one throws
    /// RtspBadRequestException.
    /// </summary>
    public static KeepAliveRequest Parse(string str)
    {
        return new KeepAliveRequest(ParseCSeq(str));
    }

    #endregion Public Methods
}
