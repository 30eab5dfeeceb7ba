using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Localization;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using ExternalSystemDataSync.Rest.JsonObjects;
using Common;

internal class FacesGroupsClient
{
    private readonly string _moduleId;
    private readonly string _serverAddress;
    private readonly Guid _sysId;
    private readonly HttpClient _httpClient;

    public FacesGroupsClient(string moduleId, string serverAddress, Guid sysId, HttpClient httpClient)
    {
        _moduleId = moduleId;
        _serverAddress = serverAddress;
        _sysId = sysId;
        _httpClient = httpClient;
    }

    /// <summary>
    /// Получить количество групп в модуле лиц.
    /// 
    /// Метод: GET
    /// URL: http://server:8080/api/faces-groups?offset=0&portion=1&module=moduleId&filter=external_sys_id='sysId'
    /// Вернет количество найденых групп, либо 0, если групп не найдено.
    /// </summary>
    public async Task<int> GetGroupsCount()
    {
        try
        {
            // portion=1 keeps the reply small, since only TotalCount is used and it covers all
            // matching groups, not just the one returned. The :D format gives the hyphenated form
            // without braces that the filter compares against.
            string requestUri = $@"{_serverAddress}api/faces-groups?offset=0&portion=1&module={_moduleId}&filter=external_sys_id='{_sysId:D}'";
            FacesGroupsPortion groupsPortion =
                JsonConvert.DeserializeObject<FacesGroupsPortion>(await _httpClient.GetStringAsync(requestUri));
            
            return groupsPortion.TotalCount;
        }
        catch (Exception e)
        {
            // Errors already raised by the face module pass through unchanged. Everything else is
            // wrapped with the module id so the caller can tell which module failed.
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException(e, $"An error occured while get groups count from face module API={_moduleId}.");
        }
    }

    /// <summary>
    /// Получить группы(краткие описания) из модуля лиц
    /// 
    /// Метод: GET
    /// URL: http://server:8080/api/faces-groups?offset=0&portion=50&module=moduleId&filter=external_sys_id='sysId'
    /// Вернет список кратких описаний групп(без перечисления входящих в группу объектов)
    /// </summary>
    /// <param name="offset"></param>
    /// <param name="portion">- размер порции которую нужно вернуть. Для того чтобы вернуть все данные, нужно запустить метод несколько раз и установить в параметре offset нужное смещение</param>
    /// <returns></returns>
    public async Task<IEnumerable<ExternalItem>> GetGroups(int offset, int portion)
    {
        try
        {
            // Unlike the lookups below, this filter is sent without percent-encoding. It holds
            // only the Guid, quotes and '='.
            string requestUri = $@"{_serverAddress}api/faces-groups?" +
                                $@"offset={offset}&portion={portion}&module={_moduleId}&filter=external_sys_id='{_sysId:D}'";
            string response = await _httpClient.GetStringAsync(requestUri);

            var groupsPortion = JsonConvert.DeserializeObject<FacesGroupsPortion>(response);
            List<ExternalItem> result = new List<ExternalItem>();
            // An empty page gives an empty list, which signals the end when paging forward by
            // offset.
            foreach (var groupDescription in groupsPortion.Groups)
            {
                result.Add(GroupMapper.ToSummaryModel(groupDescription));
            }
            return result;
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException(e, $"An error occured while get groups from face module API={_moduleId}.");
        }
    }

    /// <summary>
    /// Получить группу из модуля лиц по внешнему идентификатору
    /// 
    /// Вернет детальное описание группы, либо null если группа с таким Id не найдена.
    /// </summary>
    /// <param name="externalId"></param>
    public async Task<ColoredExternalItem> GetGroupByExternalId(string externalId)
    {
        try
        {
            // The external key is matched only within this system's groups, so equal keys from
            // other systems do not collide.
            string filter = $"external_id='{EscapeFilterLiteral(externalId)}' AND external_sys_id='{_sysId:D}'";

            return await FindGroups(filter, externalId);
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException
                (e, $"An error occured while get group with External ID={externalId} from face module API={_moduleId}.");
        }
    }

