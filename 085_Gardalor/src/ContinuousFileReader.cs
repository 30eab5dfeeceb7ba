/*
 * Passes each written read request straight to the callback given at construction, and keeps a
 * batch array and a reading status that outside code sets and reads. Once Dispose has run, the
 * Batches and ReadingStatus getters and WriteRecord throw ObjectDisposedException, while the
 * setters still accept values.
 */
using System;
using Gardalor.NewArchive;
using FileReadingParameters = ReadParams; // what a read asks for, under its built name

class ContinuousFileReader : IDisposable, IDataWriter
{
    private readonly Action<FileReadingParameters> continueReading;
    /// <summary>
    /// Starts as an empty array, so the getter returns non-null until Dispose runs or null is
    /// assigned.
    /// </summary>
    private RecordBatch[] batches = new RecordBatch[0];
    private FileReadingStatuses readingStatus;
    /// <summary>
    /// Volatile so that a Dispose on one thread is seen by the disposed checks on other threads
    /// without a lock.
    /// </summary>
    private volatile bool disposed;

    public RecordBatch[] Batches
    {
        get
        {
            if (disposed)
            {
                throw new ObjectDisposedException("FileContiniusReader");
            }
            return batches;
        }
        set
        {
            batches = value;
        }
    }

    public FileReadingStatuses ReadingStatus
    {
        get
        {
            if (disposed)
            {
                throw new ObjectDisposedException("FileContiniusReader");
            }
            return readingStatus;
        }
        set
        {
            readingStatus = value;
        }
    }

    public ContinuousFileReader(Action<FileReadingParameters> continueReading)
    {
        if (continueReading == null)
        {
            throw new ArgumentNullException("continueReading");
        }
        this.continueReading = continueReading;
    }

    public void WriteRecord(FileReadingParameters fileReadingParameters)
    {
        if (disposed)
        {
            throw new ObjectDisposedException("FileContiniusReader");
        }

        // The callback runs synchronously on the caller's thread, and any exception it throws
        // reaches the caller.
        continueReading(fileReadingParameters);
    }

    public void Dispose()
    {
        batches = null;
        disposed = true;
    }
}
