/*
 * Job object limits: working-set bounds, limit flags, active process count, affinity, priority and
 * scheduling classes, and process and job memory limits.
 */
using System;
using Basic.Utils;

public struct JobLimitInformation {
	public long MinimumWorkingSetSize;
	public long MaximumWorkingSetSize;
	public ChildProcessTracker.JOB_OBJECT_LIMIT LimitFlags;
	public UIntPtr ActiveProcessLimit;
	public UIntPtr Affinity;
	public uint PriorityClass;
	public long ProcessMemoryLimit;
	public uint JobMemoryLimit;
	public uint SchedulingClass;
}
