/// <summary>
/// Adds no members of its own; all behavior comes from ConfigHostBase.
/// </summary>
public class ConfigDefaults : ConfigHostBase
{
}
