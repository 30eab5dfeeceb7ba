/// <summary>
/// Supplies a constant registry key path through IRegistryKey, joined from two literals; each
/// doubled backslash is one path separator.
/// </summary>
public class RegistryKeyProvider : IRegistryKey, Gardalor.IService
{
    public string KeyPath
    {
        get
        {
            return
                "SOFTWARE\\Brirarel\\BrirarelClientUpdate" +
                "_Ultra";
        }
    }
}
