using System;

/// <summary>
/// Tells who listens that the archive stored a frame: the logic drive it went to, its kind of media and its thinning
/// layer (the archive engine raises it for each frame its drive writers report saved).
/// </summary>
public static class ArchiveFrameEvents
{
    public static event Action<Guid, Gardalor.NewArchive.MediaTypes, int> FrameSaved;

    public static void RaiseFrameSaved(Guid logicDriveId, Gardalor.NewArchive.MediaTypes mediaType, int layer)
    {
        var handler = FrameSaved;
        if (handler != null)
            handler(logicDriveId, mediaType, layer);
    }
}
