/*
 * Streams automatic plate-recognition events from the archive as a JSON array over a chunked HTTP
 * response, for one channel and a time range. SendResponse validates the query parameters and
 * checks that the server is active and that the plate event type is known. It then runs an
 * AutoVprsExportTask whose callbacks write each record through GetStringLineResult and close the
 * array with GetEndLineResult. The firstline field is shared between those callbacks, so only the
 * first record opens the array. In demo mode a fixed sample record is written once per second and
 * the archive is not queried.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Analysis.AutoVPRSCommon;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "autovprs_export", RequestProcessorType = typeof(AutoVprsExportProcessor))]
class AutoVprsExportProcessor : RequestProcessorBase
{
    /// <summary>
    /// Set before the export starts and cleared by the record callback after its first write; the
    /// end callback reads it to tell whether an opening bracket was ever written.
    /// </summary>
    volatile bool firstline = true;

    protected override void ConfigureResponse()
    {
        // Chunked encoding lets records go out as they are produced without knowing the total
        // length; the headers below ask clients and proxies not to cache the stream.
        HttpResponse.SendChunked = true; //Отвечаем только по чанкам

        HttpResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
        HttpResponse.AddHeader("Pragma", "no-cache");
        HttpResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
    }

    public override void SendResponse()
    {
        try
        {
            // The request body is never read, so the input stream is closed before any response is
            // produced.
            requestReader.InputStream.Close();

            // A URL without '?' has no query parameters at all, so it is rejected before any
            // parameter lookup.
            if (requestReader.RawUrl.IndexOf('?') == -1)
            {
                WriteResponse("Input parameters required");
                return;
            }

            var uname = parametersReader["login"];
            var passwd = "";
            if (parametersReader.ContainsKey("password"))
                passwd = parametersReader["password"];

            Guid cid;
            // A missing channelid and one that is not a valid GUID get the same reply.
            if (!parametersReader.ContainsKey("channelid") || !Guid.TryParse(parametersReader["channelid"], out cid))
            {
                WriteResponse("channelid option required");
                return;
            }


            if (!parametersReader.ContainsKey("starttime"))
            {
                WriteResponse("Не задано поле starttime");
                return;
            }
            string starttimestring = parametersReader["starttime"];
            if (string.IsNullOrWhiteSpace(starttimestring))
            {
                WriteResponse("Не задано поле starttime (2)");
                return;
            }
            DateTime starttime;
            try
            {
                // The value is first tried with the general DateTime parser and, if that fails,
                // with the fixed pattern yyyy-MM-dd-HH-mm-ss-fff read as local time; ParseExact
                // throws on a mismatch, which the catch turns into an error reply, and either way
                // the result is converted to UTC.
                if (!DateTime.TryParse(starttimestring, out starttime))
                {
                    starttime = DateTime.ParseExact(starttimestring, "yyyy-MM-dd-HH-mm-ss-fff", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                }

                starttime = starttime.ToUniversalTime();
            }
            catch (Exception)
            {
                WriteResponse("Некорректно задано поле startTime");
                return;
            }

            if (!parametersReader.ContainsKey("finishtime"))
            {
                WriteResponse("Не задано поле finishtime");
                return;
            }
            string finishtimestring = parametersReader["finishtime"];
            if (string.IsNullOrWhiteSpace(finishtimestring))
            {
                WriteResponse("Не задано поле finishtime (2)");
                return;
            }

            DateTime finishtime;
            try
            {
                // Parsed with the same two-step rule as starttime and likewise converted to UTC.
                if (!DateTime.TryParse(finishtimestring, out finishtime))
                {
                    finishtime = DateTime.ParseExact(finishtimestring, "yyyy-MM-dd-HH-mm-ss-fff", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                }

                finishtime = finishtime.ToUniversalTime();
            }
            catch (Exception)
            {
                WriteResponse("Некорректно задано поле finishtime");
                return;
            }


            // This check comes after all parameters are validated, so parameter errors are
            // reported even when the server is not active.
            if (GatewayLocatorFactory.GetServerState() != ServerStates.Active)
            {
                WriteResponse("Server state is not active");
                return;
            }



            // Demo mode is chosen by mode=demo, compared case-insensitively; any other value, or
            // none, runs the real export.
            bool debug = parametersReader.ContainsKey("mode") &&
                        string.Compare(parametersReader["mode"], "demo", StringComparison.InvariantCultureIgnoreCase) == 0;


            HttpResponse.ContentEncoding = System.Text.Encoding.UTF8;
            // AutoFlush makes every WriteLine reach the response stream at once, so each record is
            // sent as soon as it is written.
            var writer = new StreamWriter(HttpResponse.OutputStream, System.Text.Encoding.UTF8) { AutoFlush = true };

            if (debug)
            {
                bool demoFirstLine = true;
                // This loop has no exit of its own; it ends only when a write or the sleep throws,
                // for example an IOException or ThreadInterruptedException, and those are caught
                // below.
                while (true)
                {
                    var demoLine = GetStringLineResult(new AutoVPRSExportResult
                        {
                            FirstName = "Вася",
                            LastName = "Pupkin",
                            PlateText = "а999ас159",
                            Direction = "In"
                        }, demoFirstLine);
                    writer.WriteLine(demoLine);
                    demoFirstLine = false;
                    Thread.Sleep(1000);
                }
            }

            // The plate-number event type must be registered with the event converter, otherwise
            // the export cannot run and the problem is logged as well as reported to the client.
            if (!DeviceTypeCatalog.GetEventConverter().EventDescriptions.ContainsKey(AutoVprsExportTask.PlateNumberEventType))
            {
                ErrorReporter.LogError(this, "Не найдено событие распознавания автомобильного номера. Возможно на сервер не установлен модуль распознавания автономеров.");

                WriteResponse("Numberplate event not found");
                return;
            }

            // Reset here so that the first archive record opens the array.
            firstline = true;

            // The task gets the archive reader, the channel, the UTC range and the number 200; the
            // first callback receives each result, and the last callback writes the closing
            // bracket.
            new AutoVprsExportTask(ServerContext.GetArchiveEventsReader(),
                                    cid,
                                    starttime,
                                    finishtime,
                                    200,
                              (dataResult) => 
                              {
                                  var line = GetStringLineResult(dataResult, firstline);
                                  writer.WriteLine(line);
                                  firstline = false;
                              }, () => false, () => false,
                              () =>
                              {
                                  // If no record was written, nothing is emitted, so an export
                                  // with no results produces an empty body rather than [].
                                  if (!firstline)
                                  {
                                      var line = GetEndLineResult();
                                      writer.WriteLine(line);
                                  }
                              }).ExportData();

        }
        catch (System.Threading.ThreadInterruptedException)
        {

        }
        catch (System.Threading.ThreadAbortException)
        {

        }
        catch (System.Net.WebException ex)
        {
            // Network and stream errors during the export are logged as failures and not rethrown;
            // thread interruption and abort are swallowed without logging.
            ErrorReporter.LogFailure(this, ex.Message);
        }
        catch (System.IO.IOException ex)
        {
            ErrorReporter.LogFailure(this, ex.Message);
        }
    }

    /// <summary>
    /// The first record is prefixed with "[" and later ones with a comma, so together they build a
    /// JSON array. Values are escaped for JSON strings.
    /// </summary>
    private static string GetStringLineResult(AutoVPRSExportResult dataResult, bool firstLine)
    {
        // Placeholders are out of order: {6} is the array prefix, {5} the UTC time formatted with
        // CommonConstant.DateTimeFormatTails and {7} the direction, while doubled braces give
        // literal braces. The first record starts with [ and a line break, each later one with a
        // comma and a blank line, so records A and B plus the end line give [A,B].
        string lineContent = string.Format("{6}{{\r\n" +
"\t\"TimeUtc\" : \"{5}\",\r\n" +
"\t\"Numberplate\" : \"{0}\",\r\n" +
"\t\"LastName\" : \"{1}\",\r\n" +
"\t\"FirstName\" : \"{2}\",\r\n" +
"\t\"PatronymicName\" : \"{3}\",\r\n" +
"\t\"Group\" : \"{4}\",\r\n" +
"\t\"Direction\" : \"{7}\"\r\n" +
"}}",
EscapeJson(dataResult.PlateText),
EscapeJson(dataResult.LastName),
EscapeJson(dataResult.FirstName), 
EscapeJson(dataResult.Patronymic),
EscapeJson(dataResult.Groups),
dataResult.TimeUtc.ToString(CommonConstant.DateTimeFormatTails),
firstLine?"[\r\n":",\r\n\r\n",
EscapeJson(dataResult.Direction))
         ;
        return lineContent;
    }

    /// <summary>
    /// Backslashes and quotes are escaped and control characters written as \u escapes, so a
    /// value cannot break the JSON string it is placed in.
    /// </summary>
    private static string EscapeJson(object value)
    {
        // Convert.ToString with the invariant culture turns a null value into an empty string and
        // formats non-string values independently of the server culture.
        var s = Convert.ToString(value, CultureInfo.InvariantCulture);
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (var c in s)
        {
            if (c == '"' || c == '\\')
                sb.Append('\\').Append(c);
            else if (c < ' ')
                sb.AppendFormat("\\u{0:x4}", (int)c);
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Closes the array that the first record's prefix opened.
    /// </summary>
    private static string GetEndLineResult()
    {
        return "]";
    }
}
