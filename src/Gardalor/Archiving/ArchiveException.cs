using System;

namespace Gardalor.Archiving
{
    /// <summary>
    /// Thrown when an archived frame cannot be made: its frame type or encoding has no raw frame
    /// (FrameServiceFactory.CreateRawFrame), or an archive read cannot be made as asked (ArchiveReaderFactory).
    /// </summary>
    public class ArchiveException : Exception
    {
        public ArchiveException(string message)
            : base(message)
        {
        }
    }
}
