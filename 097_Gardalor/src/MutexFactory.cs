using System.IO.MemoryMappedFiles;
using System.Threading;

/// <summary>
/// Makes the named objects the decoding server and its clients share across processes: the memory-mapped files
/// frames cross in, the events that lock them and the mutexes that order the clients' commands.
/// </summary>
internal sealed class MutexFactory
{
	private static readonly MutexFactory Instance = new MutexFactory();

	private readonly PlatformProvider _provider = new PlatformProvider();

	public static MutexFactory GetInstance()
	{
		return Instance;
	}

	public PlatformProvider GetPlatformProvider()
	{
		return _provider;
	}

	public PlatformProvider GetProvider()
	{
		return _provider;
	}

	internal sealed class PlatformProvider
	{
		/// <summary>
		/// An auto-reset event: one waiter passes per signal, so it serves as a lock across processes.
		/// </summary>
		public EventWaitHandle CreateEventWaitHandle(string name, bool initialState)
		{
			return new EventWaitHandle(initialState, EventResetMode.AutoReset, name);
		}

		public MemoryMappedFile CreateSharedMemoryFile(string name, int capacity)
		{
			return MemoryMappedFile.CreateOrOpen(name, capacity, MemoryMappedFileAccess.ReadWrite);
		}

		public Mutex CreateMutex(string name, out bool createdNew)
		{
			return new Mutex(false, name, out createdNew);
		}
	}
}
