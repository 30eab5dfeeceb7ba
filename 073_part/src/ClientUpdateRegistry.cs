/// <summary>
/// Gives client update settings a constant registry key path under the SOFTWARE key.
/// </summary>
public class ClientUpdateRegistry : ClientUpdateSettingsBase, Gardalor.IService
{
    public string RegistryKeyPath
    {
        get { return "SOFTWARE\\Macroscop\\MacroscopClientUpdate"; }
    }
}
