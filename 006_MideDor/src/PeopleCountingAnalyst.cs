/*
 * Turns people counting status text into two kinds of events. When TimeoutHelper.TryExpire reports
 * that its 1000 interval on the last update time has expired, it reads the in, out, capacity and
 * sum counters plus the alarm bit mask and sends a counters-updated event. Independently it
 * watches the counter alarm flag. On an off-to-on change it sends one alarm event per flag set in
 * the mask, reusing the mask already parsed in the same call when there is one.
 */
using System.Text.RegularExpressions;
using Basic.Device.Analysts.PeopleCounting;
using MideDor.DevCon.Milesight.Models.MilesightCam.Analysts.PeopleCounting;
using AlarmLogger = RateLimitedLogger;

internal class MilesightPeopleCountingAnalyst :
    AnalystEventSource
{
    /// <summary>
    /// Static, so all instances share its throttling of the mask error.
    /// </summary>
    private static readonly AlarmLogger _alarmLogger = new AlarmLogger(300000, false);
    private bool _isAlarmStatusOn;
    /// <summary>
    /// Timestamp slot handed to TimeoutHelper.TryExpire by reference; it starts null.
    /// </summary>
    private int? _lastCountersUpdateTime;

    public override void Reset()
    {
        // Only the alarm flag is cleared; the counter update timing is kept.
        _isAlarmStatusOn = false;
    }

    public override void HandleEvent(string eventData)
    {
        MilesightCamPeopleCountingAlarmTypes? alarmTypes = default;

        if (TimeoutHelper.TryExpire(ref _lastCountersUpdateTime, 1000d, true))
        {
            alarmTypes = GetAlarmTypes(eventData);
            var counterChangedEvent =
                    BuildCounterChangedEvent(eventData, alarmTypes.Value);

            NotifyEventReceiver(counterChangedEvent);
        }

        bool isAlarmStatusOn =
                ParseStatusFlag(eventData, "counter_alarm_status");

        // Alarm events fire only on a change to on; staying on or turning off sends nothing.
        bool hasStatusChanged = _isAlarmStatusOn != isAlarmStatusOn;

        if (!hasStatusChanged)
        {
            return;
        }

        _isAlarmStatusOn = isAlarmStatusOn;

        if (!isAlarmStatusOn)
        {
            return;
        }

        // Parses the mask here only when the counter update branch did not already do so in this
        // call.
        if (!alarmTypes.HasValue)
        {
            alarmTypes = GetAlarmTypes(eventData);

        }

        HandleAlarm(alarmTypes.Value);
    }

    private static CameraBuiltInPeopleCountersUpdatedEvent BuildCounterChangedEvent(
            string eventData,
            MilesightCamPeopleCountingAlarmTypes alarmStatus)
    {
        int inCount = GetCounterValue(eventData, "in");
        int outCount = GetCounterValue(eventData, "out");
        int capacityCount = GetCounterValue(eventData, "capacity");
        int totalCount = GetCounterValue(eventData, "sum");
        bool isEnteredPeopleAlarmRaised =
                alarmStatus.HasFlag(MilesightCamPeopleCountingAlarmTypes.EnteredPeopleAlarm);

        bool isExitedPeopleAlarmRaised =
                alarmStatus.HasFlag(MilesightCamPeopleCountingAlarmTypes.ExitedPeopleAlarm);

        bool isCapacityAlarmRaised =
                alarmStatus.HasFlag(MilesightCamPeopleCountingAlarmTypes.CapacityAlarm);

        bool isTotalPeopleCountAlarmRaised =
                alarmStatus.HasFlag(MilesightCamPeopleCountingAlarmTypes.TotalPeopleCountAlarm);

        return new CameraBuiltInPeopleCountersUpdatedEvent(
                inCount,
                isEnteredPeopleAlarmRaised,
                outCount,
                isExitedPeopleAlarmRaised,
                capacityCount,
                isCapacityAlarmRaised,
                totalCount,
                isTotalPeopleCountAlarmRaised);
    }

    private static int GetCounterValue(
            string eventData,
            string counterSuffix)
    {
        // For suffix "in" the pattern matches text such as 'current_in_count=12', giving 12; a
        // missing counter gives 0.
        string pattern = $@"current_{counterSuffix}_count=(?<countvalue>\d+)";
        var match = Regex.Match(eventData, pattern);

        if (!match.Success)
        {
            return 0;
        }

        var value = match.Groups["countvalue"].Value;
        var number = int.Parse(value);

        return number;
    }

    /// <summary>
    /// Casts the one- or two-digit number straight to the flags enum, so each set bit selects an
    /// alarm type. No match logs a throttled error and returns None.
    /// </summary>
    private static MilesightCamPeopleCountingAlarmTypes GetAlarmTypes(string eventData)
    {
        var match = Regex.Match(eventData, "current_counter_alarm=(?<statemask>\\d{1,2})");

        if (!match.Success)
        {
            _alarmLogger.ThrottledError(
                "Milesight Cam people counting",
                "Correct alarm bit mask is not received",
                false);

            return MilesightCamPeopleCountingAlarmTypes.None;
        }

        var value = match.Groups["statemask"].Value;
        var number = int.Parse(value);
        var alarmMask = (MilesightCamPeopleCountingAlarmTypes)number;

        return alarmMask;
    }

    /// <summary>
    /// Each set flag yields its own event, so a mask with several flags produces several events in
    /// this fixed order.
    /// </summary>
    private void HandleAlarm(MilesightCamPeopleCountingAlarmTypes alarmType)
    {
        if (alarmType.HasFlag(MilesightCamPeopleCountingAlarmTypes.EnteredPeopleAlarm))
        {
            NotifyEventReceiver(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.EnteredPeopleExceeded));
        }

        if (alarmType.HasFlag(MilesightCamPeopleCountingAlarmTypes.ExitedPeopleAlarm))
        {
            NotifyEventReceiver(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.ExitedPeopleExceeded));
        }

        if (alarmType.HasFlag(MilesightCamPeopleCountingAlarmTypes.CapacityAlarm))
        {
            NotifyEventReceiver(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.PeopleCapacityExceeded));
        }

        if (alarmType.HasFlag(MilesightCamPeopleCountingAlarmTypes.TotalPeopleCountAlarm))
        {
            NotifyEventReceiver(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.TotalPeopleExceeded));
        }
    }
}
