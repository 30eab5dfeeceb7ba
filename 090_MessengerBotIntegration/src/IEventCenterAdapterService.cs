using System.Threading.Tasks;
using Gardalor;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;

/// <summary>
/// Сервис для доступа к API события КЦ.
/// </summary>
public interface IEventCenterAdapterService
{
    #region Persons

    /// <summary>
    /// Получение списка лиц.
    /// </summary>
    Task<PayloadWrapper<FacesPortion>> GetPersons(AuthInfo authInfo, GetPersonsRequestParameters parameters);

    /// <summary>
    /// Поиск лиц по имени.
    /// </summary>
    Task<PayloadWrapper<FacesPortion>> GetPersonsByName(AuthInfo authInfo, GetPersonsByNameRequestParameters parameters);

    /// <summary>
    /// Получение детальной информации о лице.
    /// </summary>
    Task<PayloadWrapper<DetailedPersonDescription>> GetPerson(AuthInfo authInfo, GetPersonRequestParameters parameters);

    /// <summary>
    /// Добавление лица.
    /// </summary>
    Task<PayloadWrapper<AddPersonCommandResult>> AddPerson(AuthInfo authInfo, AddPersonRequestParameters parameters);

    /// <summary>
    /// Удалить лицо.
    /// </summary>
    Task<PayloadWrapper> DeletePerson(AuthInfo authInfo, DeletePersonRequestParameters parameters);

    #endregion

    #region Groups

    /// <summary>
    /// Получение списка групп.
    /// </summary>
    Task<PayloadWrapper<FacesGroupsPortion>> GetGroups(AuthInfo authInfo, GetGroupsRequestParameters parameters);

    /// <summary>
    /// Получение детальной информации о группе.
    /// </summary>
    Task<PayloadWrapper<DetailedGroupDescription>> GetGroup(AuthInfo authInfo, GetGroupRequestParameters parameters);

    /// <summary>
    /// Изменить группу.
    /// </summary>
    Task<PayloadWrapper> UpdateGroup(AuthInfo authInfo, UpdatePersonGroupRequestParameters parameters);

    #endregion
}
