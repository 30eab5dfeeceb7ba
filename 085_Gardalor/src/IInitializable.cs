/// <summary>
/// Declares a single parameterless initialization step for implementing types.
/// </summary>
internal interface IInitializable
{
	void Initialize();
}
