using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ExternalSystemDataSync.Rest.JsonObjects;
using Newtonsoft.Json;

/// <summary>
/// The face module's persons (REST api/faces of the server), as FaceModuleClient reads and writes them: those of one
/// synchronization (its id is their external_sys_id), by page or by their external id, added, updated and deleted.
/// Errors are wrapped as FacesGroupsClient wraps them.
/// </summary>
internal class FaceApiClient
{
    private readonly string _moduleId;
    private readonly string _serverAddress;
    private readonly Guid _sysId;
    private readonly HttpClient _httpClient;

    public FaceApiClient(string moduleId, string serverAddress, Guid sysId, HttpClient httpClient)
    {
        _moduleId = moduleId;
        _serverAddress = serverAddress;
        _sysId = sysId;
        _httpClient = httpClient;
    }

    public Task<int> GetFacesCountAsync()
    {
        return Run(async () => (await GetPortionAsync($"offset=0&portion=1&filter=external_sys_id='{_sysId:D}'")).TotalCount, "get faces count");
    }

    public Task<IEnumerable<ExternalPerson>> GetFacesAsync(int offset, int portion)
    {
        return Run(async () => (await GetPortionAsync($"offset={offset}&portion={portion}&filter=external_sys_id='{_sysId:D}'"))
            .Faces.Select(FaceMapper.ToSummaryModel).ToList().AsEnumerable(), "get faces");
    }

    public Task<ExternalPersonWithGroups> GetFaceByExternalIdAsync(string externalId)
    {
        return Run(async () =>
        {
            var filter = $"external_id='{externalId?.Replace("'", "''")}' AND external_sys_id='{_sysId:D}'";
            var portion = await GetPortionAsync("filter=" + Uri.EscapeDataString(filter));
            if (portion.TotalCount > 1)
                throw new JsonParsingException($"An error occured while get face {externalId}. Found {portion.TotalCount} items.");
            if (portion.TotalCount == 0)
                return null;
            var response = await _httpClient.GetStringAsync($"{_serverAddress}api/faces/{portion.Faces.First().Id:D}?module={_moduleId}");
            return FaceMapper.ToDetailModel(JsonConvert.DeserializeObject<DetailedFaceDescription>(response));
        }, $"get face with External ID={externalId}");
    }

    public Task AddFaceAsync(ExternalPersonWithGroups person)
    {
        return Send(HttpMethod.Post, $"{_serverAddress}api/faces?module={_moduleId}", person, "add face");
    }

    public Task UpdateFaceAsync(ExternalPersonWithGroups person)
    {
        return Send(HttpMethod.Put, $"{_serverAddress}api/faces/{person.Id:D}?module={_moduleId}", person, "update face");
    }

    public Task DeleteFaceAsync(Guid personId)
    {
        return Send(HttpMethod.Delete, $"{_serverAddress}api/faces/{personId:D}?module={_moduleId}", null, "delete face");
    }

    private async Task<FacesPortion> GetPortionAsync(string query)
    {
        var response = await _httpClient.GetStringAsync($"{_serverAddress}api/faces?module={_moduleId}&{query}");
        return JsonConvert.DeserializeObject<FacesPortion>(response);
    }

    private Task Send(HttpMethod method, string requestUri, ExternalPersonWithGroups person, string action)
    {
        return Run(async () =>
        {
            var request = new HttpRequestMessage(method, requestUri);
            if (person != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(FaceMapper.ToDetailDescription(person)), Encoding.UTF8, "application/json");
            var response = await _httpClient.SendAsync(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new JsonParsingException($"{action} error: ({await ResponseReader.ReadErrorMessageAsync(response)})");
            return 0;
        }, action);
    }

    private async Task<T> Run<T>(Func<Task<T>> request, string action)
    {
        try
        {
            return await request();
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException(e, $"An error occured while {action} in face module API={_moduleId}. ");
        }
    }
}
