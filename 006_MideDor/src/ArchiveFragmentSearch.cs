/*
 * Runs a recorded-fragment search on a camera over CGI as a start, poll and stop sequence.
 * SearchFragments sends the search request with the time range and a keep-alive time, then passes
 * the camera's reply text on as the query string of the results request. Results are requested
 * again until the parser stops reporting the search as in progress or the keep-alive window runs
 * out. When the window runs out, the end-search request is sent with the same text and an empty
 * list is returned. One CGI client per instance carries every request.
 */
using System;
using System.Collections.Generic;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
///     Поиск архивных фрагментов на камерах iPro.
/// </summary>
internal class ArchiveFragmentSearch
{
    #region Fields

    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Used both as the keepalivetime value sent to the camera and as the polling window: 5 seconds
    /// normally, 30 when the connection is narrow.
    /// </summary>
    private readonly int _keepAliveTimeoutSeconds = 5;

    private readonly CgiWebClient _webClient = new CgiWebClient();

    #endregion

    #region Constructors and Destructors

    public ArchiveFragmentSearch(ConnectionParameters conParams)
    {
        this._conParams = conParams;
        if (conParams.IsNarrow)
        {
            this._keepAliveTimeoutSeconds = 30;
        }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Network and camera errors from the start or results requests reach the caller; only the
    /// in-progress state is handled inside this class.
    /// </summary>
    public List<ArchiveFragment> SearchFragments(DateTime startDate, DateTime endDate)
    {
        string firstResponse = this.StartSearch(startDate, endDate);
        List<ArchiveFragment> fragments = this.GetArchiveFragments(firstResponse);
        return fragments;
    }

    #endregion

    #region Methods

    /// <exception cref = "NetworkException">В случае проблем с сетью.</exception>
    /// <exception cref = "CameraResponseException">В случае ошибки отправки команды.</exception>
    /// <exception cref = "ArgumentException">Ответ камеры не содержит ни одного символа.</exception>
    private List<ArchiveFragment> GetArchiveFragments(string requestedSegment)
    {
        string getInfoCommand = GetInfoCommand(requestedSegment);
        string cameraResponse = HttpRequestExecutor.ExecuteGetRequest(this._webClient, this._conParams, getInfoCommand);

        // Start of the polling window; with the default 5 seconds, polling stops once 5000 ms have
        // passed since this tick count.
        int startTickCount = Environment.TickCount;

        while (true)
        {
            try
            {
                // Succeeds only once the reply contains the completed search state; an empty or
                // blank reply throws ArgumentException, which is not caught here and leaves the
                // loop.
                return ArchiveSearchResultParser.ParseFragments(cameraResponse);
            }
            catch (CameraSearchInProcessException ex)
            {
                if (!Gardalor.Util.TimeHelper.IsElapsed(startTickCount, this._keepAliveTimeoutSeconds * 1000))
                {
                    // The next results request is sent at once, with no pause between polls.
                    cameraResponse = HttpRequestExecutor.ExecuteGetRequest(this._webClient, this._conParams, getInfoCommand);
                    continue;
                }

                Logger.WriteExceptionInfo(ex, "Не дождались завершения поиска фрагментов");

                // Ends the unfinished search on the camera before an empty list is returned.
                this.StopSearch(requestedSegment);

                break;
            }
        }

        return new List<ArchiveFragment>();
    }

    /// <exception cref = "NetworkException">В случае проблем с сетью.</exception>
    /// <exception cref = "CameraResponseException">В случае ошибки отправки команды.</exception>
    private string StartSearch(DateTime startDate, DateTime endDate)
    {
        string command = this.PrepareSearchCommand(startDate, endDate);
        string cameraResponse = HttpRequestExecutor.ExecuteGetRequest(this._webClient, this._conParams, command);
        return cameraResponse;
    }

    /// <exception cref = "NetworkException">В случае проблем с сетью.</exception>
    /// <exception cref = "CameraResponseException">В случае ошибки отправки команды.</exception>
    private void StopSearch(string trackToken)
    {
        string command = PrepareEndSearchCommand(trackToken);
        HttpRequestExecutor.ExecuteGetRequest(this._webClient, this._conParams, command);
    }

    private string PrepareSearchCommand(DateTime startDate, DateTime endDate)
    {
        // Custom format: eight date digits, a literal T, six time digits and a literal Z.
        string requestStartDate = startDate.ToString("yyyyMMddTHHmmssZ");
        string requestEndDate = endDate.ToString("yyyyMMddTHHmmssZ");
        return string.Format(
            "/cgi-bin/find_recording_seqs?keepalivetime={2}&Datafrom={0}&Datato={1}",
            requestStartDate, requestEndDate, this._keepAliveTimeoutSeconds);
    }

    /// <summary>
    /// The start reply text is appended as it is after the question mark; PrepareEndSearchCommand
    /// builds its query the same way.
    /// </summary>
    private static string GetInfoCommand(string trackToken)
    {
        return string.Format("/cgi-bin/get_recording_seq_search_results?{0}", trackToken);
    }

    private static string PrepareEndSearchCommand(string trackToken)
    {
        return string.Format("/cgi-bin/EndSearch?{0}", trackToken);
    }

    #endregion
}
