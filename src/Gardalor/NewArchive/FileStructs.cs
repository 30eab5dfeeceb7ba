/*
 * Small status enums for file handling: open and close events, file lifecycle states, read
 * outcomes and write outcomes.
 */
using System;

namespace Gardalor.NewArchive
{
    internal enum EventType
    {
        Open,
        Close
    }

    internal enum FileStatuses
    {
        WritingAndReading,
        Reading,
        WaitingDeletion
    }

    internal enum FileReadingStatuses
    {
        Success,
        ReachEndOfFile,
        ReadErrorOccured,
        NeedDependens
    }

    /// <summary>
    /// Members are distinct bits, so several write outcomes combine into one value, and Success is
    /// 0, meaning no bit is set; for example AbnormalTimeOffset | Skipped is 2 + 4 = 6.
    /// </summary>
    [Flags]
    internal enum WritingStatuses
    {
        Success = 0,
        FileAlreadyClosedForWriting = 1,
        AbnormalTimeOffset = 2,
        Skipped = 4
    }
}
