using System.Collections.Generic;
using System.IO;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    /// <summary>
    /// Интерфейс для лог-парсеров.<br/>
    /// Парсер должен парсить сообщения только одного типа логов (System /Ip Device/Application/..)
    /// </summary>
    public interface ILogParser
    {
        /// <summary>
        /// Данные о пакетах, типе пакетов и т.д.
        /// </summary>
        IEnumerable<LogRecord> ParseLog(MemoryStream data);
    }
}
