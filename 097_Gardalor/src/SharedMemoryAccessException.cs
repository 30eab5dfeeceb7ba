using Gardalor;

/// <summary>
/// A shared-memory block cannot be read or written: its memory was closed by its creator, an index lies outside
/// it, or its lock could not be had in time.
/// </summary>
public class SharedMemoryAccessException : GardalorException
{
	public SharedMemoryAccessException(string message) : base(message)
	{
	}
}
