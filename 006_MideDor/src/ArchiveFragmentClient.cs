using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

/// <summary>
/// Получение фрагментов видеопотоков, хранимых на видеорегистраторе.
/// </summary>
internal class ArchiveFragmentClient
{
	private const string DateTimeFormat = "yyyyMMddHHmmss";
	private readonly CgiWebClient _requestSender = new CgiWebClient();
	private readonly Regex _fragmentRegex = new Regex("(?<fragmentStartTime>\\d{14});(?<fragmetLength>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	private readonly ConnectionParameters _connectionParameters;

  public ArchiveFragmentClient(ConnectionParameters conParams)
  {
    _connectionParameters = conParams;
  }

  /// <summary>
  /// Получение фрагментов видеопотоков, хранимых на видеорегистраторе
  /// </summary>
  /// <param name="startTime"></param>
  /// <param name="endTime"></param>
  /// <returns></returns>
  public List<ArchiveFragment> QueryArchiveFragments(DateTime startTime, DateTime endTime)
	{
		// Requests to one device address are serialized, so this query does not overlap playback
		// registration or stop calls to the same recorder.
		using (new HashLock<string>(_connectionParameters.Address))
		{
			// ChannelNum counts from 1, but the recorder numbers channels from 0, so channel 1 is
			// sent as Channel=0.
			Int32 channel = _connectionParameters.ChannelNum - 1;
			// The recorder expects local time as yyyyMMddHHmmss; 15 April 2008 16:00:01 local
			// becomes 20080415160001.
			string start = startTime.ToLocalTime().ToString(DateTimeFormat);
			string end = endTime.ToLocalTime().ToString(DateTimeFormat);
			string query = string.Format("/datasearch/getpblist?starttime={0}&endtime={1}&Channel={2}", start, end, channel);
			string response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _connectionParameters, query);
			List<ArchiveFragment> fragments = ParseFragments(response);
			return fragments;
		}
	}

  /// <summary>
  /// Ответ сервера содержит последовательность фрагментов в формате
  /// [полное_имя_конечного_устройства];[абсолютное_время_начала_воспроизведения_или_записи];[длина_фрагмента_в_секундах].В качестве разделителей полей используются точка с запятой (0x3B).
  /// Формат записи времени – ГГГГММДДЧЧММСС.
  /// В одноплатных регситраторах с IP входами на которых нет SD карт или жесткого диска сервис
  /// вернет единственный фрагмент соответствующий длительности непрерывной работы модуля
  /// встроенного ПО IP входов.
  /// Пример:
  /// GET /datasearch/getpblist?starttime=20080415160001&endtime=20080415165959&Channel=0 'HTTP/1.0\r\n
  /// ''Authorization: Basic dXNlcjp1c2Vy\r\n '\r\n
  /// ------------------------------------
  /// 'HTTP/1.1 200 OK' 
  /// Content-Type: text/plain
  /// Connection: close
  /// Date: Sat, 07 Nov 2009 12:17:15 GMT

  /// 20080415160013;307
  /// 20080415160521;538
  /// 20080415161029;2210 
  /// 20080415163709;131
  /// 20080415163920;219
  /// 20080415164359;601
  /// 20080415165359;353
  /// 20080415165958;1 
  /// --------------------------------------  
  /// Ошибки возвращаются с кодом 400 (Bad Request) и невнимательно содержат описание ошибки.
  /// </summary>
  private List<ArchiveFragment> ParseFragments(String response)
	{
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();
		// Only "14 digits;length" pairs are taken, so headers and other text are skipped and an
		// error reply gives an empty list rather than an exception.
		MatchCollection matches = _fragmentRegex.Matches(response);
		foreach (Match m in matches)
		{
			if (m.Success)
			{
				ArchiveFragment fragment = CreateFragment(m);
				fragments.Add(fragment);
			}
		}
		return fragments;
	}

  /// <summary>
  /// Создает фрагмент из регулярного выражения, найденного в ответе сервера.
  /// </summary>
  /// <param name="m"></param>
  /// <returns></returns>
	private ArchiveFragment CreateFragment(Match m)
	{
		// Start times arrive in the recorder's local time and are turned into UTC to match the
		// rest of the archive code.
		DateTime start = DateTime.ParseExact(m.Groups["fragmentStartTime"].Value, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
		// A length too large for Int32 makes Parse throw, and the whole query fails.
		Int32 length = Int32.Parse(m.Groups["fragmetLength"].Value);
		// The end is start plus the length in seconds: 20080415160013;307 runs from 16:00:13 to
		// 16:05:20 local.
		DateTime end = start.AddSeconds((Double)length);
		return new ArchiveFragment(start, end);
	}
}
