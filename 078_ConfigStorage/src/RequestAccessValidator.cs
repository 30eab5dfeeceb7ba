/*
 * Decides whether an authenticated user may use a channel, returning null to allow a request or an
 * exception that describes the refusal. Channel access depends on the user's group not appearing
 * in that channel's forbidden list in the common configuration, with separate lists for live video
 * and for archive. GetConfig reads the configuration from the storage status first and falls back
 * to the config storage service. Command, configuration and sound checks use group permission
 * flags instead, and the archive and configuration checks also accept the super user.
 */
using System;
using Gardalor;
using Gardalor.IpDevices.Commands;
using Gardalor.Config;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.RealTimeFrameProviding;
using Localization;

internal class RequestAccessValidator : RequestValidator, IService
{
    private readonly IAuthorizator _authorizator;
    private readonly IServiceInitializer _configStorgeService;
    private readonly IConfigServiceHost _serverProvidingService;
    public RequestAccessValidator(IAuthorizator authorizator, IServiceInitializer configStorageService, IConfigServiceHost serverProvidingService)
    {
        if (authorizator == null)
            throw new ArgumentNullException("authorizator");
        if (configStorageService == null)
            throw new ArgumentNullException("configStorageService");
        if (serverProvidingService == null)
            throw new ArgumentNullException("serverProvidingService");

        _authorizator = authorizator;
        _serverProvidingService = serverProvidingService;
        _configStorgeService = configStorageService;
    }

    /// <summary>
    /// An exception and a null result from the storage status are treated alike, and both lead to
    /// the fallback; the final result can still be null, which IsAccessSuccess treats as no access.
    /// </summary>
    CommonConfig GetConfig()
    {
        CommonConfig result = null;
        try
        {
            result = _configStorgeService.StorageStatus.GetConfig();
        }
        catch (Exception) { }

        if (result == null)
            result = _serverProvidingService.ConfigStorageService.GetConfig();

        return result;
    }

    /// <summary>
    /// checkArchive selects the archive forbidden list instead of the live one. A missing
    /// configuration, a missing binding for the channel, or the user's group in the chosen list all
    /// deny access.
    /// </summary>
    bool IsAccessSuccess(Guid channelId, User user, bool checkArchive)
    {
        var config = GetConfig();

        var bindings = config?.ChannelsBindings[channelId];
        if (checkArchive)
        {
            if (bindings is null || bindings.ForbiddenGroupsArchive.Contains(user.Group)) return false;
        }
        else
        {
            if (bindings is null || bindings.ForbiddenGroupsRT.Contains(user.Group)) return false;
        }
        
        return true;
    }

    public Exception ValidateProxyRequest(ProxyRequest serverRequest, ClientConnection clientData)
    {
        return ValidateChannelAccess(serverRequest.AuthInfo, serverRequest.ChannelId, clientData);
    }

    /// <summary>
    /// Checks only group permission flags, not channel bindings. Switching manual recording needs
    /// CanManageRec, and PTZ needs CanPTZ to be exactly true, so an unset value denies; any other
    /// command type passes once the user is authenticated.
    /// </summary>
    public Exception ValidateChannelCommandRequest(AuthInfo authInfo, ChannelCommand channelCommand, ClientConnection clientData)
    {
        var authenticatedUser = _authorizator.TryGetAuthenticatedUser(authInfo);
        if (authenticatedUser == null)
            return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

        if (authenticatedUser != null &&
            ((channelCommand is SwitchManualRecCommand && !authenticatedUser.Group.CanManageRec) ||
             (channelCommand is PtzCommand && authenticatedUser.Group.CanPTZ != true)))
        {
            return new ServerRequestErrorException(Localization.Strings.Common.MsgNotAuthorizated);
        }

        return null;
    }

    public Exception ValidateProxyServerLiveStreamedRequest(ProxyServerStreamedRequest serverRequest, ClientConnection clientData)
    {
        return ValidateChannelAccess(serverRequest.AuthInfo, serverRequest.ChannelId, clientData);
    }

    /// <summary>
    /// Used for live streams and proxy requests. There is no super-user bypass here: the user must
    /// authenticate, and the live forbidden list decides.
    /// </summary>
    public Exception ValidateChannelAccess(AuthInfo authInfo, Guid channelId, ClientConnection clientData)
    {
        var authenticatedUser = _authorizator.TryGetAuthenticatedUser(authInfo);
        if (authenticatedUser == null)
            return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

        if (!IsAccessSuccess(channelId, authenticatedUser, false))
            return new GardalorException(Localization.Strings.Common.MsgNotAuthorizated);

        return null;
    }

    public Exception ValidateDeviceArchiveFramesRequest(ProxyDeviceArchiveFramesRequest serverRequest, ClientConnection clientData)
    {
        return ValidateArchiveAccess(serverRequest.AuthInfo, serverRequest.ChannelId, clientData);
    }

    public Exception ValidateDeviceArchiveFragmentsRequest(ProxyDeviceArchiveFragmentsRequest serverRequest, ClientConnection clientData)
    {
        return ValidateArchiveAccess(serverRequest.AuthInfo, serverRequest.ChannelId, clientData);
    }

