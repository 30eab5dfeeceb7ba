/*
 * Groups basic job limits, I/O counters, memory limits and peak memory use in one value.
 */
using System;

public struct ExtendedJobLimitInfo
{
    public JobLimitInfo BasicLimits;
    public IoCounters IoCounters;
    public UIntPtr ProcessMemoryLimit;
    public UIntPtr JobMemoryLimit;
    public UIntPtr PeakProcessMemoryUsed;
    public UIntPtr PeakJobMemoryUsed;
}
