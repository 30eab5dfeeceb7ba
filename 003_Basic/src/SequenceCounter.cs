/// <summary>
/// Hands out even numbers from 16386 upward in steps of two using Interlocked.Add, and goes back to
/// 16384 after returning 32768.
/// </summary>
internal static class SequenceCounter
{
	private const int MinValue = 16384;
	private const int MaxValue = 32768;

	private static int _currentPortNumber = MinValue;

	public static int NextSequence()
	{
		int _port = System.Threading.Interlocked.Add(ref _currentPortNumber, 2);
		if (_port == MaxValue)
		{
			System.Threading.Interlocked.Exchange(ref _currentPortNumber, MinValue);
		}

		return _port;
	}
}
