/*
 * Two classes talk to a video recorder for archive playback. RtspPlayRequest turns a start time
 * and playback speed into the text of an RTSP PLAY request. It adds an Authorization header chosen
 * by the session's authentication type, and takes the session data and the CSeq counter from its
 * base connection. PsiaArchiveSearch pages through the PSIA content-management search over HTTP
 * and collects recorded fragments of one track. Its FormatTime and ParseTime convert between UTC
 * and the camera's clock. The first call to either one fetches the firmware version and time zone,
 * then keeps them for the life of the instance.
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
using Basic;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Реализация видео потока воспроизведения записи
/// с видеорегистратора
/// </summary>
public class RtspPlayRequest :
        RtspConnectionBase
    {
        #region Constructors and Destructors
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="scale">Скорость воспроизведения</param>
        /// <param name="startTime">Начальное время воспроизведения</param>
        /// <param name="conParams">Параметры подключения</param>
        /// <param name="clientFactory">Фабрика соединений</param>
        public RtspPlayRequest(
            string scale,
            string startTime,
            StreamRequest conParams,
            Gardalor.ITcpClientFactory clientFactory)
            : base(conParams, clientFactory)
        {
            // Сохранение параметров
            _scale = scale;
            // Both strings are stored without any checks and are inserted as they are into the
            // Range and Scale headers of every PLAY request this object builds.
            _startTime = startTime;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Возвращает строку для запроса Play по протоколу RTSP
        /// </summary>
        protected override string BuildPlayRequest()
        {
            // Every branch below assigns this, so the empty value is never returned.
            String playReq = String.Empty;
            // Заполнение значений запроса PLAY
            if (_2CqaLHkhIADeRyi40IsbZZVUlKb == Rtsp.AuthenticationType.NONE)
            {
                // The CSeq argument uses a postfix increment: if the counter is 4, this request
                // carries CSeq: 4 and the counter is left at 5 for the next request. The Range
                // value ends with a dash and no end time, so playback runs on from _startTime. The
                // final blank line ends the request headers.
                playReq = String.Format("PLAY {0} RTSP/1.0\r\n" +
                    "CSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n" +
                    String.Format("Range: clock={0}-\r\n", _startTime) +
                    String.Format("Scale: {0}\r\n\r\n", _scale),
                    RtspSessionInfo._YfFJ2e0QFmtnbJP8e8DBiHzLBvE,
                    RtspSessionInfo._IFFp6oz9eooonpDhbrpiGtEYRuj++,
                    ClientInfo._QbqSkw5iWWXP5LfYRYTWspBceye,
                    RtspSessionInfo._FHIaAZoqBadHXiJupUx4BESPZRI);
            }
            else
            {
                // An authentication type other than the three handled below leaves this empty, and
                // the Authorization header is then sent with no value.
                String authorization = "";
                // Basic uses only the two credential fields from the base class. The digest
                // branches also pass the session's digest data and the method name "PLAY". The
                // session variant pre-increments one field of that data, so the new value is both
                // sent and kept for the next request.
                if (_2CqaLHkhIADeRyi40IsbZZVUlKb == Rtsp.AuthenticationType.BASIC)
                {
                // Заполняем строку базовой аутентификации
                authorization = "Basic " +
                    AuthHeaderBuilder._3l1joEDTdLE2mnh7Fg99C5GRRoE(
                    _w14oh0YcO4u1conzD1aGJcfE9Hh, _eRT6qOv9AytqRxIq02BQLLnaM9d);
                }
                else if (_2CqaLHkhIADeRyi40IsbZZVUlKb == Rtsp.AuthenticationType.DIGEST)
                {
                    // Заполняем строку дайджест-аутентификации
                    authorization = "Digest " +
                        AuthHeaderBuilder._dI7aheUoxH6fmI7dYcInktctcTzA(
                            _w14oh0YcO4u1conzD1aGJcfE9Hh, _eRT6qOv9AytqRxIq02BQLLnaM9d,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._dsqntMVka4a8cGDJRR8DzV3G9hd,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._ITP95G3X31KICyPNNoqXYuqhMPc,
                            "PLAY", RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._VMt9cZkNvFUqKdl0qppcujf2nUK,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._SKNjRCsKCiQag9pcIbkLu5GOUd6);
                }
                else if (_2CqaLHkhIADeRyi40IsbZZVUlKb == Rtsp.AuthenticationType.DIGEST_SESSION)
                {
                    // Заполняем строку дайджест-аутентификации для сессии
                    authorization = "Digest " +
                        AuthHeaderBuilder._fzPYu5Lcc2pIVz14VDxPuuWYfSe(
                            _w14oh0YcO4u1conzD1aGJcfE9Hh, _eRT6qOv9AytqRxIq02BQLLnaM9d,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._dsqntMVka4a8cGDJRR8DzV3G9hd,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._ITP95G3X31KICyPNNoqXYuqhMPc,
                            ++RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._8OKgQ24RTnURS9KV2Yabv5i3ojg,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._QxFmn7hsuB7kTBhlKWA9614ojBf,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._sHRvKdad9KyqfdGJ5akfEgb1b0Fb,
                            "PLAY", RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._VMt9cZkNvFUqKdl0qppcujf2nUK,
                            RtspSessionInfo._SLKTxYGc1r04X17aRG5XivKwkUo._SKNjRCsKCiQag9pcIbkLu5GOUd6);
                }

                // The layout matches the unauthenticated request, with Authorization added between
                // User-Agent and Session. C# evaluates arguments left to right, so the CSeq read
                // and increment happen before the authorization value is inserted.
                playReq = String.Format("PLAY {0} RTSP/1.0\r\n" +
                    "CSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n" +
                    String.Format("Range: clock={0}-\r\n", _startTime) +
                    String.Format("Scale: {0}\r\n\r\n", _scale),
                    RtspSessionInfo._YfFJ2e0QFmtnbJP8e8DBiHzLBvE,
                    RtspSessionInfo._IFFp6oz9eooonpDhbrpiGtEYRuj++,
                    ClientInfo._QbqSkw5iWWXP5LfYRYTWspBceye,
                    authorization,
                    RtspSessionInfo._FHIaAZoqBadHXiJupUx4BESPZRI);
            }

            return playReq;
        }
        #endregion

        #region Fields and Constants
        private readonly string _scale; // Скорость воспроизведения
        private readonly string _startTime; // Начальное время воспроизведения

        #endregion
    }

    
/// <summary>
/// Searches one track's recordings on a PSIA device and returns them as UTC fragments. Each
/// instance keeps its own firmware and time-zone lookups, while the HTTP requester is static and
/// shared by all instances.
/// </summary>
public class PsiaArchiveSearch
    {
        #region Constructors and Destructors

        /// <summary>
        /// No request is made here. The connection parameters are kept and used by every later
        /// search and lookup.
        /// </summary>
        public PsiaArchiveSearch(ConnectionParameters conParams)
        {
            _conParams = conParams;
            // Both lazies make their HTTP calls on first use, inside FormatTime or ParseTime, not
            // here. PublicationOnly does not cache exceptions, so a failed detection is tried
            // again on the next use.
            _isLocalTimeVersion = new Lazy<bool>(DetectLocalTimeVersion, LazyThreadSafetyMode.PublicationOnly);
            // This mode is also thread-safe. An exception thrown by GetCameraTimeZone is not
            // cached, so a later access tries again.
            _cameraTimeZone = new Lazy<TimeZoneInfo>(GetCameraTimeZone, LazyThreadSafetyMode.PublicationOnly);
        }

        #endregion


        /// <summary>
        /// Virtual so that a derived device can use another root. Every path in this class is built
        /// on it, for example "/PSIA/System/deviceInfo" and "/PSIA/ContentMgmt/search".
        /// </summary>
        protected virtual string BasePath
        {
            get
            {
                return "/PSIA";
            }
        }

        /// <summary>
        /// Names the request element that carries the page offset. Overriding it changes only the
        /// element name, not the paging logic.
        /// </summary>
        protected virtual string SearchResultPositionElement
        {
            get
            {
                return "searchResultPosition";
            }
        }

        /// <summary>
        /// The comparison is strict: 5.3.x counts as local-time firmware, while 5.4 and 5.4.1 do
        /// not.
        /// </summary>
        protected virtual Version LocalTimeVersionThreshold
        {
            get
            {
                return new Version("5.4");
            }
        }


        private string DeviceInfoPath
        {
            get
            {
                return BasePath + "/System/deviceInfo";
            }
        }

        private string TimeZonePath
        {
            get
            {
                return BasePath + "/System/time/timeZone";
            }
        }

        /// <summary>
        /// Does the same as GetFirmwareVersion, but uses the connection parameters passed by the
        /// caller instead of the instance's own.
        /// </summary>
        private Version GetVersion(ConnectionParameters conParams)
        {
            var versionResponse = CameraCommandSender.ExecuteGetRequest(_httpRequester, conParams, DeviceInfoPath);
            var versionString = FirmwareVersionRegex.Match(versionResponse).Value;
            var result = new Version(versionString);

            return result;
        }

        /// <summary>
        /// Makes a fresh request on every call and does not use the cached lazy value. Any
        /// exception, including HTTP and parsing failures, is logged and gives false. For example,
        /// firmware "5.3.0" returns true and "5.4.1" returns false.
        /// </summary>
        public bool IsVersionWithLocalTime(ConnectionParameters conParams)
        {
            try
            {
                var version = GetVersion(conParams);
                var isVersionWithLocalTime = version < LocalTimeVersionThreshold;
                if (isVersionWithLocalTime)
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger._xIejkrE2Tq8EypwzMicK49OGFFc(exception, "Cannot get firmware version of camera");
            }
            return false;
        }

        
        /// <summary>
        /// Each call starts a new search with its own Guid as searchID, and every page of that
        /// search reuses it. Fragments come back in page order. The child elements of parameters
        /// are added to each page's request.
        /// </summary>
        public virtual List<ArchiveFragment> SearchArchiveFragments(string trackId, DateTime startArchiveTime, DateTime stopArchiveTime, XElement parameters = null)
        {
            List<ArchiveFragment> result = new List<ArchiveFragment>();

            Int32 nextResultPosition = 0;
            Guid searchId = Guid.NewGuid();
            // Results are fetched page by page under one searchID until the camera reports that it
            // has no more. An empty or null response ends the search.
            while (true)
            {
                // The first call to FormatTime here may trigger the lazy firmware and time-zone
                // requests before the search request itself is sent.
                String searchRequest = BuildSearchRequest(trackId, nextResultPosition, startArchiveTime, stopArchiveTime, searchId, parameters);
                RequestSettings requestParams = new RequestSettings(_conParams, BasePath + "/ContentMgmt/search");

                RequestBody requestBody = new RequestBody(searchRequest, Encoding.UTF8);
                var request = RequestFactory._iEmsipraIhLywmAwfPSLSUFRzKS(requestParams);
                // The raw response body is returned as a string. A null or empty body ends the
                // loop and keeps the fragments gathered so far.
                var response = _httpRequester._ASlv20WzN3quhc2zc7tgjEfASao(request, requestBody, null, null);
                if (!String.IsNullOrEmpty(response))
                {
                    // Malformed XML makes Parse throw. The exception propagates, and the fragments
                    // from earlier pages are lost to the caller.
                    var responseDoc = XDocument.Parse(response);
                    List<ArchiveFragment> fragments;
                    var isComplete = ParseSearchResponse(responseDoc, out fragments);
                    // Builds a new list each page, with earlier fragments first.
                    result = Enumerable.ToList(result.Concat(fragments));
                    
                    if (isComplete)
                    {
                        break;
                    }

                    // The next page starts after the items already received, including items
                    // skipped for missing times; a page without items ends the search.
                    int received = responseDoc.Descendants(responseDoc.Root.GetDefaultNamespace() + "searchMatchItem").Count();
                    if (received == 0)
                    {
                        break;
                    }
                    // Starting at position 0, a page of 40 items marked MORE makes the next
                    // request ask for position 40.
                    nextResultPosition += received;
                }
                else
                {
                    break;
                }
            }
            
            
            return result;
        }

        /// <summary>
        /// Returns true when the search should stop. Each match item needs both a startTime and an
        /// endTime, searched at any depth; items missing either are dropped silently. The times go
        /// through ParseTime, so the fragments are UTC.
        /// </summary>
        private bool ParseSearchResponse(XDocument responseDoc, out List<ArchiveFragment> result)
        {
            result = new List<ArchiveFragment>();

            if (responseDoc.Root == null)
            {
                throw new ParsingException("Ошибка при чтении xml");
            }
            XNamespace defaultNamespace = responseDoc.Root.GetDefaultNamespace();
            var searchMatchItems = responseDoc.Descendants(defaultNamespace + "searchMatchItem");
            foreach (XElement searchMatchItem in searchMatchItems)
            {
                var startItem = searchMatchItem.Descendants(defaultNamespace + "startTime").FirstOrDefault();
                var endItem = searchMatchItem.Descendants(defaultNamespace + "endTime").FirstOrDefault();
                if (startItem != null && endItem != null)
                {
                    DateTime startTime = ParseTime(startItem.Value);
                    DateTime endTime = ParseTime(endItem.Value);
                    var fragment = new ArchiveFragment(startTime, endTime);
                    result.Add(fragment);
                }
            }
            
            // The status element is optional, and a response without it counts as finished.
            var responseStatus = responseDoc.Descendants(defaultNamespace + "responseStatusStrg").FirstOrDefault();
            if (responseStatus == null)
            {
                return true;
            }
            String status = responseStatus.Value;
            // Only "MORE" continues paging. Every listed status and any unknown string end the
            // search, so error statuses such as TIMEOUT give back the fragments found so far
            // without throwing.
            switch (status)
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
        /// The request elements have no namespace. The time span holds the two times formatted for
        /// the camera's clock, and the page offset sits in the element named by
        /// SearchResultPositionElement.
        /// </summary>
        private string BuildSearchRequest(string trackId, Int32 resultPosition, DateTime startArchiveTime, DateTime stopArchiveTime, Guid searchId, XElement parameters = null)
        {
            String startTime = FormatTime(startArchiveTime);
            String endTime = FormatTime(stopArchiveTime);

            var xRequestDoc = new XDocument(new XElement("CMSearchDescription",
                                                         new XElement("searchID", searchId),
                                                         new XElement("trackList", new XElement("trackID", trackId)),
                                                         new XElement("timeSpanList",
                                                                      new XElement("timeSpan",
                                                                                   new XElement("startTime", startTime),
                                                                                   new XElement("endTime",
                                                                                                endTime))),
                                                         new XElement(SearchResultPositionElement,
                                                                      resultPosition))); //Номер возвращаемого найденного куска

            // Only the children of parameters are added, in order, after the page-offset element;
            // the parameters element itself is not added.
            if (parameters != null)
            {
                xRequestDoc.Element("CMSearchDescription").Add(from param in parameters.Elements()
                                                          select param);
            }

            return XmlDocumentFormatter._zVeIdnFKW6NJMp9ap10azAceHShA(xRequestDoc);
        }

        /// <summary>
        /// On local-time firmware a UTC value is shifted into the camera zone but still ends in Z;
        /// with a +3:00 zone, 10:00 UTC is sent as 13:00:00Z. Otherwise the value is written
        /// unchanged. ConvertTimeFromUtc rejects a DateTime of kind Local, so callers must pass UTC
        /// or Unspecified values.
        /// </summary>
        private String FormatTime(DateTime time)
        {
            var localTime = _isLocalTimeVersion.Value
                                ? TimeZoneInfo.ConvertTimeFromUtc(time, _cameraTimeZone.Value)
                                : time;
            return String.Format("{0:yyyy-MM-ddTHH:mm:ssZ}", localTime);
        }

        /// <summary>
        /// Reverses FormatTime. Every Z is removed before an invariant-culture parse. On local-time
        /// firmware, 13:00:00Z from a +3:00 camera becomes 10:00 UTC; otherwise the parsed value is
        /// only marked UTC, with no shift.
        /// </summary>
        private DateTime ParseTime(String time)
        {
            time = time.Replace("Z", String.Empty);
            var parsedDate = DateTime.Parse(time, DateTimeFormatInfo.InvariantInfo);
            var adjustedTime = _isLocalTimeVersion.Value
                                   ? TimeZoneInfo.ConvertTimeToUtc(parsedDate, _cameraTimeZone.Value)
                                   : DateTime.SpecifyKind(parsedDate, DateTimeKind.Utc);
            return adjustedTime;
        }

        private bool DetectLocalTimeVersion()
        {
            try
            {
                var version = GetFirmwareVersion();
                // Firmware below the threshold (5.4 by default) uses local time. If the version is
                // unknown, the code falls back to UTC. A failed request propagates, so detection
                // is tried again later.
                var isVersionWithLocalTime = version < LocalTimeVersionThreshold;
                if (isVersionWithLocalTime)
                {
                    return true;
                }
            }
            catch (ArgumentException exception)
            {
                // These three exception types are the ones the Version constructor throws for an
                // empty, malformed or too-large string. Exceptions from the HTTP request are not
                // caught here.
                Logger._xIejkrE2Tq8EypwzMicK49OGFFc(exception, "Cannot get firmware version of camera");
            }
            catch (FormatException exception)
            {
                Logger._xIejkrE2Tq8EypwzMicK49OGFFc(exception, "Cannot get firmware version of camera");
            }
            catch (OverflowException exception)
            {
                Logger._xIejkrE2Tq8EypwzMicK49OGFFc(exception, "Cannot get firmware version of camera");
            }

            return false;
        }

        /// <summary>
        /// Runs only through the lazy value, using the instance's own connection parameters.
        /// </summary>
        private Version GetFirmwareVersion()
        {
            var versionResponse = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, DeviceInfoPath);
            var versionString = FirmwareVersionRegex.Match(versionResponse).Value;
            var result = new Version(versionString);

            return result;
        }

        /// <summary>
        /// An empty response falls back to this machine's time zone instead of the camera's.
        /// </summary>
        private TimeZoneInfo GetCameraTimeZone()
        {
            var timeZoneResponse = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, TimeZonePath);
            if (String.IsNullOrEmpty(timeZoneResponse))
            {
                return TimeZoneInfo.Local;
            }
            var offset = ParseUtcOffset(timeZoneResponse);

            // The custom zone has a fixed base offset and no daylight-saving rules, so conversions
            // apply the same offset all year.
            var result = TimeZoneInfo.CreateCustomTimeZone("0", offset, String.Empty, String.Empty);
            return result;
        }

        /// <summary>
        /// A static function of its input alone, with no instance state and no network access.
        /// </summary>
        internal static TimeSpan ParseUtcOffset(String timeZoneResponse)
        {
            var match = TimeZoneRegex.Match(timeZoneResponse);

            var hour = match.Groups["timeZoneHoursOffset"].Value;
            // The sign is flipped: the camera reports the offset with the opposite sign to UTC.
            // For "CST-3:00" the hour group is "-3", giving +3 hours. The minutes take the sign
            // of the hours, so "CST+5:30" yields -5:30. A failed match
            // leaves the groups empty, and Int32.Parse then throws FormatException.
            var parsedHour = -Int32.Parse(hour);
            var minutes = match.Groups["timeZoneMinutesOffset"].Value;
            var parsedMinutes = Int32.Parse(minutes);
            if (!hour.StartsWith("-"))
                parsedMinutes = -parsedMinutes;
            return new TimeSpan(0, parsedHour, parsedMinutes, 0);
        }

        
        /// <summary>
        /// One instance is shared by every PsiaArchiveSearch and every thread.
        /// </summary>
        private static readonly HttpRequester _httpRequester = new HttpRequester(false);
        /// <summary>
        /// This captures two to four numeric parts after "&lt;firmwareVersion&gt;V", allowing
        /// optional whitespace before the V. Any suffix is ignored. If there is no match, Value is
        /// an empty string and new Version throws.
        /// </summary>
        private static readonly Regex FirmwareVersionRegex = new Regex(@"(?<=(<firmwareVersion>\s?V))\d+(\.\d+){1,3}");
        /// <summary>
        /// Matches "CST", an optional minus and then an optional plus, the hour digits, a colon and
        /// exactly two minute digits. Because of IgnoreCase, "cst" matches as well.
        /// </summary>
        private static readonly Regex TimeZoneRegex = new Regex(@"CST(?<timeZoneHoursOffset>\-?\+?\d+):(?<timeZoneMinutesOffset>\d{2})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly ConnectionParameters _conParams;
        /// <summary>
        /// Once detection succeeds, the value is cached for the object's lifetime, so a later
        /// firmware or time-zone change on the camera is not picked up.
        /// </summary>
        private readonly Lazy<Boolean> _isLocalTimeVersion;
        private readonly Lazy<TimeZoneInfo> _cameraTimeZone;
}
