/*
 * Handles an authenticated REST request named api. It resolves a resource from the URL path,
 * attaches the query parameters and the caller's user info, then builds and sends the response. A
 * concurrent-save failure of the config storage becomes HTTP 409 Conflict, and any other exception
 * becomes a generic server error.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Rest;
using Gardalor.Rest.User;

[RawRequestProcessorRegInfo(RequestName = "api", RequestProcessorType = typeof(ApiRequestProcessor), NeedAuth = true)]
internal class ApiRequestProcessor : ApiRequestProcessorBase
{
	private static readonly IMcLogger _log = ErrorReporter.GetLogger("RestApi");

	private readonly CommonConfig _multiServerConfig;
	private readonly IApiRequestContext _apiRequestContext;
	private readonly RestWorkerInfoKeeper _restWorkerInfoKeeper = new RestWorkerInfoKeeper();

	/// <summary>
	/// Возвращает новый обработчик RestAPI запроса
	/// </summary>
	/// <param name="apiRequestContext"></param>
	/// <param name="provider"></param>
	public ApiRequestProcessor(IApiRequestContext apiRequestContext, IConfigService provider) 
		: base(_log, true)
	{
		_apiRequestContext = apiRequestContext;
		// The common config is read once here, so every request this instance handles builds user
		// info from this snapshot.
		_multiServerConfig = provider.Config.GetConfig();
	}

	public override void ProcessRequest()
	{
		object response;
		try
		{
			_log.LogDebug($"Start ({GetClientInfo().GetAddress()} | {GetClientInfo().GetMonitorId()})");

			var requestPath = GetClientInfo().GetUrl().AbsolutePath;
			var resource = GetResource(_apiRequestContext, requestPath);

			resource.RequestQueryParameters = new QueryLineParameters(GetRequestUrl());

			var infoForRest = _restWorkerInfoKeeper.CreateUserInfoForRest(User, _multiServerConfig);
			resource.UserInfo = infoForRest;

			// Query parameters and user info must be set on the resource before this call.
			response = GetResponse(resource);
		}
		catch (ConfigStorageConfigurationSaveException x)
		{
			var message = $"Concurrent config modification is detected ({GetClientInfo().GetAddress()} | {GetClientInfo().GetMonitorId()})";
			response = GetRestServerError(HttpStatusCode.Conflict, message, x, true);
		}
		catch (Exception x)
		{
			response = GetRestServerError(x);
		}
		// This line runs after success and after both error paths, so exactly one response is sent
		// per request.
		SendResponse(response);
	}
}
