/*
 * Holds an installation type fixed at construction and returns it through
 * IInstallationTypeProvider.
 */
using Gardalor.Server;

public class InstallationTypeHolder : Gardalor.IService, IInstallationTypeProvider
{
    private InstallationTypes _installationType;

    /// <summary>
    /// No setter exists, so the value stays as passed here.
    /// </summary>
    public InstallationTypeHolder(InstallationTypes installationType)
    {
        _installationType = installationType;
    }

    public InstallationTypes GetInstallationType() { return _installationType; }
}
