/*
 * Streams number-plate recognition results for one channel and time range to an authenticated HTTP
 * client as a JSON array. Process validates the query, checks that the server is active, and
 * redirects when the channel is bound to another server. Otherwise it starts a recognition export
 * task whose callbacks write each result through a UTF-8 writer as it arrives. The shared
 * _firstWasSet flag decides whether a record opens the array or follows a comma, and whether the
 * closing bracket is written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.AutoVPRSCommon;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestProcessorType = typeof(AutoVprsExportProcessor), RequestName = "autovprs_export", NeedAuth = true)]
internal class AutoVprsExportProcessor : RawRequestProcessorBase
{
	readonly IConfigServiceHost _serverProvidingService;
	readonly ArchiveSearchProvider _archiveController;
	readonly ServerStateReader _serverStateReader;
	public AutoVprsExportProcessor(IConfigServiceHost serverProvidingService, ArchiveSearchProvider archiveController, ServerStateReader serverStateReader)
	{
		_archiveController = archiveController;
		_serverStateReader = serverStateReader;
		_serverProvidingService = serverProvidingService;
	}

	/// <summary>
	/// Chunked transfer lets records go out while the export is still running, without a declared
	/// length; the headers stop clients and proxies from caching the stream.
	/// </summary>
	protected override void SetNoCacheHeaders()
	{
		Response.SendChunked = true;
		Response.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
		Response.AddHeader("Pragma", "no-cache");
		Response.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
	}


	/// <summary>
	/// True until a record is written for the current export; it is reset before each export and
	/// changed from inside the task's callbacks.
	/// </summary>
	private volatile bool _firstWasSet = true;

	/// <summary>
	/// The prefix is the array opener for the first record and a comma plus a blank line otherwise,
	/// so consecutive records followed by CloseCurrentJson form one array. Text fields are escaped;
	/// the time is formatted with the export time format.
	/// </summary>
	static string ConvertToJson(AutoVPRSExportResult result, bool isFirst)
	{
		return string.Format("{6}{{\r\n\t\"TimeUtc\" : \"{5}\",\r\n\t\"Numberplate\" : \"{0}\",\r\n\t\"LastName\" : \"{1}\",\r\n\t\"FirstName\" : \"{2}\",\r\n\t\"PatronymicName\" : \"{3}\",\r\n\t\"Group\" : \"{4}\",\r\n\t\"Direction\" : \"{7}\"\r\n}}", EscapeJson(result.PlateText), EscapeJson(result.LastName), EscapeJson(result.FirstName), EscapeJson(result.Patronymic), EscapeJson(result.Groups), result.TimeUtc.ToString(TimeFormats.ExportResultTimeFormat), isFirst ? "[\r\n" : ",\r\n\r\n", EscapeJson(result.Direction));
	}

	private static string EscapeJson(object value)
	{
		var s = Convert.ToString(value, CultureInfo.InvariantCulture);
		var sb = new StringBuilder(s.Length);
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

	static string CloseCurrentJson()
	{
		return "]";
	}

	public override void Process()
	{
		// Interrupts and aborts end the request silently, web and I/O errors are logged, and any
		// other exception propagates to the caller.
		try
		{
            this.Request.InputStream.Close();
			// сначала проверим наличие параметров
			if (Request.RawUrl.IndexOf('?') == -1)
			{
				WriteResponse("Input parameters required");
				return;
			}

			var parameters = QueryParameters;

			// получение логина пользователя
			var login = parameters["login"];

			// получение пароля (то же не обязательно)
			var password = parameters.ContainsKey("password") ? parameters["password"] : null;

			// вытаскиваем канал
			var channelId = new Guid();
			if (!parameters.ContainsKey("channelid") || !Guid.TryParse(parameters["channelid"], out channelId))
			{
				WriteResponse("channelid option required");
				return;
			}

			if (!parameters.ContainsKey("starttime"))
			{
				WriteResponse("Не задано поле starttime");
				return;
			}
			var startString = parameters["starttime"];
			if (string.IsNullOrWhiteSpace(startString))
			{
				WriteResponse("Не задано поле starttime (2)");
				return;
			}

			DateTime startTime;
			try
			{
				// First tries DateTime.TryParse under the current culture, then the
				// hyphen-separated year-month-day-hour-minute-second-millisecond form read as
				// local time; ParseExact throws on anything else, and the catch turns that into an
				// error reply. Either way the result is converted to UTC.
				if (!DateTime.TryParse(startString, out startTime))
					startTime = DateTime.ParseExact(startString, "yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
				startTime = startTime.ToUniversalTime();
			}
			catch (Exception)
			{
				WriteResponse("Некорректно задано поле startTime");
				return;
			}

			if (!parameters.ContainsKey("finishtime"))
			{
				WriteResponse("Не задано поле finishtime");
				return;
			}
			var finishString = parameters["finishtime"];
			if (string.IsNullOrWhiteSpace(finishString))
			{
				WriteResponse("Не задано поле finishtime (2)");
				return;
			}

			DateTime finishTime;
			try
			{
				if (!DateTime.TryParse(finishString, out finishTime))
					finishTime = DateTime.ParseExact(finishString, "yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
				finishTime = finishTime.ToUniversalTime();
			}
			catch (Exception)
			{
				WriteResponse("Некорректно задано поле finishtime");
				return;
			}

			// This runs before the redirect, so an inactive server refuses the request even for
			// channels bound to another server.
			if (_serverStateReader.GetState() != ServerStates.Active)
			{
				WriteResponse("Server state is not active");
				return;
			}

			bool debugMode = parameters.ContainsKey("mode") && string.Compare(parameters["mode"], "demo", StringComparison.InvariantCultureIgnoreCase) == 0;

			Response.ContentEncoding = Encoding.UTF8;

			string redirectServerUrl;
			if (TryGetServerUrlIfNotSelfServer(channelId, out redirectServerUrl))
			{
				var fullUrl = redirectServerUrl + Request.RawUrl;
				Response.Redirect(fullUrl);
				return;
			}

			var writer = new StreamWriter(Response.OutputStream, Encoding.UTF8) { AutoFlush = true };

			if (debugMode)
			{
				// Demo mode writes a fixed sample record every second with no exit condition; only
				// an exception leaves the loop, and the catches at the end of Process deal with
				// it.
				bool isFirstRecord = true;
				for (; ; )
				{
					string debugZapis = ConvertToJson(new AutoVPRSExportResult { FirstName = "Вася", LastName = "Pupkin", PlateText = "а999ас159", Direction = "In" }, isFirstRecord);
					writer.WriteLine(debugZapis);
					isFirstRecord = false;
					Thread.Sleep(1000);
				}
			}


			if (!ServerInfoProvider.GetEventManager().EventDescriptions.ContainsKey(NumberplateRecognitionTask.AutoNumRecognizedEventId))
			{
				RequestLogger.LogWarning(this, "Не найдено событие распознавания автомобильного номера. Возможно на сервер не установлен модуль распознавания автономеров.");
				WriteResponse("Numberplate event not found");
				return;
			}
			else
			{
				this._firstWasSet = true;

				new NumberplateRecognitionTask(
					_archiveController.GetRootVectorArchiveSearcher(),
					channelId,
					startTime,
					finishTime,
					200,
					arg =>
					{
						string json = ConvertToJson(arg, _firstWasSet);
						writer.WriteLine(json);
						_firstWasSet = false;
					},
					() => false,
					() => false,
					() =>
					{
						// The array is closed only if at least one record was written; with no
						// results the response body stays empty.
						if (!_firstWasSet)
						{
							string end = CloseCurrentJson();
							writer.WriteLine(end);
						}
					}).PostAnalysisExportResultsRequestToArchiveSearcher();
			}
		}
		catch (ThreadInterruptedException) { }
		catch (ThreadAbortException) { }
		catch (WebException webException) { RequestLogger.LogError(this, webException.Message); }
		catch (IOException ioe) { RequestLogger.LogError(this, ioe.Message); }
	}

	/// <summary>
	/// Returns true, with the bound server's URL in url, only when the channel's server id differs
	/// from this server's id. A channel or server missing from the configuration makes First throw;
	/// that is logged and false is returned, so the request is served locally.
	/// </summary>
	bool TryGetServerUrlIfNotSelfServer(Guid channelId, out string url)
	{
		url = "";
		try
		{
			var commonConfig = _serverProvidingService.ConfigReader.GetConfig();
			var serverBindings = commonConfig.ChannelsBindings.First(pair => pair.Key == channelId).Value;
			var otherServerId = serverBindings.ServerId;
			var selfServerId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
			var otherServer = commonConfig.Servers.First(server => server.Id == otherServerId);
			url = otherServer.GetServerUrl();
			return otherServerId != selfServerId;
		}
		catch (Exception ex)
		{
			RequestLogger.LogWarning(this, string.Format("Ошибка при получении URL сервера для перенаправления запроса: {0}", ex.Message));
			return false;
		}
	}
}
