using System;

/// <summary>
/// Random numbers shared by the threads of the process (one generator, used under a lock).
/// </summary>
internal static class RandomHelper
{
    private static readonly Random Random = new Random();

    /// <summary>
    /// A number from minValue (included) to maxValue (excluded).
    /// </summary>
    public static int GetRandomNumber(int minValue, int maxValue)
    {
        lock (Random)
        {
            return Random.Next(minValue, maxValue);
        }
    }
}
