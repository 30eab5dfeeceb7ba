/// <summary>
/// Declares no members of its own, so it behaves exactly like ModuleBase.
/// </summary>
public class DefaultModule : ModuleBase
{
}
