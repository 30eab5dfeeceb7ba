/*
 * Turns queue level lines from camera event text into queue events and reports only changes. Each
 * match gives a queue index, a level and a value; High means alarm and any other level means
 * normal. The last reported level per queue is kept in queueLevels across calls on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.QueueMonitoring;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    internal class QueueEventParser : IFrameEventParser
    {
        private readonly Dictionary<int, QueueLevelType> queueLevels = new Dictionary<int, QueueLevelType>();
        private static readonly Regex queueLevelPattern = new Regex("Channel.0.Queue.(?<index>\\d+).Level.(?<state>\\S*)=(?<value>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public override List<RawEvent> ParseEvents(string data)
        {
            var m = queueLevelPattern.Matches(data);
            var result = new List<RawEvent>();
            foreach (Match match in m)
            {
                // The \d+ group guarantees digits, but a number beyond int range makes int.Parse
                // throw.
                var index = int.Parse(match.Groups["index"].Value);
                var alarmType = match.Groups["state"].Value.Equals("High", StringComparison.InvariantCultureIgnoreCase) ? QueueLevelType.Alarm : QueueLevelType.Normal;
                var state = match.Groups["value"].Value;
                if (state.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An event is raised only when the queue has no recorded level or a different
                    // one; two calls each with Queue.2.Level.High=true give one alarm event.
                    if (!queueLevels.TryGetValue(index, out var currentLevel) || currentLevel != alarmType)
                    {
                        queueLevels[index] = alarmType;
                        result.Add(new CameraBuiltInQueueEvent(alarmType, index));
                    }
                    continue;
                }

                // Any value other than true clears the record, so the next true for that queue is
                // reported again even if its level is unchanged.
                queueLevels.Remove(index);
            }

            return result;
        }
    }
}
