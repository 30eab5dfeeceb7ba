/*
 * Decides whether a client request may proceed. Request checks return null to allow it or an
 * Exception object describing the refusal, and a few bool checks cover sound and video. Each check
 * first resolves the user from the request's AuthInfo through the authorizator. Channel-level
 * checks then look up the channel's bindings in the current CommonConfig and ask whether the
 * user's group is forbidden real-time or archive access. The config comes from the synchronized
 * config storage, falling back to the single-server config when that read throws or yields null.
 */
using System;
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Authorization;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

internal class AccessValidator : IService, RequestValidator
{
	private readonly IAuthorizator _authorizator;
	private readonly IConfigSynchronizer _configStorageService;
	private readonly IConfigService _serverProvidingService;

	public AccessValidator(IAuthorizator authorizator,
		IConfigSynchronizer configStorageService,
		IConfigService serverProvidingService)
	{
		if (authorizator == null)
			throw new ArgumentNullException(nameof(authorizator));
		if (configStorageService == null)
			throw new ArgumentNullException(nameof(configStorageService));
		if (serverProvidingService == null)
			throw new ArgumentNullException(nameof(serverProvidingService));

		_authorizator = authorizator;
		_serverProvidingService = serverProvidingService;
		_configStorageService = configStorageService;
	}

	/// <summary>
	/// Returns null when neither source has a config, which callers treat as access denied.
	/// Exceptions from the storage reader are swallowed so that the single-server reader is tried
	/// instead.
	/// </summary>
	private CommonConfig GetConfig()
	{
		CommonConfig config = null;
		try
		{
			config = _configStorageService.ConfigStorageReader.GetConfig();
		}
		catch (Exception)
		{
		}
		if (config == null)
		{
			config = _serverProvidingService.SingleServerConfigReader.TryGetSingleServerConfig()?.Config;
		}
		return config;
	}

	/// <summary>
	/// A missing config or missing binding denies access, and checkArchive selects which of the two
	/// forbidden checks applies. There is no superuser bypass here, so callers that want one check
	/// it first.
	/// </summary>
	private bool IsAccessSuccess(Guid channelId, User user, bool checkArchive)
	{
		var chanelBindings = GetConfig()?.ChannelsBindings[channelId];

		if (checkArchive)
		{
			if (chanelBindings == null || chanelBindings.IsArchiveForbidden(user.Group))
			{
				return false;
			}
		}
		else
		{
			if (chanelBindings == null || chanelBindings.IsRealTimeForbidden(user.Group))
			{
				return false;
			}
		}

		return true;
	}

	public Exception ValidateProxyRequest(ProxyRequest request, ClientConnection clientData)
	{
		return ValidateAuthorizedUserAccess(request.AuthInfo, request.ChannelId, clientData);
	}

