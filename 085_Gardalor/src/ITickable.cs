/// <summary>
/// Contract for objects advanced by parameterless Tick calls.
/// </summary>
interface ITickable
{
	void Tick();
}
