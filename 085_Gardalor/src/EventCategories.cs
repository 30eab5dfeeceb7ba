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
        // web3: an alarm event (the HTTP API's IsAlarmEvent)
        Alarm,
        // 111: an event read back from the archive (the face panel's archive items)
        Archive
    }
}