	public Exception ValidateChannelCommandRequest(AuthInfo authInfo, ChannelCommand channelCommand, ClientConnection clientData)
	{
		var user = _authorizator.TryGetAuthenticatedUser(authInfo);
		if (user == null)
			return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);
		// Only manual recording switches and PTZ commands need a group permission. Any other
		// command passes for an authenticated user, and no channel binding is consulted.
		if ((channelCommand is SwitchManualRecCommand && !user.Group.CanManageRec) || (channelCommand is PtzCommand && !user.Group.CanPTZ))
			return new ServerRequestErrorException(Localization.Strings.Common.MsgNotAuthorizated);
		return null;
	}

	public Exception ValidateProxyServerLiveStreamedRequest(ProxyServerStreamedRequest request, ClientConnection clientData)
	{
		return ValidateAuthorizedUserAccess(request.AuthInfo, request.ChannelId, clientData);
	}

	/// <summary>
	/// This is the real-time check. Unlike ValidateArchiveAccess, superuser credentials are not
	/// accepted on their own: they must still resolve to a user whose group is not forbidden on the
	/// channel.
	/// </summary>
	public Exception ValidateAuthorizedUserAccess(AuthInfo authInfo, Guid channelId, ClientConnection clientData)
	{
		var user = _authorizator.TryGetAuthenticatedUser(authInfo);
		if (user == null)
			return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);
		if (!IsAccessSuccess(channelId, user, checkArchive: false))
			return new GardalorException(Localization.Strings.Common.MsgNotAuthorizated);
		return null;
	}

	public Exception ValidateDeviceArchiveFramesRequest(ProxyDeviceArchiveFramesRequest request, ClientConnection clientData)
	{
		return ValidateArchiveAccess(request.AuthInfo, request.ChannelId, clientData);
	}

	public Exception ValidateDeviceArchiveFragmentsRequest(ProxyDeviceArchiveFragmentsRequest request, ClientConnection clientData)
	{
		return ValidateArchiveAccess(request.AuthInfo, request.ChannelId, clientData);
	}

	public Exception ValidateCommonArchiveRequest(ServerRequest request, ClientConnection clientData)
	{
		return ValidateArchiveAccess(request.AuthInfo, request.ChannelId, clientData);
	}

	/// <summary>
	/// A superuser passes before any user lookup or channel check. Exceptions thrown along the way
	/// are logged and returned as the refusal rather than rethrown, so callers still get a value.
	/// </summary>
	public Exception ValidateArchiveAccess(AuthInfo authInfo, Guid channelId, ClientConnection clientData)
	{
		try
		{
			if (_authorizator.AuthenticateSuperUser(authInfo))
				return null;

			var user = _authorizator.TryGetAuthenticatedUser(authInfo);
			if (user == null)
				return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);
			if (!IsAccessSuccess(channelId, user, checkArchive: true))
				return new GardalorException(Localization.Strings.Common.MsgNotAuthorizated);
			return null;
		}
		catch (Exception e)
		{
			ErrorReporter.WriteError(e.ToString());
			return e;
		}
	}

	public Exception ValidateInteractiveSearchRequest(InteractiveSearchRequest request, ClientConnection clientData)
	{
		try
		{
			var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
			// Every channel in the search must allow archive access. The first forbidden channel
			// ends the loop with an access-denied error naming the request type, and an empty
			// channel list passes.
			foreach (var interactiveSearchChannelParams in request.SearchParams.ChannelParams)
			{
				var channelId = interactiveSearchChannelParams.Channel;
				if (!IsAccessSuccess(channelId, user, checkArchive: true))
					return new ServerAccessDeniedException(request.GetType().Name);
			}
			return null;
		}
		catch (Exception e)
		{

			ErrorReporter.WriteError(e.ToString());
			return e;
		}
	}

	public Exception ValidateConfigRequest(ServerRequest request, ClientConnection clientData)
	{
		// A user whose group can configure passes. Otherwise the request is accepted only if
		// AuthInfo authenticates as superuser, and a user with a null group also falls through to
		// that superuser check.
		var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
		if (user != null && user.Group != null && user.Group.CanConfigure)
			return null;
		if (!_authorizator.AuthenticateSuperUser(request.AuthInfo))
			return new ServerRequestErrorException(Localization.Strings.Common.MsgWrongAuthentificate);
		return null;
	}

	// Like its step sibling and RequestAccessValidator's start method; 107's start processor calls it.
	public Exception ValidateGroupTrackingStartRequest(CrossCameraTrackingStartRequest request, ClientConnection clientData)
	{
		try
		{
			var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
			if (!IsAccessSuccess(request.Parameters.ChannelId, user, checkArchive: true))
				return new ServerAccessDeniedException(request.GetType().Name);
			return null;
		}
		catch (Exception e)
		{
			ErrorReporter.WriteError(e.ToString());
			return e;
		}
	}

	public Exception ValidateGroupTrackingProcessStepRequest(CrossCameraTrackingProcessStepRequest request, ClientConnection clientData)
	{
		try
		{
			var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
			// Applies the same per-channel archive check as the interactive search validation to
			// the step's search parameters.
			foreach (var interactiveSearchChannelParams in request.SearchParams.ChannelParams)
			{
				var channelId = interactiveSearchChannelParams.Channel;
				if (!IsAccessSuccess(channelId, user, checkArchive: true))
					return new ServerAccessDeniedException(request.GetType().Name);
			}
			return null;
		}
		catch (Exception e)
		{

			ErrorReporter.WriteError(e.ToString());
			return e;
		}
	}

	public bool CanReceiveSound(ServerRequest request, ClientConnection clientData)
       {
		try
		{
			// If no user matches, only a superuser may receive sound. A user with no group is
			// allowed, and a group is refused only when its CanReceiveSound flag is false. Any
			// exception denies sound.
			var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
               if (user == null)
                   return _authorizator.AuthenticateSuperUser(request.AuthInfo);
               if (user.Group != null && !user.Group.CanReceiveSound)
                   return false;
               return true;
		}
		catch (Exception e)
		{

			ErrorReporter.WriteError(e.ToString());
               return false;
		}
       }

       public bool CanGetRtVideo(User user, Guid channelId, ClientConnection clientData)
	{
		return IsAccessSuccess(channelId, user, checkArchive: false);
	}

	/// <summary>
	/// Performs the same binding lookup as IsAccessSuccess with checkArchive true, but takes the
	/// group directly instead of a user.
	/// </summary>
	public bool CanGetArchiveVideo(UserGroup group, Guid channelId, ClientConnection clientData)
	{
		var chanelBindings = GetConfig()?.ChannelsBindings[channelId];
		if (chanelBindings == null || chanelBindings.IsArchiveForbidden(group))
		{
			return false;
		}
		return true;
	}
}
