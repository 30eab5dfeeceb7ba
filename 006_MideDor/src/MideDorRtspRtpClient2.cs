/*
 * Builds RTSP PLAY requests for archive playback and searches a PSIA device's recorded content.
 * RtspPlayRequest writes the PLAY text from the shared RtspSession2 state and picks no, Basic or
 * Digest authorization by AuthType. PsiaArchiveSearcher posts CMSearchDescription XML to the
 * content search path one page at a time and turns each searchMatchItem into an ArchiveFragment.
 * It also converts times between the caller's DateTime values and the device clock. Whether the
 * device clock is local or UTC is decided once, from the firmware version on the device-info path,
 * and both time parsing and time formatting reuse that answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Sends PLAY on an existing session: the URL, session id, CSeq counter and digest challenge all
/// come from RtspSession2, so the session must already hold them.
/// </summary>
public class RtspPlayRequest : RtspRequestBase
{
	/// <summary>
	/// Both values go into the headers verbatim: scale as the Scale value and range as the open
	/// start of a clock range.
	/// </summary>
	private readonly string scale;
	private readonly string range;

	public RtspPlayRequest(string scale, string range, ArchiveRequestParameters parameters, ITcpClientFactory tcpClientFactory)
		: base(parameters, tcpClientFactory)
	{
		this.scale = scale;
		this.range = range;
	}

	/// <summary>
	/// CSeq is post-incremented in each branch, so every call uses the current number and advances
	/// the shared counter; building the text twice spends two sequence numbers.
	/// </summary>
	protected override string BuildRequestText()
	{
		var message = String.Empty;
		if (AuthType == AuthenticationType.NoAuth)
		{
			// В случае HTTP аутентификации получается, что
			// клиент посылает заголовок Basic в первом запросе
			// а сервер отвечает, что данные не полные, требует
			// Digest и в 3м запросе происходит запрос с Digest...
			//
			// Поэтому сделано так - 1й раз посылаем запрос без заголовка,
			// если сервер отказывает - Authorization: Basic и потом
			// отказ - Authorization: Digest ...

			message = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n" +
				String.Format("Range: clock={0}-\r\n", range) +
				String.Format("Scale: {0}\r\n\r\n", scale),
				RtspSession2.Url, RtspSession2.CSeq++, ClientInfo.UserAgent, RtspSession2.SessionId);
		}
		else
		{
			// Stays empty when AuthType matches none of the three cases below, and the
			// Authorization header is then sent with no value.
			string strAuthorization = String.Empty;
			if (AuthType == AuthenticationType.AuthBasic)
			{
				strAuthorization = "Basic " +
					AuthHeaderBuilder.Basic(Login, Password);
			}
			else if (AuthType == AuthenticationType.AuthDigest)
			{
				strAuthorization = "Digest " + AuthHeaderBuilder.Digest(Login, Password,
					RtspSession2.Digest.Realm, RtspSession2.Digest.Nonce, "PLAY", RtspSession2.Digest.Uri, RtspSession2.Digest.Opaque);
			}
			else if (AuthType == AuthenticationType.AuthDigestTracedAuth)
			{
				// The nonce count is raised before use on every call, so successive requests under
				// the same nonce carry increasing nc values, as digest with qop requires.
				strAuthorization = "Digest " + AuthHeaderBuilder.Digest(Login, Password,
					RtspSession2.Digest.Realm, RtspSession2.Digest.Nonce, ++RtspSession2.Digest.NonceCount, RtspSession2.Digest.Cnonce, RtspSession2.Digest.Qop, "PLAY", RtspSession2.Digest.Uri, RtspSession2.Digest.Opaque);
			}

			// Same headers as the unauthenticated form, with Authorization placed between
			// User-Agent and Session.
			message = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n" +
				String.Format("Range: clock={0}-\r\n", range) +
				String.Format("Scale: {0}\r\n\r\n", scale),
				RtspSession2.Url, RtspSession2.CSeq++, ClientInfo.UserAgent, strAuthorization, RtspSession2.SessionId);
		}

		return message;
	}
}

/// <summary>
/// Lists the recorded fragments of one track; the track id and connection are fixed at
/// construction.
/// </summary>
public class PsiaArchiveSearcher
{
	private const string DeviceInfoPath = "/PSIA/System/deviceInfo";
	private readonly string trackId;
	private readonly ConnectionParameters _conParams;
	/// <summary>
	/// Computed on first use by ParseDate or GetStrTimeRepresentation and at most once even across
	/// threads, so the firmware query runs once per searcher.
	/// </summary>
	private readonly Lazy<bool> _needUseLocalTimeZoneConverting;
	private readonly CameraWebClient _searchClient = new CameraWebClient(false);
	private readonly Version _minFwVersionForII = new Version("5.4");

	public PsiaArchiveSearcher(ConnectionParameters conParams, string trackId)
	{
		_conParams = conParams;
		this.trackId = trackId;
		_needUseLocalTimeZoneConverting = new Lazy<bool>(IsApplicationUseLocalDateTime, LazyThreadSafetyMode.ExecutionAndPublication);
	}

	/// <summary>
	/// Firmware below this version gets local-time handling, so 5.3 does and 5.4 does not under the
	/// default; derived searchers can move the threshold.
	/// </summary>
	protected virtual Version RequiredFirmwareVersion
	{
		get { return _minFwVersionForII; }
	}

	/// <summary>
	/// Derived searchers can override the element name that carries the paging offset.
	/// </summary>
	protected virtual string SearchPositionTag
	{
		get { return "searchResultPosition"; }
	}

	protected virtual string MaxResultsTag
	{
		get
		{
			return "maxSearchMatchResults";
		}
	}


	/// <summary>
	/// Repeats the search until ParseXDocument reports completion. An empty or null reply, or a page
	/// without items, ends the search.
	/// </summary>
	public virtual List<ArchiveFragment> DownloadArchiveList(DateTime from, DateTime till, XElement additionalTag = null)
	{
		var result = new List<ArchiveFragment>();

		var searchResultPosition = 0;
		// One search id is reused for every page request made by this call.
		var searchID = Guid.NewGuid();

		// Может быть больше 1 запроса если серверу понадобилось больше 1 ответа
		// для полной передачи списка фрагментов
		while (true)
		{
			var descriptionStrg = GenerateDescription(trackId, searchResultPosition, from, till, searchID, additionalTag);

			var url = new PsiaRequest(_conParams, "/PSIA/ContentMgmt/search");
			var message = new RequestBody(descriptionStrg, Encoding.UTF8);

			var req = WebRequestFactory.GetWebRequest(url);
			string xmlResponce = _searchClient.Execute(req, message, null, null);

			if (!String.IsNullOrEmpty(xmlResponce))
			{
				var doc = XDocument.Parse(xmlResponce);

				// Помещаем полученные фрагменты, в список всех фрагментов
				List<ArchiveFragment> responceFragments;
				// Throws ParsingException on a document without a root before the item count below
				// reads doc.Root.
				var isDownloadingCompleted = ParseXDocument(doc, out responceFragments);

				// Fragments accumulate in page order, and the fragments of the final page are kept
				// too.
				result = Enumerable.Concat(result, responceFragments).ToList();

				if (isDownloadingCompleted)
					break;

				// The next page starts after the items already received: position 0, then 40 after
				// a first page of 40 items, counting items skipped for missing times; a page without
				// items ends the search.
				int received = doc.Descendants(doc.Root.GetDefaultNamespace() + "searchMatchItem").Count();
				if (received == 0)
					break;
				searchResultPosition = searchResultPosition + received;
			}
			else
				break;
		}

		return result;
	}

	/// <summary>
	/// Returns true when the search is finished: only a responseStatusStrg of MORE asks for another
	/// page, and a missing status element or any other value, the listed error codes included, ends
	/// it. Items lacking startTime or endTime are left out of fragments.
	/// </summary>
	private bool ParseXDocument(XDocument doc, out List<ArchiveFragment> fragments)
	{
		fragments = new List<ArchiveFragment>();

		if (doc.Root == null)
			throw new ParsingException("Ошибка при чтении xml");

		var ns = doc.Root.GetDefaultNamespace();
		var elems = doc.Descendants(ns + "searchMatchItem");

		foreach (var elem in elems)
		{
			var beginTimeElem = elem.Descendants(ns + "startTime").FirstOrDefault();
			var endTimeElem = elem.Descendants(ns + "endTime").FirstOrDefault();

			if (beginTimeElem != null && endTimeElem != null)
			{
				fragments.Add(new ArchiveFragment(ParseDate(beginTimeElem.Value), ParseDate(endTimeElem.Value)));
			}
		}

		var responseStatusStrgElem = doc.Descendants(ns + "responseStatusStrg").FirstOrDefault();

		if (responseStatusStrgElem == null)
			return true;

		var responseStatusStrg = responseStatusStrgElem.Value;

		switch (responseStatusStrg)
		{
			case "MORE":
				return false;
			case "OK":
			case "FAILED":
			case "NO MATCHES":
			case "PARAM ERROR":
			case "INVALID TIME":
			case "INVALID SRC ID":
			case "INVALID TRACK ID":
			case "TIMEOUT":
				return true;
			default:
				return true;
		}
	}

	/// <summary>
	/// Builds the request body from the track, the time span formatted by GetStrTimeRepresentation
	/// and the paging offset.
	/// </summary>
	private string GenerateDescription(string trackID, int searchResultPosition, DateTime from, DateTime till, Guid searchID, XElement additionalTag = null)
	{
		var doc = new XDocument(
			new XElement("CMSearchDescription",
				new XElement("searchID", searchID),
				new XElement("trackList",
					new XElement("trackID", trackID)
				),
				new XElement("timeSpanList",
					new XElement("timeSpan",
						new XElement("startTime", GetStrTimeRepresentation(from)),
						new XElement("endTime", GetStrTimeRepresentation(till))
						)
					),
				new XElement(SearchPositionTag, searchResultPosition)
				)
			);

		// Only the children of additionalTag are appended to CMSearchDescription, not the tag
		// itself, so one wrapper element can carry several extra parameters.
		if (additionalTag != null)
			doc.Element("CMSearchDescription").Add(additionalTag.Elements().Select(param => param));

		return XmlFormatter.Serialize(doc);
	}

	private DateTime ParseDate(string date)
	{
		// Удаляем Z из конца строки, иначе текст не будет прочитан как локальное время!
		var s1 = date.Replace("Z", String.Empty);

		// Example: device text 10:00:00Z becomes 10:00:00; read as local on a UTC+3 machine it
		// yields 07:00 UTC, read as universal it stays 10:00 UTC.
		var styles = _needUseLocalTimeZoneConverting.Value ? DateTimeStyles.AssumeLocal : DateTimeStyles.AssumeUniversal;

		return DateTime.Parse(s1, DateTimeFormatInfo.InvariantInfo, styles).ToUniversalTime();
	}

	/// <summary>
	/// Any failure to read or parse the version is logged and counted as newer firmware, so times
	/// are then handled as UTC.
	/// </summary>
	private bool IsApplicationUseLocalDateTime()
	{
		try
		{
			var ver = GetCameraFwVersion();
			if (ver < RequiredFirmwareVersion)
				return true;
		}
		catch (Exception e)
		{
			ErrorLogger.Write(e, "Cannot get firmware version of camera");
		}

		return false;
	}

	private Version GetCameraFwVersion()
	{
		var xmlDoc = HttpRequester.ExecuteGetRequest(_deviceInfoClient, _conParams, DeviceInfoPath);
		// Takes the text after <firmwareVersion>, optional whitespace and a V, up to the closing
		// tag; with no match the Version constructor throws, which IsApplicationUseLocalDateTime
		// catches.
		var strVerNum = _searchVersion.Match(xmlDoc).Value;
		var ver = new Version(strVerNum);
		return ver;
	}

	private string GetStrTimeRepresentation(DateTime dateTime)
	{
		// Sends local clock time on firmware that reads times as local, UTC otherwise, followed by a
		// literal Z that ParseDate strips.
		var localTime = _needUseLocalTimeZoneConverting.Value ? dateTime.ToLocalTime() : dateTime.ToUniversalTime();
		return String.Format("{0:yyyy-MM-ddTHH:mm:ssZ}", localTime);
	}

	/// <summary>
	/// Static, so all searchers share one client for device-info requests.
	/// </summary>
	private static readonly CameraWebClient _deviceInfoClient = new CameraWebClient(false);
	private static readonly Regex _searchVersion = new Regex("(?<=(<firmwareVersion>\\s?V)).+(?=(</firmwareVersion>))");
}
