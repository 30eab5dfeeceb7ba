/// <summary>
/// Extends the service contract with one Register call, which receives a provider, a connection
/// tracker, a license checker and backup settings.
/// </summary>
internal interface IConfigStorageService: Gardalor.IService
{
	void Register(IConfigProvider configObjectsValidator, ConnectionTimeTracker timedServersConnectionsInformer, VideowallLicenseChecker флагЛицензииСерверВидеостен, IBackupSettings flagValueProvider);
}
