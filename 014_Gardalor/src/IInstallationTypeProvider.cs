/// <summary>
/// Tells which kind of installation the server runs in.
/// </summary>
public interface IInstallationTypeProvider
{
	Gardalor.Server.InstallationTypes GetInstallationType();
}
