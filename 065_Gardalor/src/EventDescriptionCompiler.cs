using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Gives the settings an event type is kept with when no plug-in or channel setting changes them: those its
/// description declares.
/// </summary>
public static class EventDescriptionCompiler
{
    public static CompiledEventDescription CompileDefault(EventDescription description)
    {
        return new CompiledEventDescription(description.SaveMode);
    }
}

/// <summary>How an event type is kept, as EventDescriptionCompiler worked it out.</summary>
public class CompiledEventDescription
{
    public CompiledEventDescription(EventSaveMode saveMode)
    {
        SaveMode = saveMode;
    }

    public EventSaveMode SaveMode { get; private set; }
}
