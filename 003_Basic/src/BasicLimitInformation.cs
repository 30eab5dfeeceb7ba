/*
 * Mirrors the Windows basic job-object limit block; nuint fields stay pointer-sized, so the layout
 * follows the process bitness.
 */
using Basic.Utils;


public struct BasicLimitInformation
{
  public long PerProcessUserTimeLimit;
  public long PerJobUserTimeLimit;
  public Basic.Utils.ChildProcessTracker.JOB_OBJECT_LIMIT LimitFlags;
  public nuint MinimumWorkingSetSize;
  public nuint MaximumWorkingSetSize;
  public uint ActiveProcessLimit;
  public nuint Affinity;
  public uint PriorityClass;
  public uint SchedulingClass;
}
