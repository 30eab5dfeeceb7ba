/// <summary>
/// Thread entry callback that receives its ThreadArguments.
/// </summary>
public delegate void ThreadEntryCallback(ThreadArguments threadArgs);
