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
}
