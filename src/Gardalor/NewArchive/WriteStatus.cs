namespace Gardalor.NewArchive
{
	/// <summary>
	/// The outcome of writing one chunk to the archive (ChunksWriter, AsyncCombiner's WriteRecord): written, failed,
	/// written in part, no file to write to (the writer then opens a new file and tries once more:
	/// ArchiveWriteHelpers.IsTerminalStatus, whose WrittenToDb is NoRecord), written in a simulation, and WrittenToDisk,
	/// which no built writer returns.
	/// </summary>
	internal enum WriteStatus
	{
		Ok,
		Failed,
		Incomplete,
		NoRecord,
		SimulationOk,
		WrittenToDisk
	}
}
