namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// The category an event is filed under in the archive and the event log.
    /// </summary>
    public enum EventCategories
    {
        System,
        Error,
        DirectorActionEvent,
        None,
        Service,
        // an alarm event (the HTTP API's IsAlarmEvent)
        Alarm,
        // 111: an event read back from the archive (the face panel's archive items)
        Archive,
        // the opening event of a composite event (091's car report compares only it with the catalogue)
        BeginComposite,
        // 065's InfoChannelReceiver files the info channel's connection events under it (a value of its own)
        Default,
        // 091's plate archive files a plate event of alarm level 0 under it (the alarm ones under Alarm)
        NonAlarm
    }
}
