/// <summary>
/// Carries the event delegate that handlers use to raise events.
/// </summary>
interface IEventContext
{
    Gardalor.Action_.GenerateEventDelegate GenerateEventDelegate { get; }
    bool IsDisabled { get; }
    IIndexSerializer IndexSerializer { get; }
    IFaceIndexStorage IndexStorage { get; }
    IFaceDatabaseProvider FaceDatabaseProvider { get; }
    // The archive's events, for the reports built on the server (the analyst's tool set's reader; null without one).
    Gardalor.Archiving.IArchiveEventsReader ArchiveEventsReader { get; }
    // The engine, whose storages compare a sought face with the archive's (FindFaceExecutor; null before it is made).
    IFaceRecognitionModule RecognitionModule { get; }
    // The analyst's channel, the one whose archive FindFaceExecutor searches.
    System.Guid ChannelId { get; }
}
