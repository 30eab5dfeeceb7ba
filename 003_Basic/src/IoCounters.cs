/// <summary>
/// Mirrors the Windows IO_COUNTERS block: read, write and other operation and byte totals.
/// </summary>
public struct IoCounters
{
  public ulong ReadOperations;
  public ulong WriteOperations;
  public ulong OtherOperations;
  public ulong ReadBytes;
  public ulong WriteBytes;
  public ulong OtherBytes;
}
