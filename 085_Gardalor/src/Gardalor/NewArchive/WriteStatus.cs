namespace Gardalor.NewArchive
{
	/// <summary>
	/// The outcome of writing one chunk to the archive (ChunksWriter, AsyncCombiner's WriteRecord): written, failed,
	/// written in part, no record to write to, written in a simulation, and the two final states, in the database and on
	/// disk. Written from its callers (issue 25).
	/// </summary>
	internal enum WriteStatus
	{
		Ok,
		Failed,
		Incomplete,
		NoRecord,
		SimulationOk,
		WrittenToDb,
		WrittenToDisk
	}
}
