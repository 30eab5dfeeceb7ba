/// <summary>
/// Supplies the fixed range "npt=0-", playing from the start without end.
/// </summary>
class LiveFrameSource : IAccessTokenProvider
{
    #region Public methods

    public string GetAccessToken()
    {
        return "npt=0-";
    }

    #endregion
}
