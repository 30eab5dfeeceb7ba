/// <summary>
/// Unsigned 64-bit counts of read, write and other operations and bytes.
/// </summary>
public struct IoAccountingCounters {
	public ulong ReadOperations;
	public ulong WriteOperations;
	public ulong OtherOperations;
	public ulong ReadBytes;
	public ulong WriteBytes;
	public ulong OtherBytes;
}
