/// <summary>
/// Supplies one constant registry key path beneath SOFTWARE, written with doubled backslashes as C#
/// escapes.
/// </summary>
public class UpdateRegistryLocation : IRegistryPathSource, Gardalor.IService
{
    public string RegistryPath
    {
        get { return "SOFTWARE\\Brirarel\\BrirarelClientUpdate_Ultra"; }
    }
}
