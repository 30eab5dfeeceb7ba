/*
 * Reads a camera's I/O terminal count from its capability listing, falling back to 3 when no count
 * can be obtained.
 */
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;
using HttpRequestSender = CgiWebClient;

/// <summary>
///     Получает количество терминалов ввода-вывода камеры.
/// </summary>
internal class TerminalCountReader
{
    #region Static Constants

    private const int DefaultTerminalCount = 3;

    /// <summary>
    /// One static sender is shared by every instance.
    /// </summary>
    private static readonly HttpRequestSender HttpCommandSender = new HttpRequestSender(false);

    #endregion

    #region Fields

    private readonly ConnectionParameters _conParams;

    #endregion

    #region Constructors and Destructors

    public TerminalCountReader(ConnectionParameters conParams)
    {
        this._conParams = conParams;
    }

    #endregion

    #region Public Methods and Operators

    public int GetTerminalCount()
    {
        string cameraResponse = HttpRequestHelper.ExecuteGetRequest(
            HttpCommandSender, this._conParams, "/cgi-bin/get_capability");
        // A null or empty reply gives the default count.
        if (string.IsNullOrEmpty(cameraResponse))
        {
            return DefaultTerminalCount;
        }

        Match match = Regex.Match(
            cameraResponse, @"video_server.peripheral.io.number\s*=\s*(?<terminalCount>\d+)");
        string terminalCountStr = match.Groups["terminalCount"].Value;

        int terminalCount;
        // A missing group gives an empty string, and a number too large for int fails TryParse;
        // both return the default. Example: "video_server.peripheral.io.number = 4" returns 4.
        if (!int.TryParse(terminalCountStr, out terminalCount))
        {
            return DefaultTerminalCount;
        }

        return terminalCount;
    }

    #endregion
}
