/*
 * Times the span from AddFolder to RemoveFolder with Environment.TickCount and writes a debug line
 * to the DelayArchive logger only when that span exceeds the threshold. AddFolder must run first,
 * since it sets the start.
 */
using System;



internal class ArchiveDelayTimer : IFolderRegistry
{
  public static int DefaultThresholdMs = 0;

  private const int StandardThresholdMs = 1500;

  private int startTicks;
  private readonly int thresholdMs;

  public ArchiveDelayTimer(int startStopwatchTimeMS = StandardThresholdMs)
  {
    // A nonzero DefaultThresholdMs replaces only the standard 1500. With it set to 500, the
    // parameterless constructor gets 500, but an explicit 3000 stays 3000.
    if (DefaultThresholdMs == 0)
    {
      thresholdMs = startStopwatchTimeMS;
    }
    else
    {
      thresholdMs = ((startStopwatchTimeMS == StandardThresholdMs) ? DefaultThresholdMs : startStopwatchTimeMS);
    }
  }

  public void AddFolder(string methodName = "")
  {
    startTicks = Environment.TickCount;
  }

  public void RemoveFolder(string methodName)
  {
    int num = Environment.TickCount - startTicks;
    // The comparison is strict, so a span exactly equal to the threshold is not logged.
    if (num > thresholdMs)
    {
      Logger._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("DelayArchive").LogDebug(string.Format("{0} {1} ms.", methodName, num));
    }
  }
}