    /// <summary>
    /// Получить группу из модуля лиц по имени
    /// 
    /// Вернет детальное описание группы, либо null если группа с таким именем не найдена.
    /// </summary>
    /// <param name="groupName"></param>
    public async Task<ColoredExternalItem> GetGroupByName(string groupName)
    {
        try
        {
            // The name lookup is not limited to this system's groups, so a group with the same
            // name from another system counts toward the more-than-one check.
            string filter = $"group_name='{EscapeFilterLiteral(groupName)}'";

            return await FindGroups(filter, groupName);
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException
                (e, $"An error occured while get group {groupName} from face module API={_moduleId}.");
        }
    }

    /// <summary>
    /// Добавить группу
    ///
    /// Метод: POST
    /// URL: http://server:8080/api/faces-groups?module=moduleId
    /// тело запроса: объект группы в формате JSON см. статью "Описание формата групп"
    /// </summary>
    /// <param name="group">Описание группы</param>
    public async Task AddGroup(ColoredExternalItem group)
    {
        try
        {
            DetailedGroupDescription detailedGroupDescription = GroupMapper.ToDetailDescription(group);
            StringContent content = new StringContent(JsonConvert.SerializeObject(detailedGroupDescription), System.Text.Encoding.UTF8, "application/json");
            
            string requestUri = $@"{_serverAddress}api/faces-groups?module={_moduleId}";
            var response = await _httpClient.PostAsync(requestUri, content);

            // Only 200 counts as success. Any other 2xx status is also treated as a failure and
            // its body is read as an error message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string error = await ResponseReader.ReadErrorMessageAsync(response);
                throw new JsonParsingException($"Add group error: ({error})");
            }

            //Тело ответа в случае успешного добавления - объект группы, из модуля лиц.
            string json = await response.Content.ReadAsStringAsync();
            DetailedGroupDescription responseDescription = JsonConvert.DeserializeObject<DetailedGroupDescription>(json);
            // The reply is checked against the sent external key to confirm that the module stored
            // the group that was sent.
            if (responseDescription.ExternalId != detailedGroupDescription.ExternalId)
            {
                throw new JsonParsingException($"Add group error. Validate result.");
            }
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            // The message uses group fields, so a null group would fail here as well as inside the
            // try block.
            throw ExceptionExtensions.WrapException
                (e, $"An error occured while add group to face module API={_moduleId} " +
                 $"Group ID: {group.Id}, name; {group.Name}, external ID: {group.ExternalKey}.");
        }
    }

    /// <summary>
    /// Обновить группу
    ///
    /// Метод: PUT
    /// URL: http://server:8080/api/faces-groups/{idGroup}?module=moduleId
    /// тело запроса: объект группы в формате JSON см. статью "Описание формата групп"
    /// </summary>
    /// <param name="group">Описание группы</param>
    public async Task UpdateGroup(ColoredExternalItem group)
    {
        try
        {
            DetailedGroupDescription detailedGroupDescription = GroupMapper.ToDetailDescription(group);
            StringContent content = new StringContent(JsonConvert.SerializeObject(detailedGroupDescription), System.Text.Encoding.UTF8, "application/json");
            
            // The group's database Id picks the target in the URL. The external key is not used
            // for this.
            string requestUri = $@"{_serverAddress}api/faces-groups/{group.Id:D}?module={_moduleId}";
            var response = await _httpClient.PutAsync(requestUri, content);
            
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string error = await ResponseReader.ReadErrorMessageAsync(response);
                throw new JsonParsingException($"Update group error: ({error})");
            }

            //Тело ответа в случае успешного обновления - объект группы, из модуля лиц.
            string json = await response.Content.ReadAsStringAsync();
            DetailedGroupDescription responseDescription = JsonConvert.DeserializeObject<DetailedGroupDescription>(json);
            // An update is checked by Id rather than external key, because the Id is what the PUT
            // addressed.
            if (responseDescription.Id != detailedGroupDescription.Id)
            {
                throw new JsonParsingException($"Update group error. Validate result.");
            }
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException
            (e, $"An error occured while update group in face module API={_moduleId}. " +
             $"Group ID: {group.Id}, name; {group.Name}, external ID: {group.ExternalKey}.");
        }
    }

    /// <summary>
    /// Удалить группу.
    /// 
    /// Метод: DELETE
    /// URL: http://server:8080/api/faces-groups/{idGroup}?module=moduleId
    /// </summary>
    /// <param name="groupId">DB ID у группы</param>
    public async Task DeleteGroup(Guid groupId)
    {
        try
        {
            string requestUri = $@"{_serverAddress}api/faces-groups/{groupId:D}?module={_moduleId}";
            var response = await _httpClient.DeleteAsync(requestUri);

            // Deleting needs no reply body; the status alone decides the outcome.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string error = await ResponseReader.ReadErrorMessageAsync(response);
                throw new JsonParsingException($"Delete group error: ({error})");
            }
        }
        catch (Exception e)
        {
            if (ExceptionExtensions.IsFaceModuleException(e)) { throw; }
            throw ExceptionExtensions.WrapException
                (e, $"An error occured while try to delete group from face module API, " +
                 $"module: {_moduleId}. Group ID= {groupId}");
        }
    }

    /// <summary>
    /// Найти группу в модуле лиц
    /// 
    /// Метод: GET
    /// URL: http://server:8080/api/faces-groups?module=moduleId&filter=filterExpression
    /// Вернет детальное описание группы, либо null если группа не найдена.
    /// </summary>
    /// <summary>
    /// Экранирует одинарные кавычки в строковом литерале выражения фильтра.
    /// </summary>
    private static string EscapeFilterLiteral(string value)
    {
        // Doubling a single quote keeps the value inside its quoted filter literal, e.g. O'Brien
        // becomes O''Brien. A null value stays null and ends up as an empty literal.
        return value?.Replace("'", "''");
    }

    /// <param name="filter"></param>
    /// <param name="groupKey"></param>
    private async Task<ColoredExternalItem> FindGroups(string filter, string groupKey)
    {
        // The whole filter is percent-encoded because it carries spaces, quotes, '=' and AND,
        // which would otherwise break the query string. Here no offset or portion is sent, so the
        // reply's default paging applies.
        string requestUri = $@"{_serverAddress}api/faces-groups?module={_moduleId}&filter={Uri.EscapeDataString(filter)}";

        //Получаем краткое описание группы из модуля лиц(нужен что-бы получить id группы)
        FacesGroupsPortion shortGroupsPortion =
            JsonConvert.DeserializeObject<FacesGroupsPortion>(await _httpClient.GetStringAsync(requestUri));
        //Если в ответ пришло больше одной группы- это ошибка.
        if (shortGroupsPortion.TotalCount > 1)
        {
            throw new JsonParsingException($"An error occured while get group {groupKey}. Found {shortGroupsPortion.TotalCount} items.");
        }
        //Группа не найдена, выходим.
        if (shortGroupsPortion.TotalCount == 0)
        {
            return null;
        }

        //Получаем детальное описание группы
        string detailsUri = $@"{_serverAddress}api/faces-groups/{shortGroupsPortion.Groups.First().Id}?module={_moduleId}";
        string response = await _httpClient.GetStringAsync(detailsUri);
        // An empty body means the group was not returned between the two requests or the module
        // answered nothing. It is treated as an error, not as "not found".
        if (string.IsNullOrEmpty(response))
        {
            throw new JsonParsingException($"An error occured while get detailed group description for External ID={groupKey}" +
                                           $"from face module API={_moduleId}");
        }

        //Возвращаем объект описывающий группу
        return GroupMapper.ToDetailModel(JsonConvert.DeserializeObject<DetailedGroupDescription>(response));
    }

    /// <summary>A new group of this synchronization with the name only (no external key), added to the face module.</summary>
    public async Task<ColoredExternalItem> CreateGroupByName(string groupName)
    {
        var group = new ColoredExternalItem(Guid.NewGuid(), null, groupName, null, _sysId.ToString("D"), DateTime.UtcNow, null);
        await AddGroup(group);
        return group;
    }
}
