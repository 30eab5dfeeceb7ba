using System;
using System.Collections.Generic;

/// <summary>
/// The records of one table of one archive database waiting to be saved (DbSaverBase.TableBuffers), and the time
/// the buffer was last reset, from which the saver judges the age of the records.
/// </summary>
public class RecordBuffer
{
    /// <summary>
    /// The waiting records, oldest first.
    /// </summary>
    public readonly Queue<ArchiveDbData> Frames;

    /// <summary>
    /// When the buffer was last reset or saved (UTC).
    /// </summary>
    public DateTime LastResetTime { get; set; }

    public RecordBuffer(int capacity)
    {
        Frames = new Queue<ArchiveDbData>(capacity);
    }

    /// <summary>
    /// Number of waiting records.
    /// </summary>
    public int Count
    {
        get { return Frames.Count; }
    }

    public void Add(ArchiveDbData record)
    {
        Frames.Enqueue(record);
    }

    /// <summary>
    /// Drops the waiting records and starts the age clock again.
    /// </summary>
    public void Reset()
    {
        Frames.Clear();
        LastResetTime = DateTime.UtcNow;
    }
}
