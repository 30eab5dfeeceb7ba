using System.Threading;

/// <summary>
/// The frame memory's counts over the whole process (every BytesMemoryManager), as the server's statistics log
/// reports them: blocks handed out (Counter1), blocks given back (Counter2), blocks in use now (Counter3) and
/// requests refused for lack of room (Counter4).
/// </summary>
public static class ProcessingCounters
{
	private static int _allocated;
	private static int _released;
	private static int _refused;

	public static int Counter1
	{
		get { return Volatile.Read(ref _allocated); }
	}

	public static int Counter2
	{
		get { return Volatile.Read(ref _released); }
	}

	public static int Counter3
	{
		get { return Counter1 - Counter2; }
	}

	public static int Counter4
	{
		get { return Volatile.Read(ref _refused); }
	}

	internal static void CountAllocated()
	{
		Interlocked.Increment(ref _allocated);
	}

	internal static void CountReleased()
	{
		Interlocked.Increment(ref _released);
	}

	internal static void CountRefused()
	{
		Interlocked.Increment(ref _refused);
	}
}