    public Exception ValidateCommonArchiveRequest(ServerRequest serverRequest, ClientConnection clientData)
    {
        return ValidateArchiveAccess(serverRequest.AuthInfo, serverRequest.ChannelId, clientData);
    }
    
    /// <summary>
    /// The super user is allowed before any user lookup or channel check. Any exception thrown
    /// during the checks is logged and returned as the refusal.
    /// </summary>
    public Exception ValidateArchiveAccess(AuthInfo authInfo, Guid channelId, ClientConnection clientData)
    {
        try
        {
            if (_authorizator.AuthenticateSuperUser(authInfo))
                return null;
            
            var authenticatedUser = _authorizator.TryGetAuthenticatedUser(authInfo);
            if (authenticatedUser == null)
                return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

            if (!IsAccessSuccess(channelId, authenticatedUser, true))
                return new GardalorException(Localization.Strings.Common.MsgNotAuthorizated);

            return null;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex.ToString());
            return ex;
        }

    }

    /// <summary>
    /// Every channel in the search must pass the archive check, and the first forbidden channel
    /// refuses the whole request. The lookup result goes straight to IsAccessSuccess; any exception
    /// from the checks is logged and returned as the refusal.
    /// </summary>
    public Exception ValidateInteractiveSearchRequest(InteractiveSearchRequest serverRequest, ClientConnection clientData)
    {
        try
        {
            var authenticatedUser = _authorizator.TryGetAuthenticatedUser(serverRequest.AuthInfo);

            foreach (var channelParams in serverRequest.SearchParams.ChannelParams)
            {
                var id = channelParams.Channel;
                if (!IsAccessSuccess(id, authenticatedUser, true))
                    return new ServerAccessDeniedException(serverRequest.GetType().Name);
            }

            return null;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex.ToString());
            return ex;
        }
    }


    /// <summary>
    /// A user whose group has CanConfigure set to true passes. Anyone else must authenticate as the
    /// super user, or the wrong-authentication error is returned.
    /// </summary>
    public Exception ValidateConfigRequest(ServerRequest serverRequest, ClientConnection clientData)
    {
        var authenticatedUser = _authorizator.TryGetAuthenticatedUser(serverRequest.AuthInfo);
        if (authenticatedUser != null && authenticatedUser.Group != null && authenticatedUser.Group.CanConfigure == true)
            return null;

        if (!_authorizator.AuthenticateSuperUser(serverRequest.AuthInfo))
            return new ServerRequestErrorException(Localization.Strings.Common.MsgWrongAuthentificate);

        return null;
    }
    /// <summary>
    /// Only the starting channel is checked, against its archive forbidden list.
    /// </summary>
    public Exception ValidateGroupTrackingStartRequest(CrossCameraTrackingStartRequest serverRequest, ClientConnection clientData)
    {
        try
        {
            var authenticatedUser = _authorizator.TryGetAuthenticatedUser(serverRequest.AuthInfo);

            var channelId = serverRequest.Parameters.ChannelId;
            if (!IsAccessSuccess(channelId, authenticatedUser, true))
                return new ServerAccessDeniedException(serverRequest.GetType().Name);

            return null;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex.ToString());
            return ex;
        }
    }

    /// <summary>
    /// Follows the same rule as the interactive search: each channel in the step's parameters needs
    /// archive access.
    /// </summary>
    public Exception ValidateGroupTrackingProcessStepRequest(CrossCameraTrackingProcessStepRequest serverRequest, ClientConnection clientData)
    {
        try
        {
            var authenticatedUser = _authorizator.TryGetAuthenticatedUser(serverRequest.AuthInfo);

            foreach (var channelParams in serverRequest.SearchParams.ChannelParams)
            {
                var id = channelParams.Channel;
                if (!IsAccessSuccess(id, authenticatedUser, true))
                    return new ServerAccessDeniedException(serverRequest.GetType().Name);
            }

            return null;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex.ToString());
            return ex;
        }
    }

    /// <summary>
    /// Refuses only a found user whose group exists and does not have CanReceiveSound set to true.
    /// When no user is found, or the user has no group, sound is allowed; an exception yields
    /// false.
    /// </summary>
    public bool CanReceiveSound(ServerRequest request, ClientConnection clientData)
    {
        try
        {
            var authenticatedUser = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            if (authenticatedUser != null && authenticatedUser.Group != null && authenticatedUser.Group.CanReceiveSound != true)
                return false;

            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Live access for an already resolved user, decided by the live forbidden list.
    /// </summary>
    public bool CanGetRtVideo(User user, Guid channelId, ClientConnection clientData)
    {
        return IsAccessSuccess(channelId, user, false);
    }

    /// <summary>
    /// Takes a group instead of a user and applies the archive rule of IsAccessSuccess directly: a
    /// missing configuration or binding, or the group in the archive forbidden list, denies access.
    /// </summary>
    public bool CanGetArchiveVideo(UserGroup group, Guid channelId, ClientConnection clientData)
    {
        var config = GetConfig();

        var bindings = config?.ChannelsBindings[channelId];
        if (bindings is null || bindings.ForbiddenGroupsArchive.Contains(group)) return false;
        return true;
    }
}
