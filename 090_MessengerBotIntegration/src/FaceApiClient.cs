/*
 * Wraps a REST service that stores faces (persons) and face groups. Each public method rejects
 * null arguments, fills a fresh AuthContext from the caller's AuthInfo, builds a relative path
 * with a query string, and joins it to both the local and the external base address. It then sends
 * the request through RequestAuthorizer with both addresses. Replies are turned into
 * PayloadWrapper results holding the HTTP status, an error message and, on 200, a deserialized
 * payload. UpdatePersonGroup reads a person through GetPerson and then writes the whole record
 * back. AddPerson turns the server's error text into a result enum by matching localized strings.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Util;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Newtonsoft.Json;
using RequestParameters = MessengerBotIntegration.SmartAssistant.RequestParameters;

/// <summary>
/// Keeps no state besides the base addresses, and builds an AuthContext per call, so one call's
/// authorization is never reused by another.
/// </summary>
internal class SmartAssistantFaceApiClient : IFacesClient
{
	/// <summary>
	/// Base local and external addresses, set once in the constructor. Every request derives a new
	/// ServerUrls pair from them and leaves this one unchanged.
	/// </summary>
	private readonly ServerUrls _serverUrls;

	public SmartAssistantFaceApiClient(ServerUrls serverUrls)
	{
		_serverUrls = serverUrls;
	}

	/// <summary>
	/// Requests one portion of the person list. For example, Portion 2 and Module "m" give
	/// "/api/faces?portion=2&amp;module=m". The reply goes through the generic ParseResponse, so
	/// the FacesPortion payload is filled only on status 200.
	/// </summary>
	public async Task<PayloadWrapper<FacesPortion>> GetPersons(AuthInfo authInfo, RequestParameters.GetPersonsRequestParameters personsRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (personsRequestParameters == null)
		{
			throw new ArgumentNullException("personsRequestParameters");
		}
		AuthContext authContext = new AuthContext();
		// Authorize must run before GetAsync because the same context object is handed to it.
		RequestAuthorizer.Authorize(authContext, authInfo);
		string relativeUrl = string.Format("/api/faces?portion={0}&", personsRequestParameters.Portion) + string.Format("module={0}", personsRequestParameters.Module);
		// The local and external URLs share the same relative path. RequestAuthorizer receives
		// both, and the choice between them is made there.
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.GetAsync(authContext, serverUrls);
		return await ParseResponse<FacesPortion>(httpResponse);
	}

	/// <summary>
	/// Searches persons with a filter expression joined by AND. Names go through
	/// Uri.EscapeDataString, and a null name is sent as ''. For example, FirstName "Ann" with the
	/// other names null and MinMatchRatio 0.8 gives filter=first_name='Ann' AND last_name='' AND
	/// patronymic='' AND required_ratio='0.8'. The ratio is formatted by string.Format under the
	/// current culture.
	/// </summary>
	public async Task<PayloadWrapper<FacesPortion>> GetPersonsByName(AuthInfo authInfo, RequestParameters.GetPersonsByNameRequestParameters personsByNameRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (personsByNameRequestParameters == null)
		{
			throw new ArgumentNullException("personsByNameRequestParameters");
		}
		string relativeUrl = string.Format("/api/faces?portion={0}", personsByNameRequestParameters.Portion) + string.Format("&module={0}", personsByNameRequestParameters.Module) + "&filter=" + string.Format("first_name='{0}' AND ", Uri.EscapeDataString(personsByNameRequestParameters.FirstName ?? string.Empty)) + string.Format("last_name='{0}' AND ", Uri.EscapeDataString(personsByNameRequestParameters.LastName ?? string.Empty)) + string.Format("patronymic='{0}' AND ", Uri.EscapeDataString(personsByNameRequestParameters.Patronymic ?? string.Empty)) + string.Format("required_ratio='{0}'", personsByNameRequestParameters.MinMatchRatio);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		// Authorization is done after the URLs here. The order has no effect because neither step
		// uses the other's result.
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		HttpResponseMessage httpResponse = await RequestAuthorizer.GetAsync(authContext, serverUrls);
		return await ParseResponse<FacesPortion>(httpResponse);
	}

	/// <summary>
	/// Fetches one person's full record. For example, PersonId 42 and Module "m" give
	/// "/api/faces/42?module=m". UpdatePersonGroup also calls this method.
	/// </summary>
	public async Task<PayloadWrapper<DetailedPersonDescription>> GetPerson(AuthInfo authInfo, RequestParameters.GetPersonRequestParameters personRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (personRequestParameters == null)
		{
			throw new ArgumentNullException("personRequestParameters");
		}
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		string query = string.Format("module={0}", personRequestParameters.Module);
		string relativeUrl = string.Format("/api/faces/{0}?{1}", personRequestParameters.PersonId, query);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.GetAsync(authContext, serverUrls);
		return await ParseResponse<DetailedPersonDescription>(httpResponse);
	}

	/// <summary>
	/// POSTs the PersonRecord as UTF-8 JSON. It does not use ParseResponse: the body is always read
	/// and passed to GetErrorMessage, so ErrorMessage holds whatever that derives even on success.
	/// The enum result comes from the status code first and from the error text second.
	/// </summary>
	public async Task<PayloadWrapper<AddPersonCommandResult>> AddPerson(AuthInfo authInfo, RequestParameters.AddPersonRequestParameters addPersonRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (addPersonRequestParameters == null)
		{
			throw new ArgumentNullException("addPersonRequestParameters");
		}
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		StringContent content = new StringContent(JsonConvert.SerializeObject(addPersonRequestParameters.PersonRecord), Encoding.UTF8, "application/json");
		string relativeUrl = string.Format("/api/faces?module={0}", addPersonRequestParameters.Module);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.PostAsync(authContext, serverUrls, content);
		// The body is read before the status is checked because GetAddPersonResult needs the error
		// text for any non-200 reply.
		byte[] bytes = await httpResponse.Content.ReadAsByteArrayAsync();
		string @string = Encoding.UTF8.GetString(bytes);
		string errorMessage = GetErrorMessage(@string);
		AddPersonCommandResult payload = GetAddPersonResult(httpResponse.StatusCode, errorMessage);
		return new PayloadWrapper<AddPersonCommandResult>
		{
			Code = httpResponse.StatusCode,
			ErrorMessage = errorMessage,
			Payload = payload
		};
	}

	/// <summary>
	/// Sends a DELETE. Through the non-generic ParseResponse only status 200 counts as success, so
	/// any other code, including other 2xx codes, comes back with an error message taken from the
	/// body.
	/// </summary>
	public async Task<PayloadWrapper> DeletePerson(AuthInfo authInfo, RequestParameters.DeletePersonRequestParameters deletePersonRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (deletePersonRequestParameters == null)
		{
			throw new ArgumentNullException("deletePersonRequestParameters");
		}
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		string relativeUrl = string.Format("/api/faces/{0}", deletePersonRequestParameters.PersonId) + string.Format("?module={0}", deletePersonRequestParameters.Module);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.DeleteAsync(authContext, serverUrls);
		return await ParseResponse(httpResponse);
	}

	/// <summary>
	/// Requests one portion of the group list, built the same way as GetPersons but on
	/// "/api/faces-groups".
	/// </summary>
	public async Task<PayloadWrapper<FacesGroupsPortion>> GetGroups(AuthInfo authInfo, RequestParameters.GetGroupsRequestParameters getGroupsRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (getGroupsRequestParameters == null)
		{
			throw new ArgumentNullException("getGroupsRequestParameters");
		}
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		string relativeUrl = string.Format("/api/faces-groups?portion={0}&", getGroupsRequestParameters.Portion) + string.Format("module={0}", getGroupsRequestParameters.Module);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.GetAsync(authContext, serverUrls);
		return await ParseResponse<FacesGroupsPortion>(httpResponse);
	}

	/// <summary>
	/// Fetches one group's details. For example, GroupId 7 and Module "m" give
	/// "/api/faces-groups/7?module=m".
	/// </summary>
	public async Task<PayloadWrapper<DetailedGroupDescription>> GetGroup(AuthInfo authInfo, RequestParameters.GetGroupRequestParameters getGroupRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (getGroupRequestParameters == null)
		{
			throw new ArgumentNullException("getGroupRequestParameters");
		}
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		string relativeUrl = string.Format("/api/faces-groups/{0}", getGroupRequestParameters.GroupId) + string.Format("?module={0}", getGroupRequestParameters.Module);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.GetAsync(authContext, serverUrls);
		return await ParseResponse<DetailedGroupDescription>(httpResponse);
	}

	/// <summary>
	/// Makes two requests: a GET of the full person, then a PUT of that record with its groups
	/// replaced. The groups are not merged, so an empty GroupsToUpdate leaves the person with no
	/// groups. If the GET does not return 200, its code and message are returned and no PUT is
	/// sent.
	/// </summary>
	public async Task<PayloadWrapper> UpdatePersonGroup(AuthInfo authInfo, RequestParameters.UpdatePersonGroupRequestParameters updatePersonGroupRequestParameters)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}
		if (updatePersonGroupRequestParameters == null)
		{
			throw new ArgumentNullException("updatePersonGroupRequestParameters");
		}
		RequestParameters.GetPersonRequestParameters getPersonRequestParameters = new RequestParameters.GetPersonRequestParameters
		{
			PersonId = updatePersonGroupRequestParameters.PersonId,
			Module = updatePersonGroupRequestParameters.Module
		};
		PayloadWrapper<DetailedPersonDescription> payloadWrapper = await GetPerson(authInfo, getPersonRequestParameters);
		if (payloadWrapper.Code != HttpStatusCode.OK)
		{
			return new PayloadWrapper
			{
				Code = payloadWrapper.Code,
				ErrorMessage = payloadWrapper.ErrorMessage
			};
		}
		DetailedPersonDescription payload = payloadWrapper.Payload;
		// The LINQ query is deferred and only runs when JsonConvert serializes the payload below.
		// For example, GroupsToUpdate with ids 3 and 5 become Groups [{Id 3}, {Id 5}]. The other
		// fields keep the values fetched by GetPerson.
		payload.Groups = from g in updatePersonGroupRequestParameters.GroupsToUpdate
		select new GroupId
		{
			Id = g.Id
		};
		// The PUT needs its own context, because the one created inside GetPerson is not visible
		// here.
		AuthContext authContext = new AuthContext();
		RequestAuthorizer.Authorize(authContext, authInfo);
		StringContent content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
		string relativeUrl = string.Format("/api/faces/{0}", updatePersonGroupRequestParameters.PersonId) + string.Format("?module={0}", updatePersonGroupRequestParameters.Module);
		string localUrl = UrlHelper.CombineUrl(_serverUrls.LocalUrl, new string[]
		{
			relativeUrl
		});
		string externalUrl = UrlHelper.CombineUrl(_serverUrls.ExternalUrl, new string[]
		{
			relativeUrl
		});
		ServerUrls serverUrls = new ServerUrls(localUrl, externalUrl);
		HttpResponseMessage httpResponse = await RequestAuthorizer.PutAsync(authContext, serverUrls, content);
		return await ParseResponse(httpResponse);
	}

	/// <summary>
	/// Always reads the body as UTF-8. On 200 it deserializes the body into TPayload. On any other
	/// code Payload stays at its default and ErrorMessage is filled from the body. A JSON error on
	/// the success path is not caught here and reaches the caller.
	/// </summary>
	private async Task<PayloadWrapper<TPayload>> ParseResponse<TPayload>(HttpResponseMessage httpResponse)
	{
		PayloadWrapper<TPayload> result = new PayloadWrapper<TPayload>();
		result.Code = httpResponse.StatusCode;
		result.ErrorMessage = string.Empty;
		byte[] bytes = await httpResponse.Content.ReadAsByteArrayAsync();
		string @string = Encoding.UTF8.GetString(bytes);
		if (result.Code == HttpStatusCode.OK)
		{
			result.Payload = JsonConvert.DeserializeObject<TPayload>(@string);
			return result;
		}
		result.ErrorMessage = GetErrorMessage(@string);
		return result;
	}

	/// <summary>
	/// For replies with no payload. On 200 the body is never read and ErrorMessage stays empty.
	/// Otherwise the body is decoded only to extract the error text.
	/// </summary>
	private async Task<PayloadWrapper> ParseResponse(HttpResponseMessage httpResponse)
	{
		PayloadWrapper result = new PayloadWrapper();
		result.Code = httpResponse.StatusCode;
		result.ErrorMessage = string.Empty;
		if (result.Code == HttpStatusCode.OK)
		{
			return result;
		}
		byte[] bytes = await httpResponse.Content.ReadAsByteArrayAsync();
		string @string = Encoding.UTF8.GetString(bytes);
		result.ErrorMessage = GetErrorMessage(@string);
		return result;
	}

	/// <summary>
	/// First tries to read the body as a RestErrorDescription and uses its ErrorMessage. If the
	/// body is not valid JSON (JsonException) or deserializes to null, it returns the raw text
	/// prefixed with "ERROR: ". For example, a plain-text body "Bad gateway" gives "ERROR: Bad
	/// gateway".
	/// </summary>
	private string GetErrorMessage(string content)
	{
		RestErrorDescription restErrorDescription;
		try
		{
			restErrorDescription = JsonConvert.DeserializeObject<RestErrorDescription>(content);
		}
		catch (JsonException)
		{
			restErrorDescription = null;
		}
		if (restErrorDescription != null)
		{
			return restErrorDescription.ErrorMessage;
		}
		return string.Format("ERROR: {0}", content);
	}

	/// <summary>
	/// Returns Ok for status 200. Otherwise it checks the error text against localized strings in a
	/// fixed order, and the first substring match wins. A message containing both the blurred and
	/// the too-small texts therefore maps to FaceBlurred. The server's wording must contain these
	/// strings in the same language for any match to happen.
	/// </summary>
	private AddPersonCommandResult GetAddPersonResult(HttpStatusCode statusCode, string errorMessage)
	{
		if (statusCode == HttpStatusCode.OK)
		{
			return AddPersonCommandResult.Ok;
		}
		if (errorMessage.Contains(Localization.Strings.Plugins.FaceRecognitionLight.FaceNotFound))
		{
			return AddPersonCommandResult.FaceNoFound;
		}
		if (errorMessage.Contains(Localization.Strings.Plugins.FaceRecognitionLight.FaceWrongAngle))
		{
			return AddPersonCommandResult.FaceUpsideDown;
		}
		if (errorMessage.Contains(Localization.Strings.Plugins.FaceRecognitionLight.FaceBlurred))
		{
			return AddPersonCommandResult.FaceBlurred;
		}
		if (errorMessage.Contains(Localization.Strings.Plugins.FaceRecognitionLight.FaceLowNorm))
		{
			return AddPersonCommandResult.LowQuality;
		}
		if (errorMessage.Contains(Localization.Strings.Plugins.FaceRecognitionLight.FaceToSmall))
		{
			return AddPersonCommandResult.SmallSize;
		}
		// This string is taken from a different localization section than the face-quality checks
		// above.
		if (errorMessage.Contains(Localization.Strings.FaceRecognitionPlugin.LicenseCountExceed))
		{
			return AddPersonCommandResult.MaxPersonInDbReached;
		}
		// Any non-200 reply whose text matches none of the strings above ends here.
		return AddPersonCommandResult.UnknowError;
	}
}
