/*
 * Retrieves the list of recorded archive files for a channel and time range from the device over
 * its own TCP connection. QueryArchiveFiles opens the socket through CreateFileQueryStream and
 * authenticates on it with the detection sub-stream helper. It then sends JSON file-query commands
 * through a HeaderReader in pages and feeds each ASCII reply to ParseFileList. Times go out as
 * local wall-clock strings and come back into records as UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;

using Basic.Exceptions;

using MideDor.DevCon.NoviCAM.Models.Detection;
using ArchiveFileRecord = RemoteFileInfo;

internal class ArchiveFileQuery
{
    /// <summary>
    /// Placeholders are {0} begin time, {1} zero-based channel, {2} end time and {3} the session id
    /// hex digits without a prefix; doubled braces become literal JSON braces under string.Format.
    /// </summary>
    private const string FileQueryFormat =
    "{{ \"Name\": \"OPFileQuery\"," +
    "\"OPFileQuery\": {{" +
    "\"BeginTime\": \"{0}\"," +
    "\"Channel\": {1}," +
    "\"DriverTypeMask\": \"0x0000FFFF\"," +
    "\"EndTime\": \"{2}\"," +
    "\"Event\": \"*\"," +
    "\"StreamType\": \"0x00000000\"," +
    "\"Type\": \"h264\"}}" +
    "," +
    "\"SessionID\": \"0x{3}\" }}";

    private const int _CommandQueryFiles = 1440;
    private const int _CommandQueryFilesResponse = 1441;

    public ArchiveFileQuery(ConnectionParameters conParams)
    {
        _conParams = conParams;
        // The helper built here supplies both the authentication step and the session id that
        // QueryArchiveFiles embeds in each command.
        _DetectionSubStream = new NoviCAM_DetectionSubStream(conParams, null);
    }

    /// <summary>
    /// Получить список архивных файлов (по таймстемпу)
    /// </summary>
    public List<ArchiveFileRecord> QueryArchiveFiles(DateTime start, DateTime end)
    {
        var result = new List<ArchiveFileRecord>();
        try
        {
            var endTime = end.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            using (var networkStream = CreateFileQueryStream())
            {
            if (!_DetectionSubStream.Authentificate(networkStream))
            {
                throw new UnauthorizedAccessException("Аутентификация для получения фрагментов не пройдена");
            }
            var sessionId = _DetectionSubStream.GetSessionId();
            // The same hex session string is used twice: parsed for the reader (for example "1A"
            // becomes 26) and as text after the literal 0x in the command.
            var sessionIdNumber = Int32.Parse(sessionId, NumberStyles.HexNumber);

            var rtspTransiver = new HeaderReader(networkStream, sessionIdNumber);
            var curActualStartTime = start.ToLocalTime();

            const int queryFilesMaxCount = 64;
            int curFilesCount = 0;

            // Each reply is one page, and the next query starts at the end of the last file
            // received. For example, a full page of 64 whose last file ends at 10:30, with end at
            // 12:00, triggers a query from 10:30, while a page of 20 stops the loop. An empty
            // reply makes Last() throw.
            do
            {
                var beginTime = curActualStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                var commandString = string.Format(FileQueryFormat, beginTime, _conParams.ChannelNum - 1, endTime, sessionId);
                rtspTransiver.SendCommand(_CommandQueryFiles, commandString);
                var response = rtspTransiver.ReadAsciiResponse(_CommandQueryFilesResponse);
                var filesParsed = (ParseFileList(response));
                curActualStartTime = filesParsed.Last().EndTime.ToLocalTime();
                result.AddRange(filesParsed);
                curFilesCount = filesParsed.Count;
            }
            while (curActualStartTime < end.ToLocalTime() && curFilesCount == queryFilesMaxCount);

            return result;
            }
        }
        catch (ProtocolValidationException ex)
        {
            // A validation error whose message contains 119 ends the query without an error and
            // returns the pages already collected, which may be none.
            if (ex.Message.Contains("119")) { return result; }
            throw;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при получении фрагментов");
            throw;
        }
    }

    internal static List<ArchiveFileRecord> ParseFileList(string packetBody)
    {
        var result = new List<ArchiveFileRecord>();

        // Each match spans one record from its BeginTime through its FileName, so within a record
        // the fields must appear in that order.
        var matches = Pattern.Matches(packetBody);
        foreach (Match match in matches)
        {
            var fileName = match.Groups["FileName"].Value;

            var startTimeString = match.Groups["StartTime"].Value;
            var endTimeString = match.Groups["EndTime"].Value;
            DateTime startTime;
            DateTime endTime;
            // TryParse uses the current culture and yields unspecified-kind times, which
            // ToUniversalTime then treats as local.
            if (!(DateTime.TryParse(startTimeString, out startTime) && DateTime.TryParse(endTimeString, out endTime)))
            {
                throw new ParsingException($"Ошибка при парсинге архивного файла, дата некорректна: {startTimeString} | {endTimeString}");
            }

            var archFile = new ArchiveFileRecord(startTime.ToUniversalTime(), endTime.ToUniversalTime(), fileName, -1);
            result.Add(archFile);
        }
        return result;
    }

    private NetworkStream CreateFileQueryStream()
    {
        var tcpClient = SocketFactory.CreateClient(_conParams.IsNarrow, _conParams.IsIpv6Enabled);
        var ipString = ConnectionHelper.GetIpAddress(_conParams);
        var port = ConnectionHelper.GetNetworkPortFromAddress(_conParams, 80);
        var deviceUri = string.Format("http://{0}:{1}{2}",
            ipString, port, "/");
        var credential = ConnectionHelper.GetCredential(_conParams);
        var portFromStorage = _conParams.ExternalNetworkPortStorage[34567].IsExternallyDefined ?
        _conParams.ExternalNetworkPortStorage[34567].PortValue
        : MacroscopProtocol.GetDetectionPort(credential, deviceUri);
        tcpClient.Connect(ipString, portFromStorage);
        return tcpClient.GetStream();
    }

    private readonly NoviCAM_DetectionSubStream _DetectionSubStream;
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// The lookbehind and lookahead pairs capture only the quoted values. Lazy quantifiers keep
    /// each capture within one quoted string, and Singleline lets the gaps cross line breaks.
    /// </summary>
    private static readonly Regex Pattern = new Regex(@"(?<StartTime>(?<=BeginTime""\s*:\s*"").+?(?="")).*?(?<EndTime>(?<=EndTime""\s*:\s*"").+?(?="")).*?(?<FileName>(?<=FileName""\s*:\s*"").+?(?=""))", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
}
