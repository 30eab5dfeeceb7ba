/*
 * Event whose whole payload is the Comment string, encoded as zone:count pairs separated by
 * semicolons. ZoneDatas decodes that string for the HTTP API. The event is saved when its value
 * changes and is kept out of scenarios.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using Localization;

namespace QueueCounter.Common
{
    [EventLocalizedName("Plugins.QueueCounter.QueueCountEventName")]
    [EventNotUseInScenarios]
    [EventSaveable(EventSaveMode.ByChanged, "Queue")]
    [EventIsUsedInHttpApi]
    [Serializable]
    [GardalorSerializable]
    [Guid("9F5D8D14-E55D-4585-BB7F-C8C4BCA1EEFF")] 
    [EventSource("35FC4843-AE5F-4954-8C38-B899224ED576")]
    [DistributeEventOnArchiveServer]
    public class QueueCountEvent : RawEvent
    {
        [EventFieldIsUsedInHttpApi]
        public List<QueueZone> ZoneDatas
        {
            // Reparses Comment on every read and returns a new list each time, so a caller that
            // modifies the list does not change the event.
            get { return ConvertCommentToZoneDatas(Comment); }
        }

        public QueueCountEvent(string comment)
        {
            Comment = comment;
        }

        private static List<QueueZone> ConvertCommentToZoneDatas(string comment)
        {
            List<QueueZone> dataList = new List<QueueZone>();

            // For example, "1:3;2:0;;x:5" yields zone 1 with count 3 and zone 2 with count 0; the
            // empty segment and the non-numeric "x" are skipped.
            var zoneData = comment.Split(';');
            foreach (var data in zoneData)
            {
                if (string.IsNullOrEmpty(data))
                {
                    continue;
                }

                // Only the first two parts are read, so "1:2:3" gives zone 1 with count 2.
                var splitData = data.Split(':');
                int zoneNumber;
                if (!int.TryParse(splitData[0], out zoneNumber))
                {
                    continue;
                }

                int count;
                if (!int.TryParse(splitData[1], out count))
                {
                    continue;
                }

                var zd = new QueueZone {ZoneNumber = zoneNumber, Count = count};
                dataList.Add(zd);
            }

            return dataList;
        }
    }
}
