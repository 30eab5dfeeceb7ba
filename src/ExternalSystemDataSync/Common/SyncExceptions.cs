using System;
using Gardalor.ExternalSystemSync;

namespace ExternalSystemDataSync.Common
{
    /// <summary>The external system cannot be reached: the synchronization pass stops and is tried again.</summary>
    public class ExternalSystemConnectionException : SynchronizationException
    {
        public ExternalSystemConnectionException(string message) : base(message)
        {
        }

        public ExternalSystemConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>The external system refused or failed one request: the person or group is skipped.</summary>
    public class ExternalSystemException : SynchronizationException
    {
        public ExternalSystemException(string message) : base(message)
        {
        }

        public ExternalSystemException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A group of the external system cannot be synchronized: it is skipped.</summary>
    public class GroupSyncException : SynchronizationException
    {
        public GroupSyncException(string message) : base(message)
        {
        }
    }

    /// <summary>A person's data of the external system cannot be used: the person is skipped.</summary>
    public class PersonDataException : SynchronizationException
    {
        public PersonDataException(string message) : base(message)
        {
        }
    }
}

/// <summary>The face module refused or failed a request of the synchronization.</summary>
class FaceModuleException : SyncException
{
    public FaceModuleException(string message) : base(message)
    {
    }

    public FaceModuleException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

/// <summary>The face module's answer is not the one asked for (an error status, or another object).</summary>
class JsonParsingException : SyncException
{
    public JsonParsingException(string message) : base(message)
    {
    }
}
