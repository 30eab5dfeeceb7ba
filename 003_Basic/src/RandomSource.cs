/*
 * Shares one Random among all callers and locks it on each call, since Random is not thread-safe.
 */
using System;

public static class RandomSource
{
	private static readonly Random _random = new Random();

	/// <summary>
	/// maxValue is exclusive.
	/// </summary>
	public static int NextRandom(int minValue, int maxValue)
	{
		lock (_random)
		{
			return _random.Next(minValue, maxValue);
		}
	}

	public static int NextRandom()
	{
		lock (_random)
		{
			return _random.Next();
		}
	}

	public static byte[] NextRandomBytes(int count)
	{
		lock (_random)
		{
			var bytes = new byte[count];
			_random.NextBytes(bytes);
			return bytes;
		}
	}
}
