/// <summary>
/// Contract for integer ids that allocates a fresh one and reserves or releases specific ones.
/// </summary>
interface IIdPool
{
	int AllocateId();
	bool ReserveId(int id);
	bool ReleaseId(int id);
}
