/// <summary>
/// Mirrors the Windows extended job-object limit block: basic limits, I/O counters and memory
/// limits.
/// </summary>
public struct ExtendedLimitInformation
{
  public BasicLimitInformation BasicLimitInfo;
  public IoCounters IoInfo;
  public nuint ProcessMemoryLimit;
  public nuint JobMemoryLimit;
  public nuint PeakProcessMemoryUsed;
  public nuint PeakJobMemoryUsed;
}
