/*
 * Turns queue-level lines in a text payload into queue events and keeps per-queue state, so an
 * event is raised only when a queue turns on or changes level.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.QueueMonitoring;

internal class QueueAlarmProcessor : BuiltInAnalystBase
{
    /// <summary>
    /// Holds the last reported level for each queue index that is on; an index is absent when it is
    /// off or has not been seen.
    /// </summary>
    private readonly Dictionary<int, QueueLevelType> _queueDict = new Dictionary<int, QueueLevelType>();
    private static readonly Regex RawExpression = new Regex("Channel.0.Queue.(?<index>\\d+).Level.(?<state>\\S*)=(?<value>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override List<RawEvent> ProcessAlarm(string payloadText)
    {
        var matchCollections = RawExpression.Matches(payloadText);

        var result = new List<RawEvent>();
        foreach (Match match in matchCollections)
        {
            var index = int.Parse(match.Groups["index"].Value);
            // Any level text other than High, compared without regard to case, counts as Medium.
            var state = match.Groups["state"].Value.Equals("High", System.StringComparison.InvariantCultureIgnoreCase) ? QueueLevelType.High : QueueLevelType.Medium;
            var detected = match.Groups["value"].Value.Equals("true", System.StringComparison.InvariantCultureIgnoreCase);
            if (!detected)
            {
                // A false value clears the index whatever level it names, so the next true line
                // for that index raises an event again.
                _queueDict.Remove(index);
                continue;
            }

            QueueLevelType currentState;
            // Example: High=true for queue 2 with no entry stores High and emits one event; a
            // repeat emits nothing; a later Medium=true emits again.
            if (!_queueDict.TryGetValue(index, out currentState) || currentState != state)
            {
                _queueDict[index] = state;
                result.Add(new CameraBuiltInQueueEvent(state, index));
            }
        }

        return result;
    }
}
