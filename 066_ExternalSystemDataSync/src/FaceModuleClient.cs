/*
 * Opens an authenticated HTTP session to a face module server and exposes its face and group
 * operations as a module session. CreateAsync builds one HttpClient with Basic credentials, shared
 * by a face client and a groups client. It then calls Init, which checks through api/faceconfig
 * that the configured module is listed and enabled, and disposes the client if that check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using ExternalSystemDataSync.Rest;
using ExternalSystemDataSync.Rest.JsonObjects;
using ExternalSystemDataSync.Settings;
using Newtonsoft.Json;

internal class FaceModuleClient : IDisposable, IModuleSession
{
	private readonly string _moduleName;
	private readonly HttpClient _httpClient;
	private readonly string _uri;
	private readonly FacesGroupsClient _groupsClient;
	private readonly FaceApiClient _facesClient;
	private bool _disposed;

	private FaceModuleClient(ModuleSettings settings, string url, Guid sessionId)
	{
		// The mapped module's string form, lowercased, is what IsValidService compares with the
		// server's configuration names; an unmapped ModuleName throws here.
		var module = (settings.ModuleName).ToFaceModule();
		_moduleName = module.ToString().ToLower();

		_uri = $"{url}/";

		// The Basic credential is the login and the MD5 hash of the password, joined by a colon
		// and Base64-encoded from UTF-8 bytes.
		var passwordHelper = MD5Helper.MD5Hash(settings.Password);
		var credentials = $"{settings.Login}:{passwordHelper}";
		var response = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));

		// A request running past 15 seconds surfaces as TaskCanceledException, which Init turns
		// into FileSystemSyncException.
		_httpClient = new HttpClient
		{
			Timeout = TimeSpan.FromMilliseconds(15000)
		};

		// Both sub-clients receive this same HttpClient, so this header applies to all their
		// requests and disposing it ends them too.
		_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", response);
		_groupsClient = new FacesGroupsClient(_moduleName, _uri, sessionId, _httpClient);
		_facesClient = new FaceApiClient(_moduleName, _uri, sessionId, _httpClient);
	}

	public static async Task<FaceModuleClient> CreateAsync(ModuleSettings settings, string url, Guid sessionId)
	{
		var restClient = new FaceModuleClient(settings, url, sessionId);
		try
		{
			// Init can fail after the HttpClient exists, so the catch disposes it and then
			// rethrows the exception unchanged.
			await restClient.Init();
		}
		catch
		{
			restClient.Dispose();
			throw;
		}
		return restClient;
	}

	public void Dispose()
	{
		// Repeated Dispose calls do nothing.
		if (_disposed)
		{
			return;
		}

		_disposed = true;
		_httpClient.Dispose();
	}

	public Task<int> CountBasicFacesAsync() => _facesClient.GetFacesCountAsync();
	public Task<IEnumerable<ExternalPerson>> GetBasicFacesPageAsync(int take, int skip) => _facesClient.GetFacesAsync(take, skip);
	public Task<ExternalPersonWithGroups> FindBasicFaceByNameAsync(string externalId) => _facesClient.GetFaceByExternalIdAsync(externalId);
	public Task AddBasicFaceAsync(ExternalPersonWithGroups person) => _facesClient.AddFaceAsync(person);
	public Task UpdateBasicFaceAsync(ExternalPersonWithGroups person) => _facesClient.UpdateFaceAsync(person);
	public Task DeleteBasicFaceAsync(Guid personId) => _facesClient.DeleteFaceAsync(personId);

	/// <summary>
	/// The Expert face operations are served by the groups client, while the Basic ones above go to
	/// the face API client.
	/// </summary>
	public Task<int> CountExpertFacesAsync() => _groupsClient.GetGroupsCount();
	public Task<IEnumerable<ExternalItem>> GetExpertFacesPageAsync(int take, int skip) => _groupsClient.GetGroups(take, skip);
	public Task<ColoredExternalItem> FindExpertFaceByNameAsync(string groupId) => _groupsClient.GetGroupByExternalId(groupId);
	public Task<ColoredExternalItem> CreateExpertFaceAsync(string groupName = null) => _groupsClient.CreateGroupByName(groupName);
	public Task AddExpertFaceAsync(ColoredExternalItem group) => _groupsClient.AddGroup(group);
	public Task UpdateExpertFaceAsync(ColoredExternalItem group) => _groupsClient.UpdateGroup(group);
	public Task DeleteExpertFaceAsync(Guid groupId) => _groupsClient.DeleteGroup(groupId);

	private async Task Init()
	{
		try
		{
			var url = $"{_uri}api/faceconfig";
			var result = await _httpClient.GetStringAsync(url);
			var faceConfigurations = JsonConvert.DeserializeObject<FacesModulesConfigurations>(result);
			// Passes when at least one entry has the module's lowercased name and is enabled.
			var selectedService = faceConfigurations.FacesModuleConfigurationsCollection.Any(m => IsValidService(m));

			if (!selectedService)
			{
				throw new FaceModuleException("Selected module is disabled on server.");
			}
		}
		catch (Exception ex)
		{
			// The disabled-module exception is rethrown as is, so the generic wrapping below does
			// not replace its message.
			if (ex is FaceModuleException)
			{
				throw;
			}
			if (ex is HttpRequestException || ex is TaskCanceledException)
			{
				throw new FileSystemSyncException("An exception occured while try to connect to Face module", ex);
			}
			throw new FaceModuleException("An exception occured while try to connect to Face module", ex);
		}
	}

	private bool IsValidService(FacesModuleConfiguration service) => service.Name == _moduleName && service.Enabled;
}
