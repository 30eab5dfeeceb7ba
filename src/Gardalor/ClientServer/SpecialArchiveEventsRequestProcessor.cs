/*
 * Answers "specialarchiveevents" with a JSON array of special events in a time range. Process
 * closes the request body, and ValidateParameters reads starttime, endtime, a required eventid and
 * an optional channelid into fields. Process then searches either the one given channel or every
 * channel whose archive is not forbidden to the user's group, with at most 1000 events. Events
 * whose type the HTTP API uses are serialized and joined into one array. The response is chunked
 * UTF-8 JSON that allows any origin, and "[]" is written when nothing matches.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    /// <summary>
    ///Новый контроллер web-сервера, который сможет возвращать
    /// по запросу события, по заданным параметрам выборки
    /// </summary>
    [RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "specialarchiveevents", RequestProcessorType = typeof(SpecialArchiveEventsRequestProcessor))]
    internal class SpecialArchiveEventsRequestProcessor : ArchiveEventsControllerBase
    {
        #region -=  Fields  =-

        /// <summary>
        /// Upper bound on events per search, passed into SpecialEventsSearchParams.
        /// </summary>
        private const int MaxEventsPerResponse = 1000;

        // {} вернёт null при попытке парсинга json(), потребуются танцы с условиями. []- вернёт в десериализаторе список
        private const string EmptyEventsJsonObjectLiteral = "[]";

        private readonly ClientNetworkSystemFabric _archiveEventsReaderFactory;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private readonly EventJsonSerializer _eventJsonSerializer;
        private System.DateTime _startTime;
        private System.DateTime _endTime;
        /// <summary>
        /// These fields are filled by ValidateParameters and read by the search-building methods,
        /// so validation must run first.
        /// </summary>
        private Guid _eventId = Guid.Empty;
        /// <summary>
        /// Guid.Empty means "search every channel the user may see".
        /// </summary>
        private Guid _channelId = Guid.Empty;
        #endregion

        #region -=  Construction and destruction  =-
        /// <summary>
        /// Создать контроллер для запроса событий
        /// </summary>
        /// <param name="requestValidator">Валидатор запроса</param>
        /// <param name="authorizator">Класс, обеспечивающий авторизацию запросов</param>
        /// <param name="channelsConfigReader">Класс, обеспечивающий получение данных о каналах</param>
        public SpecialArchiveEventsRequestProcessor(
            RequestValidator requestValidator, IAuthorizator authorizator,
            IChannelsConfigReader channelsConfigReader, ClientNetworkSystemFabric archiveEventsReaderFactory)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
            _eventJsonSerializer = new EventJsonSerializer(channelsConfigReader);
            _channelsConfigReader = channelsConfigReader;
            _archiveEventsReaderFactory = archiveEventsReaderFactory;
        }
        #endregion

        #region -=  Public implementation   =-

        #region - Base overrides -

        protected override void ConfigureResponse()
        {
            // Chunked transfer is used because the body length is not known before the events are
            // serialized.
            GetResponse().SetSendChunked(true);
            GetResponse().SetKeepAlive(false);
            GetResponse().SetContentType("application/json");
            GetResponse().SetContentEncoding(Encoding.UTF8);
            GetResponse().AddHeader("Access-Control-Allow-Origin","*");
            // All headers must be set before this call, because they are sent here.
            SendHeaders();
        }

        /// <summary>
        /// Сформировать ответ на GET запрос
        /// </summary>
        public override void Process()
        {
            AccessLogger.LogRequest("SpecialArchiveEvents");
            // The request body is closed unread, because all input comes from the query
            // parameters.
            GetRequest().GetInputStream().Close();

            // When validation fails it has already replied to the client, so nothing more is
            // written here.
            if (ValidateParameters() == false)
                return;

            var archiveEventsReader = _archiveEventsReaderFactory.CreateArchiveEventsReader();

            // A given channelid limits the search to that channel without the group access filter
            // used for the default channel list.
            var channelGuids = _channelId == Guid.Empty ? GetAccessibleChannelIds() : new[] { _channelId };
            var json = string.Empty;

            json = GetEventsJson(channelGuids, archiveEventsReader, json);
            // No events that pass the HTTP API filter leaves the string empty, which is replaced
            // here.
            if (string.IsNullOrEmpty(json))
            {
                json = EmptyEventsJsonObjectLiteral;
            }

            // Disposing the writer also closes the output stream, which ends the chunked response.
            using (var responseWriter = new StreamWriter(GetResponse().GetOutputStream(),Encoding.UTF8){AutoFlush = true})
            {
                responseWriter.Write(json);
            }
        }

        /// <summary>
        /// Проверяет и валидирует параметры запроса.
        /// </summary>
        /// <returns>true - параметры запроса корректны, false - параметры не валидны, запрос закрыт</returns>
        private bool ValidateParameters()
        {
            if (TryValidateRequestParameters() == false)
                return false;

            if (TryParseParameter("starttime", out _startTime) == false)
                return false;

            if (TryParseParameter("endtime", out _endTime) == false)
                return false;

            if (TryParseGuidParameter("eventid", out _eventId) == false)
            {
                SendResponse("eventid is required");
                return false;
            }

            // A malformed channelid also leaves Guid.Empty, so the search falls back to all
            // accessible channels.
            TryParseGuidParameter("channelid", out _channelId); // ищет по всем разрешённым, если параметр пустой или его нет в запросе, пасссим Guid.Empty по умолчанию
            return true;
        }

        private bool TryParseGuidParameter(string paramName, out Guid value)
        {
            // Guid.TryParse also sets Guid.Empty on failure, so a missing and a malformed value
            // both give Empty and false.
            value = Guid.Empty;
            if (GetParameters().ContainsKey(paramName))
            {
                if (Guid.TryParse(GetParameters()[paramName], out value))
                    return true;
            }
            return false;
        }

        private SpecialEventsSearchParams BuildSpecialEventsSearchParams(IEnumerable<Guid> channelGuids, Guid eventClassId)
        {
            // ToList evaluates the lazy channel query once, here, and the strict selection covers
            // exactly those channels.
            var tmpSelectByIds = Gardalor.SelectedItemsStrict<Guid>.CreateStrictSelective(channelGuids.ToList());
            var tmpAllowedCategoryIds = SelectedItems<EventCategories>.CreateAll();
            // The eventid value is passed in the data-provider session id argument.
            Guid tmpDataProviderSessionId = eventClassId;
            // The search is bounded by the parsed start and end times and by MaxEventsPerResponse.
            var specialEventsSearchParams = new SpecialEventsSearchParams(tmpSelectByIds, tmpDataProviderSessionId, tmpAllowedCategoryIds, this._startTime, this._endTime, true, 0, MaxEventsPerResponse, null, null, true, null);
            return specialEventsSearchParams;
        }

        private string GetEventsJson(IEnumerable<Guid> channelGuids, IArchiveEventsReader archiveEventsReader, string json)
        {
            var sparams = this.BuildSpecialEventsSearchParams(channelGuids, this._eventId);
            var findSpecialEventsResult = archiveEventsReader.FindSpecialEvents(sparams);

            json = FormJsonForResponse(findSpecialEventsResult, json);
            return json;
        }

        private string FormJsonForResponse(FindSpecialEventsResult searchResult, string jsonMessageBody)
        {
            foreach (var eventDescriptionFramePair in searchResult.Events)
            {
                // Events whose raw type is not used in the HTTP API are skipped and add nothing to
                // the array.
                if (HttpEventDataExtractor.IsUsedInHttpApi(eventDescriptionFramePair.RawEvent.GetType()))
                {
                    // The event description is looked up by the raw event type's GUID.
                    var eventDescription = AnalystSource.GetInstance().EventDescriptions[eventDescriptionFramePair.RawEvent.GetType().GUID];
                    var specialEvent = new EventEnvelope(eventDescriptionFramePair.RawEvent, eventDescriptionFramePair.ChannelId, eventDescriptionFramePair.EventCategory, null, eventDescription);
                    var specialEventJsonText = _eventJsonSerializer.SerializeEvent(specialEvent);
                    // Serialized events are joined with commas into one JSON array.
                    jsonMessageBody += (string.IsNullOrEmpty(jsonMessageBody) ? "[" : ",") + specialEventJsonText;
                }
            }
            // The closing bracket is added only if at least one event was written. For example,
            // events A and B build "[A", then "[A,B", then "[A,B]", while no events returns the
            // empty input.
            return string.IsNullOrEmpty(jsonMessageBody) ? jsonMessageBody : jsonMessageBody + "]";
        }

        /// <summary>
        /// Получить гуиды всех каналов, доступных текущему пользователю
        /// </summary>
        private IEnumerable<Guid> GetAccessibleChannelIds()
        {
            // The user's group decides which channels are included. The query is lazy and runs
            // when BuildSpecialEventsSearchParams calls ToList.
            return _channelsConfigReader.GetAllConfigs().Where(channelConfig => channelConfig.Bindings.IsArchiveForbidden(User.Group) == false).Select(channelConfig => channelConfig.ChDef.Id);
        }

        #endregion

        #endregion
    }
}
