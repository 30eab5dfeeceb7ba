namespace Gardalor.Search
{
    /// <summary>
    /// Told when a search run ends (091's AutoSearchLogic calls it on every path): stopped by the user, the archive's last
    /// event reached, the page the run fetched, and how many results each archive query asked for.
    /// </summary>
    public delegate void StopSearchHandler(bool stoppedByUser, bool lastEventReached, int pageNumber, int resultsPerQuery);
}
