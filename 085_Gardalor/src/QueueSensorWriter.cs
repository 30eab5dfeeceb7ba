/*
 * Pairs a write status with an archive header, using an empty header by default. It also defines a
 * batch policy that treats a batch as full at 1000 items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;

class WriteEntry
{
    public readonly WriteStatus Status;
    public readonly ArchiveHeader Header;

    public WriteEntry(WriteStatus status) : this(status, new ArchiveHeader()) // вызов конструктора ниже
    {}

    public WriteEntry(WriteStatus status, ArchiveHeader id)
    {
        Status = status;

        Header = id;
    }
}

class LargeBatchPolicy : BatchPolicy
{
    protected override bool IsBatchFull(IEnumerable<IntPtr> a)
    {
        return a.Count() >= 1000;
    }
}
