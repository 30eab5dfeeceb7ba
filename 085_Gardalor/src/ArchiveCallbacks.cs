/*
 * Bundles two handlers supplied at construction and stored unchanged: a parameterless clear
 * action, and a chunk action taking a Guid, a media type and an int.
 */
using System;
using Gardalor.NewArchive;

public class ArchiveCallbacks
{
    public readonly Action clearCallback;
    public readonly Action<Guid, Gardalor.NewArchive.MediaTypes, int> chunkCallback;

    public ArchiveCallbacks(Action plmHandler, Action<Guid, Gardalor.NewArchive.MediaTypes, int> mhHandler)
    {
        clearCallback = plmHandler;
        chunkCallback = mhHandler;
    }
}
