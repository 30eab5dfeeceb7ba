using System;
using Gardalor.Archiving;

namespace Gardalor.ClientServer.XmlProcessors
{
    /// <summary>
    /// Процессор запросов в XML формате. 
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class XmlQueryProcessor
    {
        #region Поля

        /// <summary>
        /// Имя запроса
        /// </summary>
        protected string queryName;

        #endregion

        public XmlQueryProcessor(string queryName)
        {
            this.queryName = queryName;
        }


        /// <summary>
        /// Возвращает  XmlQueryProcessor в соответствии форматом запроса
        /// </summary>
        public static XmlQueryProcessor GetXmlQueryProcessor(IArchiveEventsReader archiveEventsReader, string queryName)
        {
            //если "stub", то
            if (queryName == "stub")
                return new XmlQueryProcessor(queryName: queryName);

            // Each query name maps to exactly one processor type; the comparison is ordinal and
            // case-sensitive, so "Stub" or "GET_PEOPLE_COUNTERS" falls through.
            if (queryName == "get_people_counters")
                return new PeopleCountersQueryProcessor(archiveEventsReader: archiveEventsReader, queryName: queryName);

            if (queryName == "check_client_version")
                return new CheckClientVersionQueryProcessor(queryName: queryName);
                
            if (queryName == "check_is_update_available")
                return new CheckIsUpdateAvailableQueryProcessor(queryName: queryName);

            // Unknown or null query names yield null rather than an exception, so callers must
            // check the result before calling ProcessXmlQuery.
            return null;
        }
        
        /// <summary>
        /// Признак необходимости авторизации
        /// </summary>
        public virtual bool NeedAuth
        {
            // The base processor and the stub need no authorisation; subclasses override this to
            // demand it.
            get{ return false; }
        }


        /// <summary>
        /// Выполняет Xml запрос и возвращает результат в виде Xml
        /// </summary>
        public virtual XmlQueryResult ProcessXmlQuery(object queryParams)
        {
            // The base implementation ignores queryParams and always reports success with no
            // additional fields.
            return new XmlQueryResult(queryName, true, "Request successfully done", null);
        }
    }
}
