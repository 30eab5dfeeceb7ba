/*
 * Holds one archive's info with its record fragments and an IsPending flag, which the loader sets
 * true when no fragment array came from the server; the constructor rejects null info or a null
 * list.
 */
using System;
using System.Collections.Generic;

internal class ArchiveFragmentGroup
{
    public ArchiveInfo ArchiveInfo { get; private set; }

    public List<Gardalor.NewArchive.RecordFragment> Fragments
    {
        get; private set;
    }
    
    public bool IsPending { get; private set; }

    public ArchiveFragmentGroup(ArchiveInfo archiveInfo, List<Gardalor.NewArchive.RecordFragment> achiveFragments, bool needLocalRudesForArchive)
    {
        if (archiveInfo == null)
            throw new ArgumentNullException("archiveInfo");
        if (achiveFragments == null)
            throw new ArgumentNullException("achiveFragments");

        ArchiveInfo = archiveInfo;
        Fragments = achiveFragments;
        IsPending = needLocalRudesForArchive;
    }
}
