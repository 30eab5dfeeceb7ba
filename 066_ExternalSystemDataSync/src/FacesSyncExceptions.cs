/*
 * Exception types for synchronization failures: SyncException derives from
 * SynchronizationException and FileSystemSyncException from SyncException, and each forwards an
 * optional message and inner exception to its base constructor.
 */
using System;
using Gardalor.ExternalSystemSync;

class SyncException : SynchronizationException
{
    public SyncException()
    {
    }

    public SyncException(string message) : base(message)
    {
    }
    
    public SyncException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

class FileSystemSyncException : SyncException
{
    public FileSystemSyncException()
    {
    }

    public FileSystemSyncException(string message) : base(message)
    {
    }

    public FileSystemSyncException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
