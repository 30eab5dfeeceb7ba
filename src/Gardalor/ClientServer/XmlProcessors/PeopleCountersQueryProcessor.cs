/*
 * Answers an authenticated XML query for the in and out totals of a visitor counter on one channel
 * at a given moment. ProcessXmlQuery validates and parses channel_id and search_time, then passes
 * them with the injected archive events reader to RequestHelper.GetPeopleCounters. It returns the
 * found event's InCount and OutCount as the fields "in" and "out". Each missing or malformed
 * parameter, and a missing event, is reported as a GardalorException.
 */
namespace Gardalor.ClientServer.XmlProcessors
{
    using Gardalor;
    using Gardalor.Archiving;
    using Gardalor.Common;
    using Gardalor.Analysis.TrackerNS;
    using System;
    using System.Diagnostics.Contracts;
    using System.Globalization;

    [SerializableAttribute, GardalorSerializableAttribute]
    internal class PeopleCountersQueryProcessor : XmlQueryProcessor
    {
        /// <summary>
        /// Archive reader that every ProcessXmlQuery call hands to RequestHelper to find counter
        /// events.
        /// </summary>
        private readonly IArchiveEventsReader _archiveEventsReader;

        /// <summary>
        /// Обработчик запроса аналитики - счётчик посетителей
        /// </summary>
        /// <param name="archiveEventsReader"> Срез архива</param>
        /// <param name="queryName"> Имя запроса </param>
        public PeopleCountersQueryProcessor(IArchiveEventsReader archiveEventsReader, string queryName)
            : base(queryName)
        {
            this._archiveEventsReader = archiveEventsReader;
        }

        /// <summary>
        /// Обработка запроса аналитики - счётчик посетителей
        /// </summary>
        /// <param name="queryParams"> Параметры </param>
        /// <returns> Результат запроса </returns>
        public override XmlQueryResult ProcessXmlQuery(dynamic queryParams)
        {
            //Получение значений параметров
            string channelIdString = queryParams.channel_id;
            if (channelIdString == null || channelIdString == "")
            {
                throw new GardalorException("Не задано поле channel_id");
            }
            // Any exception from Guid.Parse becomes a GardalorException, so a malformed id such as
            // "abc" is reported as a query error.
            Guid channelId = Guid.Empty;
            try
            {
                channelId = Guid.Parse(channelIdString);
            }
            catch (Exception)
            {
                throw new GardalorException("Некорректно задан channel_id.");
            }
            string searchTimeString = queryParams.search_time;

            if (searchTimeString == null || searchTimeString == "")
            {
                throw new GardalorException("Не задано поле search_time");
            }
            DateTime parsedSearchTime = DateTime.Now;
            try
            {
                // The text must match the pattern exactly, with a 24-hour clock. It is read as
                // local server time and then converted to UTC for the archive lookup, so on a
                // server at UTC+3 a time of 14:30:00 is searched as 11:30:00 UTC.
                parsedSearchTime = DateTime.ParseExact(searchTimeString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                parsedSearchTime = parsedSearchTime.ToUniversalTime();
            }
            catch (Exception)
            {
                throw new GardalorException("Некорректно задан search_time.");
            }

            XmlQueryResult queryResult = new XmlQueryResult(this.queryName, true, "", null);

            long inValue = 0, outValue = 0;

            PeopleCountingEvent foundEvent = RequestHelper.GetPeopleCounters(this._archiveEventsReader, channelId, parsedSearchTime);
            // A missing event raises an error instead of producing zero counts, so zeros in a
            // reply come only from an event found in the archive.
            if (foundEvent == null)
            {
                throw new GardalorException("Нет данных о счётчике.");
            }
            inValue = foundEvent.InCount;
            outValue = foundEvent.OutCount;

            queryResult.AddField("in", inValue.ToString());
            queryResult.AddField("out", outValue.ToString());

            return queryResult;
        }

        /// <summary>
        /// Требуется ли аутификация для этого запроса
        /// </summary>
        public override bool NeedAuth
        {
            get { return true; }
        }
    }
}
