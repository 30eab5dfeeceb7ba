/*
 * Serves authenticated "autovprs_export" requests by streaming archived plate-recognition events
 * for one channel as a JSON array over a chunked response. Execute validates the channel id and
 * time range, checks server state, channel existence and user access, and redirects when another
 * server owns the channel. Otherwise it writes "[", runs PlateEventStreamer with a callback that
 * writes each record through FormatRecord, and writes "]" from the completion callback. A demo
 * mode writes a fixed sample record every second instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using ConfigStorage.RequestProcessors.RawProcessors;
using PlateRecognizedEventExport = ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport;

/// <summary>
/// The attribute registers this type under the request name and requires authentication.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "autovprs_export", RequestProcessorType = typeof(PlateEventsExportProcessor))]
internal class PlateEventsExportProcessor : RawRequestProcessor
{
    private static readonly Guid
        FirstPlateModuleId = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"),
        SecondPlateModuleId = new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31");
        
    private readonly ArchiveSource _archiveSource;
    private readonly ServerStateSource _serverStateSource;
    private readonly IConfigServiceHost _configService;
    /// <summary>
    /// Tells FormatRecord to omit the leading comma. It is reset for each request before "[" is
    /// written and cleared after the first record.
    /// </summary>
    private volatile bool _isFirstRecord = true;
    
    public PlateEventsExportProcessor(IConfigServiceHost configService, ArchiveSource archiveSource, ServerStateSource serverStateSource)
    {
        _archiveSource = archiveSource;
        _serverStateSource = serverStateSource;
        _configService = configService;
    }

    protected override void PrepareResponse()
    {
        // Chunked transfer lets records go out as they are produced, without a known total length.
        GetResponse().SetSendChunked(true);
        GetResponse().AddHeader("Access-Control-Allow-Origin", "*");
        ApplyResponseSettings();
    }

    public override void Execute()
    {
        try
        {
            HttpLog.LogComment("AutoVprsExport", new string[0]);

            // The request body is not used. Only query parameters are read.
            GetRequest().GetInputStream().Close();

            if (!GetQueryParameters().ContainsKey("channelid")
                || !Guid.TryParse(GetQueryParameters()["channelid"], out var channelId))
            {
                WriteError("channelid option required");
                return;
            }

            if (!GetQueryParameters().ContainsKey("starttime"))
            {
                WriteError("Не задано поле starttime");
                return;
            }

            var startTimeText = GetQueryParameters()["starttime"];

            if (string.IsNullOrWhiteSpace(startTimeText))
            {
                WriteError("Не задано поле starttime (2)");
                return;
            }

            DateTime startTimeUtc;

            try
            {
                // DateTime.TryParse is tried first. If it fails, the fixed dash-separated pattern
                // is read as local time, and either result is then converted to UTC. A value
                // matching neither throws FormatException, which is reported as an invalid field.
                if (!DateTime.TryParse(startTimeText, out startTimeUtc))
                    startTimeUtc = DateTime.ParseExact(startTimeText, "yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

                startTimeUtc = startTimeUtc.ToUniversalTime();
            }
            catch (Exception)
            {
                WriteError("Некорректно задано поле startTime");
                return;
            }

            if (!GetQueryParameters().ContainsKey("finishtime"))
            {
                WriteError("Не задано поле finishtime");
                return;
            }

            var finishTimeText = GetQueryParameters()["finishtime"];

            if (string.IsNullOrWhiteSpace(finishTimeText))
            {
                WriteError("Не задано поле finishtime (2)");
                return;
            }

            DateTime finishTimeUtc;

            try
            {
                if (!DateTime.TryParse(finishTimeText, out finishTimeUtc))
                    finishTimeUtc = DateTime.ParseExact(finishTimeText, "yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

                finishTimeUtc = finishTimeUtc.ToUniversalTime();
            }
            catch (Exception)
            {
                WriteError("Некорректно задано поле finishtime");
                return;
            }

            // These checks run before anything is written, so WriteError can still send a clean
            // error response.
            if (_serverStateSource.GetState() != ServerStates.Started)
            {
                WriteError("Server state is not active");
                return;
            }

            var config = _configService.ConfigStorageService.GetConfig();
            var requiredChannelBindings = config.TryGetBindings(channelId);

            if (requiredChannelBindings == null)
            {
                WriteError(HttpStatusCode.OK, "Channel with specified ID does not exist");
                return;
            }

            if (IsPlateEventsArchiveForbiddenForUser(config.GetAuthorizedUser(GetAuthInfo()), requiredChannelBindings))
            {
                WriteError(
                    HttpStatusCode.OK, "User has no access to specified channel plate recognition archive events");
                return;
            }

            var demoMode = GetQueryParameters().ContainsKey("mode")
                           && string.Compare(GetQueryParameters()["mode"], "demo", StringComparison.InvariantCultureIgnoreCase) == 0
                ;

            GetResponse().SetContentEncoding(Encoding.UTF8);

            //Если номера обрабатываются не на текущем сервере
            if (IsOnOtherServer(requiredChannelBindings.ServerId))
            {
                var serverUrl = config.GetServerUrl(requiredChannelBindings.ServerId);
                var url = serverUrl + GetRequest().GetPathAndQuery();
                GetResponse().Redirect(url);
                return;
            }

            var writer = new StreamWriter(GetResponse().GetOutputStream(), Encoding.UTF8);
            // AutoFlush pushes each WriteLine to the chunked stream immediately, so a client sees
            // records as they are read.
            writer.AutoFlush = true;

            // This loop never exits normally. It ends only on a thread interrupt or abort, or on a
            // write failure.
            if (demoMode)
            {
                var testOne = true;

                while (true)
                {
                    var testResult = FormatRecord(new PlateRecognizedEventExport.AutoVPRSExportResult()
                    {
                        FirstName = "Вася",
                        LastName = "Pupkin",
                        PlateText = "а999ас159",
                        Direction = "In"
                    }, testOne);

                    writer.WriteLine(testResult);
                    testOne = false;
                    Thread.Sleep(1000);
                }
            }

            var eventsConfig = AnalystRegistry.GetCurrent();

            if (!eventsConfig.EventDescriptions.ContainsKey(PlateEventStreamer.PlateRecognizedEventId))
            {
                RequestLogger.LogWarning(this, "Не найдено событие распознавания автомобильного номера. Возможно на сервер не установлен модуль распознавания автономеров.");
                WriteError("Numberplate event not found");
                return;
            }

            // The flag lives on the processor instance, so it is reset here before each streamed
            // array.
            _isFirstRecord = true;

            writer.WriteLine("[");

            var streamer = new PlateEventStreamer(
                _archiveSource.GetEventsReader(),
                channelId,
                startTimeUtc,
                finishTimeUtc,
                200,
                (record) =>
                {
                    var json = FormatRecord(record, _isFirstRecord);
                    writer.WriteLine(json);
                    
                    _isFirstRecord = false;
                },
                () => { return false;},
                () => { return false; },
                () =>
                {
                    // Runs from the streamer's finally block, so the array is closed even after
                    // the streamer logs an error.
                    writer.WriteLine("]");
                });

            // Exceptions from the record callback are caught and logged inside Run. Failures
            // reaching the handlers below come from the earlier steps or from writing "]".
            streamer.Run();
        }
        catch (ThreadInterruptedException e)
        {
        }
        catch (ThreadAbortException e)
        {
        }
        catch (WebException e)
        {
            RequestLogger.LogError(this,e.Message);
        }
        catch (IOException e)
        {
            RequestLogger.LogError(this, e.Message);
        }
    }

    /// <summary>
    /// Returns true when the user's group forbids both plate modules. Otherwise the channel
    /// bindings decide whether the group may read the archive.
    /// </summary>
    private static bool IsPlateEventsArchiveForbiddenForUser(User user, ChannelBindings requiredChannelBindings)
    {
        var groupForbiddenModules = user.Group.ForbiddenAnaliticModules;

        if (!groupForbiddenModules.Contains(FirstPlateModuleId)
            || !groupForbiddenModules.Contains(SecondPlateModuleId))
        {
            return requiredChannelBindings.IsArchiveForbidden(user.Group);    
        }

        return true;
    }

    /// <summary>
    /// Builds one JSON object by hand. Every record after the first is prefixed with a comma and a
    /// blank line, so the records written between "[" and "]" form one array. The time is
    /// formatted, not escaped, and each text field goes through EscapeJson.
    /// </summary>
    private static string FormatRecord(PlateRecognizedEventExport.AutoVPRSExportResult result, bool isFirst)
    {
        var record = isFirst ? string.Empty : ",\r\n\r\n";

        record += "{" +
                $"\r\n\t\"TimeUtc\" : \"{result.TimeUtc.ToString(DateFormats.IsoUtc)}\"," +
                $"\r\n\t\"Numberplate\" : \"{EscapeJson(result.PlateText)}\"," +
                $"\r\n\t\"LastName\" : \"{EscapeJson(result.LastName)}\"," +
                $"\r\n\t\"FirstName\" : \"{EscapeJson(result.FirstName)}\"," +
                $"\r\n\t\"PatronymicName\" : \"{EscapeJson(result.Patronymic)}\"," +
                $"\r\n\t\"Group\" : \"{EscapeJson(result.Groups)}\"," +
                $"\r\n\t\"Direction\" : \"{EscapeJson(result.Direction)}\"" +
                "\r\n}";

        return record;
    }

    /// <summary>
    /// Returns an empty string for null or empty input, so a missing field is written as "".
    /// </summary>
    private static string EscapeJson(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var builder = new StringBuilder(value.Length);

        foreach (var c in value)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < 0x20 || c == '\u2028' || c == '\u2029')
                        builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else
                        builder.Append(c);
                    break;
            }
        }

        return builder.ToString();
    }
    
    /// <summary>
    /// Compares the id this server reads from its own config with the server that owns the channel.
    /// Any mismatch counts as another server.
    /// </summary>
    private bool IsOnOtherServer(Guid serverId)
    {
        return _configService.SingleServerConfigReader.TryGetServerId() != serverId;
    }
}
