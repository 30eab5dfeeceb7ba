/*
 * Exports one Windows event log, filtered to a time range, to an .evtx file named after the log in
 * the given folder. The log name is the enum value's description, and the filter is a structured
 * XML query on event creation time. Any failure is logged instead of thrown.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using Gardalor.Util;
using GUISDK.Helpers;

namespace LogPackUtil.SystemInfos
{
    class EventsLogSaver
    {
        /// <summary>
        /// Saves application, system and setup event logs, which created between startTime and endTime
        /// in given format to savingDirPath
        /// </summary>
        public void SaveEventsLog(DateTime startTime, DateTime endTime, EventsLogType eventsLogType, string savingDirPath)
        {
            try
            {
                var eventsLogTypeDescription = eventsLogType.GetDescription();
                var query = ConstructQuery(startTime, endTime, eventsLogTypeDescription);
                var destinationPath = Path.Combine(savingDirPath, $"{eventsLogTypeDescription}.evtx");
                using (var session = new EventLogSession()) //local session for saving logs
                {
                    // ExportLogAndMessages writes the events' display messages along with the log.
                    session.ExportLogAndMessages(eventsLogTypeDescription, PathType.LogName, query, destinationPath);
                }
            }
            catch (Exception e)
            {
                e.LogHandled("Error occured while exporting windows event logs(751DAC4B-A56C-47F6-BC05-C39A02EE72A8)");
            }
        }

        private string ConstructQuery(DateTime startTime, DateTime endTime, string eventsLogType)
        {
            // Times are converted to UTC in round-trip format for comparison with SystemTime, and
            // ToUniversalTime treats an Unspecified DateTime as local.
            var roundtripStartTime = startTime.ToUniversalTime().ToString("o");
            var roundtripEndTime = endTime.ToUniversalTime().ToString("o");
            // The comparison operators are written as &gt; and &lt; because the query is XML, and
            // both bounds are inclusive.
            return $@"<QueryList>
						<Query Id=""0"" Path=""{eventsLogType}"">
							<Select Path=""{eventsLogType}"">
								*[System[TimeCreated[@SystemTime&gt;='{roundtripStartTime}' and 
								@SystemTime&lt;='{roundtripEndTime}']]]
							</Select>
						</Query>
					</QueryList>";
        }
    }
}
