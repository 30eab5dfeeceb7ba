/*
 * Lists the archive files recorded for one channel over its own short-lived, authenticated
 * connection. GetArchiveFiles connects, authenticates through the detection sub-stream and parses
 * the hex session id. It then sends OPFileQuery requests in pages, each page starting where the
 * previous page's last file ends. ParseFileList pulls the begin time, end time and file name out
 * of each reply and turns them into UTC ArchiveFile entries. The connection is closed whether the
 * listing succeeds or fails.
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

class NoviCAM_VideoArchiveListingStream
{
    /// <summary>
    /// Lookbehind and lookahead capture only the quoted values. The lazy gaps make each match take
    /// the nearest BeginTime, then EndTime, then FileName, in that order. Singleline lets the gaps
    /// cross line breaks.
    /// </summary>
    static readonly Regex FragmentFileNameRegex = new Regex(@"(?<StartTime>(?<=BeginTime""\s*:\s*"").+?(?="")).*?(?<EndTime>(?<=EndTime""\s*:\s*"").+?(?="")).*?(?<FileName>(?<=FileName""\s*:\s*"").+?(?=""))",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    /// <summary>
    /// Формат сообщения на выгрузку метаданных
    /// </summary>
    private const string COMMAND_FORMAT = @"{{ ""Name"": ""OPFileQuery"",""OPFileQuery"": {{""BeginTime"": ""{0}"",""Channel"": {1},""DriverTypeMask"": ""0x0000FFFF"",""EndTime"": ""{2}"",""Event"": ""*"",""StreamType"": ""0x00000000"",""Type"": ""h264""}},""SessionID"": ""0x{3}"" }}";

    private readonly NoviCAM_DetectionSubStream _authtentificationStream;

    private readonly ConnectionParameters _conParams;
    
    public NoviCAM_VideoArchiveListingStream(ConnectionParameters conParams)
    {
        _conParams = conParams;
        _authtentificationStream = new NoviCAM_DetectionSubStream(conParams, null);
    }

    public List<ArchiveFile> GetArchiveFiles(DateTime startTime, DateTime endTime)
    {
        var fragments = new List<ArchiveFile>();
        NetworkStream transport = null;

        try
        {
            // The end bound is sent as local time, in the same format the playback commands use.
            var end = endTime.ToLocalTime().ToString(ArchivePlaybackStream3.TimeFormat);

            transport = CreateUploadTransport();

            if (!_authtentificationStream.Authentificate(transport))
                throw new UnauthorizedAccessException("Аутентификация для получения фрагментов не пройдена");

            var sessionIdString = _authtentificationStream.GetSessionId();
            // The session id arrives as a hex string, for example "1A" for 26. A non-hex value
            // throws, and that error is logged and rethrown.
            var sessionId = int.Parse(sessionIdString, NumberStyles.HexNumber);

            var uploadTransport = new DeviceResponseReader(transport, sessionId);

            int count; // количество файлов, выгруженных за раз
            DateTime currentTime = startTime.ToLocalTime();

            do
            {
                string timeStr = currentTime.ToString("yyyy-MM-dd HH:mm:ss");
                // The configured channel number is 1-based and the query uses 0-based channels, so
                // channel 1 is sent as 0.
                string strCmd = string.Format(COMMAND_FORMAT, timeStr, _conParams.ChannelNum - 1, end, sessionIdString);

                uploadTransport.SendData(1440, strCmd);

                var info = uploadTransport.ReadAsciiResponse(1441);

                var subFragments = ParseFileList(info);

                // The next page starts at the end minute of the last file in this reply.
                currentTime = subFragments.Last().GetMinuteEnd().ToLocalTime();

                fragments.AddRange(subFragments);

                // A reply of exactly 64 files is taken as a full page, so another query follows.
                // For example, pages of 64 and then 10 files stop after the second query.
                count = subFragments.Count;

            } while (currentTime < endTime.ToLocalTime() && count == 64);
            

            return fragments;
        }
        catch (ProtocolValidationException ex)
        {
            // A validation error whose message contains "119" ends the listing with the files
            // gathered so far, which may be none.
            if (ex.Message.Contains("119"))
                return fragments;

            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is logged with a title and then rethrown unchanged.
            Logger.ExWTitle(ex, "Ошибка при получении фрагментов");
            throw;
        }
        finally
        {
            // The transport is null here if the connection was never established.
            transport?.Close();
        }
    }
    
    internal static List<ArchiveFile> ParseFileList(string response)
    {
        var result = new List<ArchiveFile>();

        var matches = FragmentFileNameRegex.Matches(response);

        foreach (Match match in matches)
        {
            var fileName = match.Groups["FileName"].Value;
            var minStart = match.Groups["StartTime"].Value;
            var minEnd = match.Groups["EndTime"].Value;

            // DateTime.TryParse uses the current culture. If either value fails to parse, a
            // ParsingException is thrown that shows both raw strings.
            if (!DateTime.TryParse(minStart, out DateTime start) || !DateTime.TryParse(minEnd, out DateTime end))
                throw new ParsingException("Ошибка при парсинге архивного файла, дата некорректна: " + minStart + " | " + minEnd);

            // The parsed times have no kind, so ToUniversalTime treats them as local time before
            // converting them.
            var minFragment = new ArchiveFile(start.ToUniversalTime(), end.ToUniversalTime(), fileName, -1);

            result.Add(minFragment);
        }

        return result;
    }

    #region Private Methods

    /// <summary>
    /// Connect to camera for upload
    /// </summary>
    /// <returns>Network stream of the connected tcp client</returns>
    NetworkStream CreateUploadTransport()
    {
        var uploadClient = SocketFactory.CreateClient(_conParams.IsNarrow, _conParams.IsIpv6Enabled);

        var ip = AddressResolver.GetIpAddress(_conParams);
        // The HTTP port, 80 by default, is used only to build the probe URL.
        var port = AddressResolver.GetNetworkPortFromAddress(_conParams, 80);
        var connString = $"http://{ip}:{port}{"/"}";
        var credential = AddressResolver.GetCredential(_conParams);
        // An externally defined port under this key takes priority. Otherwise the transport port
        // is obtained by probing the HTTP address with the credential.
        var transportPort = _conParams.ExternalNetworkPortStorage[34567].IsExternallyDefined
            ? _conParams.ExternalNetworkPortStorage[34567].PortValue
            : PortProbe.GetNetworkSettings(credential, connString);
        
        uploadClient.Connect(ip, transportPort);

        return uploadClient.GetStream();
    }
    #endregion
}
