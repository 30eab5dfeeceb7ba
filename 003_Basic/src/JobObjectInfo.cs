/*
 * Combines job limits and I/O counters with peak memory and working-set values.
 */
using System;

public struct JobObjectInfo {
	public JobLimitInformation LimitInformation;
	public IoAccountingCounters IoCounters;
	public UIntPtr PeakProcessMemory;
	public UIntPtr PeakJobMemory;
	public UIntPtr MinimumWorkingSet;
	public UIntPtr MaximumWorkingSet;
}
