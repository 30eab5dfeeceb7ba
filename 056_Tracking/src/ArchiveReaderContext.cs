/*
 * Holds the two values a reader of archived events needs, the events reader and the channel GUID,
 * as plain settable properties without validation.
 */
using System;
using System.Diagnostics;
using Gardalor.Archiving;

public class ArchiveReaderContext
{
    /// <summary>
    /// Hiding the backing fields from the debugger leaves only the properties visible when
    /// inspecting an instance.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IArchiveEventsReader _archiveReader;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _channel;

    public IArchiveEventsReader ArchiveReader
    {
        get
        {
            return _archiveReader;
        }
        set
        {
            _archiveReader = value;
        }
    }

    public Guid Channel
    {
        get
        {
            return _channel;
        }
        set
        {
            _channel = value;
        }
    }
}
