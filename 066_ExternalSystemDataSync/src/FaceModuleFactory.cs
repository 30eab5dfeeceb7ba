/*
 * Keeps settings, URL and session id. Each OpenSessionAsync call creates and validates a new
 * FaceModuleClient, so each opened session owns its own HttpClient.
 */
using System;
using System.Threading.Tasks;
using ExternalSystemDataSync.Settings;

internal class FaceModuleFactory : IModuleSessionOpener
{
	private readonly Guid _sessionId;
	private readonly string _url;
	private readonly ModuleSettings _settings;

	public FaceModuleFactory(ModuleSettings settings, string url, Guid sessionId)
	{
		_url = url;
		_settings = settings;
		_sessionId = sessionId;
	}

	public async Task<IModuleSession> OpenSessionAsync()
	{
		return await FaceModuleClient.CreateAsync(_settings, _url, _sessionId);
	}
}
