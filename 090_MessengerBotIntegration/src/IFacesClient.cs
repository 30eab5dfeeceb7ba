/*
 * Asynchronous contract for person and group operations. Each call takes an AuthInfo plus its own
 * parameter object and returns a PayloadWrapper. The wrapper is typed by its result where the call
 * yields data.
 */
using System.Threading.Tasks;
using Gardalor;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using MessengerBotIntegration.SmartAssistant.Types;

public interface IFacesClient
{
    Task<PayloadWrapper<FacesPortion>> GetPersons(AuthInfo authInfo, GetPersonsRequestParameters requestParameters);

    Task<PayloadWrapper<FacesPortion>> GetPersonsByName(AuthInfo authInfo, GetPersonsByNameRequestParameters requestParameter);

    Task<PayloadWrapper<DetailedPersonDescription>> GetPerson(AuthInfo authInfo, GetPersonRequestParameters requestParameters);

    /// <summary>
    /// The payload is an AddPersonCommandResult value, either Ok or a named reason such as
    /// FaceBlurred or MaxPersonInDbReached.
    /// </summary>
    Task<PayloadWrapper<AddPersonCommandResult>> AddPerson(AuthInfo authInfo, AddPersonRequestParameters requestParameters);

    /// <summary>
    /// The non-generic PayloadWrapper carries no typed payload, unlike the query calls.
    /// </summary>
    Task<PayloadWrapper> DeletePerson(AuthInfo authInfo, DeletePersonRequestParameters requestParameters);

    Task<PayloadWrapper<FacesGroupsPortion>> GetGroups(AuthInfo authInfo, GetGroupsRequestParameters requestParameters);

    Task<PayloadWrapper<DetailedGroupDescription>> GetGroup(AuthInfo authInfo, GetGroupRequestParameters requestParameters);

    Task<PayloadWrapper> UpdatePersonGroup(AuthInfo authInfo, UpdatePersonGroupRequestParameters requestParameters);
}
