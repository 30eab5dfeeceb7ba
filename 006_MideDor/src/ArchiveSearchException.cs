/*
 * Exception raised when an archive fragment search on the device fails.
 */
using System;

class ArchiveSearchException : Exception
{
    public ArchiveSearchException()
    {
    }

    public ArchiveSearchException(string message) : base(message)
    {
    }
}
