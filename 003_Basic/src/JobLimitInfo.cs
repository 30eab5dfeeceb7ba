/*
 * Basic job limits: user time per process and per job, limit flags, working set bounds, active
 * process count, affinity, priority and scheduling class.
 */
using System;
using Basic.Utils;

public struct JobLimitInfo
{
    public long PerProcessUserTimeLimit;
    public long PerJobUserTimeLimit;
    public ChildProcessTracker.JOB_OBJECT_LIMIT LimitFlags;
    public UIntPtr MinWorkingSetSize;
    public UIntPtr MaxWorkingSetSize;
    public uint ActiveProcessLimit;
    public UIntPtr Affinity;
    public uint PriorityClass;
    public uint SchedulingClass;
}
