using System;

/// <summary>
/// Which event tables a field of an archive event is kept in: the event type's own (special) table, the unified
/// log table shared by all event types, or both.
/// </summary>
[Flags]
public enum EventSaveOptions
{
    SpecialLog = 1,
    UnifiedLog = 2,
}
