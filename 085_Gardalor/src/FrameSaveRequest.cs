using Gardalor.NewArchive;

/// <summary>
/// A chunk handed to the archive to be stored (ArchiveManager2.SaveFrameIfEnabled makes it, SaveFrame applies its Chunk to
/// the archive set).
/// </summary>
internal class FrameSaveRequest
{
	public FrameSaveRequest(MediaChunk chunk)
	{
		Chunk = chunk;
	}

	public MediaChunk Chunk { get; private set; }
}
