/*
 * Supplies one constant registry key path rooted under SOFTWARE, backslashes escaped.
 */
using Gardalor;

public class UpdateRegistrySettings : IUpdateSettings, IService
{
    public string RegistryKeyPath()
    {
        return "SOFTWARE\\Macroscop\\MacroscopClientUpdate";
    }
}
