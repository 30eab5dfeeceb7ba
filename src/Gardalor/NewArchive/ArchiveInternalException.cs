using System;

namespace Gardalor.NewArchive
{
    /// <summary>
    /// A fault inside the archive's storage layer (a write on a read-only drive, an index not found,
    /// a broken link header), thrown with its message.
    /// </summary>
    internal class ArchiveInternalException : Exception
    {
        public ArchiveInternalException(string message) : base(message)
        {
        }
    }
}
