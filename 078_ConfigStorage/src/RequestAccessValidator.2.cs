/*
 * Decides whether an authenticated caller may use a camera's live stream or archive, send channel
 * commands, run search and tracking, change configuration or receive sound. Each Validate method
 * returns null to allow a request and returns an exception object to deny it, instead of throwing.
 * Per-channel checks go through IsAccessSuccess. It reads the channel's bindings from the current
 * CommonConfig and denies when the user's group is forbidden for live or archive viewing.
 * GetConfig asks the config storage service first and falls back to the single-server service.
 */
using System;

using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

using ConfigStorage.RequestProcessors;
using Localization;

internal class RequestAccessValidator : ConfigStorageServiceBase, IService
{
    private readonly IAuthorizator m_authorizator;

    private readonly IConfigStorageService m_configStorageService;

    private readonly ISingleServerConfigService m_serverProvidingService;

    /// <summary>
    /// All three dependencies are required. A null argument throws at construction, so later checks
    /// can dereference the fields without guards.
    /// </summary>
    public RequestAccessValidator(
        IAuthorizator authorizator, 
        IConfigStorageService configStorageService, 
        ISingleServerConfigService serverProvidingService)
    {
        if (authorizator == null)
        {
            throw new ArgumentNullException("authorizator");
        }

        if (configStorageService == null)
        {
            throw new ArgumentNullException("configStorageService");
        }

        if (serverProvidingService == null)
        {
            throw new ArgumentNullException("serverProvidingService");
        }

        this.m_authorizator = authorizator;
        this.m_configStorageService = configStorageService;
        this.m_serverProvidingService = serverProvidingService;
    }

    /// <summary>
    /// Any exception from the storage service is swallowed and treated like a null result, so the
    /// single-server provider is asked instead. An exception from that fallback call is not caught
    /// here and reaches the caller.
    /// </summary>
    private CommonConfig GetConfig()
    {
        CommonConfig config = null;
        try
        {
            config = this.m_configStorageService.ConfigProvider.GetConfig();
        }
        catch (Exception)
        {
        }

        if (config == null)
        {
            config = this.m_serverProvidingService.ConfigProvider.GetConfig();
        }

        return config;
    }

    /// <summary>
    /// Denies when no config or no bindings entry is available for the channel. Also denies when
    /// the user's group is in the forbidden list for the chosen mode: checkArchive false tests
    /// live-view groups, true tests archive groups. A channel whose lists forbid no group allows
    /// every user.
    /// </summary>
    private bool IsAccessSuccess(Guid channelId, User user, bool checkArchive)
    {
        ChannelBindings binds = GetConfig()?.ChannelsBindings[channelId];
        if (!checkArchive)
        {
            if (binds == null || binds.ForbiddenGroupsRT.Contains(user.Group))
            {
                return false;
            }
        }
        else
        {
            if (binds == null || binds.ForbiddenGroupsArchive.Contains(user.Group))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Proxy requests are checked as live camera access on the request's channel.
    /// </summary>
    public Exception ValidateProxyRequest(ProxyRequest request, ClientData clientData)
    {
        return this.ValidateCameraRequest(request.AuthInfo, request.ChannelId, clientData);
    }

    /// <summary>
    /// Only two command kinds are restricted: manual-recording switches need CanManageRec, and PTZ
    /// commands need CanPTZ to be exactly true. Any other command passes once the user is
    /// authenticated, and no superuser path exists here.
    /// </summary>
    public Exception ValidateChannelCommandRequest(AuthInfo authInfo, ChannelCommand channelCommand, ClientData clientData)
    {
        User user = this.m_authorizator.TryGetAuthenticatedUser(authInfo);
        if (user == null)
        {
            return new IncorrectLoginOrPasswordException(Strings.Common.MsgWrongAuthentificate);
        }

        // Управление записью
        if (channelCommand is SwitchManualRecCommand && !user.Group.CanManageRec)
        {
            return new ServerRequestErrorException(Strings.Common.MsgNotAuthorizated);
        }

        // Управление PTZ
        if (channelCommand is PtzCommand && user.Group.CanPTZ != true)
        {
            return new ServerRequestErrorException(Strings.Common.MsgNotAuthorizated);
        }

        return null;
    }

    public Exception ValidateProxyServerLiveStreamedRequest(ProxyServerStreamedRequest request, ClientData clientData)
    {
        return this.ValidateCameraRequest(request.AuthInfo, request.ChannelId, clientData);
    }

    /// <summary>
    /// Live access has no superuser shortcut. The caller must resolve to a User whose group is not
    /// forbidden for real-time viewing of the channel.
    /// </summary>
    public Exception ValidateCameraRequest(AuthInfo authInfo, Guid channelId, ClientData clientData)
    {
        User user = this.m_authorizator.TryGetAuthenticatedUser(authInfo);
        if (user == null)
        {
            return new IncorrectLoginOrPasswordException(Strings.Common.MsgWrongAuthentificate);
        }

        if (!this.IsAccessSuccess(channelId, user, false))
        {
            return new GardalorException(Strings.Common.MsgNotAuthorizated);
        }

        return null;
    }

    public Exception ValidateDeviceArchiveFramesRequest(ProxyDeviceArchiveFramesRequest request, ClientData clientData)
    {
        return ValidateCommonArchiveRequest(request, clientData);
    }

    public Exception ValidateDeviceArchiveFragmentsRequest(ProxyDeviceArchiveFragmentsRequest request, ClientData clientData)
    {
        return ValidateCommonArchiveRequest(request, clientData);
    }

    /// <summary>
    /// Frame and fragment requests share this path, taking auth info and channel from the common
    /// ServerRequest fields.
    /// </summary>
    public Exception ValidateCommonArchiveRequest(ServerRequest request, ClientData clientData)
    {
        return ValidateArchiveAccess(request.AuthInfo, request.ChannelId, clientData);
    }

    /// <summary>
    /// A superuser bypasses channel bindings entirely. Otherwise the user is resolved and checked
    /// against archive-forbidden groups. Exceptions from authentication or config access are logged
    /// and returned as the denial rather than propagating.
    /// </summary>
    public Exception ValidateArchiveAccess(AuthInfo authInfo, Guid channelId, ClientData clientData)
    {
        try
        {
            if (this.m_authorizator.AuthenticateSuperUser(authInfo))
            {
                return null;
            }

            User user = this.m_authorizator.TryGetAuthenticatedUser(authInfo);
            if (user == null)
            {
                return new IncorrectLoginOrPasswordException(Strings.Common.MsgWrongAuthentificate);
            }

            if (!this.IsAccessSuccess(channelId, user, true))
            {
                return new GardalorException(Strings.Common.MsgNotAuthorizated);
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.LogErrorColored(ex.ToString());
            return ex;
        }

        return null;
    }

    /// <summary>
    /// Every channel in the search must allow archive access. The first forbidden channel ends the
    /// loop and denies the whole request, while an empty channel list allows it. If authentication
    /// fails, user is null, so the group lookup inside IsAccessSuccess throws for a channel with
    /// bindings; the catch logs that exception and returns it.
    /// </summary>
    public Exception ValidateInteractiveSearchRequest(InteractiveSearchRequest request, ClientData clientData)
    {
        try
        {
            User user = this.m_authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            foreach (InteractiveSearchChannelParams searchChannelParams in request.SearchParams.ChannelParams)
            {
                Guid channelId = searchChannelParams.Channel;
                if (!this.IsAccessSuccess(channelId, user, true))
                {
                    return new ServerAccessDeniedException(request.GetType().Name);
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            ApplicationLog.LogErrorColored(ex.ToString());
            return ex;
        }
    }

    /// <summary>
    /// A user whose group has CanConfigure passes. Anyone else, including an unauthenticated caller
    /// or a user without a group, passes only by authenticating as superuser.
    /// </summary>
    public Exception ValidateConfigRequest(ServerRequest request, ClientData clientData)
    {
        User user = m_authorizator.TryGetAuthenticatedUser(request.AuthInfo);
        if (user != null && user.Group != null && user.Group.CanConfigure)
        {
            return null;
        }

        if (!m_authorizator.AuthenticateSuperUser(request.AuthInfo))
        {
            return new ServerRequestErrorException(Strings.Common.MsgWrongAuthentificate);
        }

        return null;
    }

    /// <summary>
    /// Checks archive access for the single channel named in the tracking parameters; errors are
    /// logged and returned as in the other archive checks.
    /// </summary>
    public Exception ValidateGroupTrackingStartRequest(CrossCameraTrackingStartRequest request, ClientData clientData)
    {
        try
        {
            User user = this.m_authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            Guid channelId = request.Parameters.ChannelId;
            if (!this.IsAccessSuccess(channelId, user, true))
            {
                return new ServerAccessDeniedException(
                    request.GetType().Name);
            }

            return null;
        }
        catch (Exception ex)
        {
            ApplicationLog.LogErrorColored(ex.ToString());
            return ex;
        }
    }

    /// <summary>
    /// Same per-channel archive loop as interactive search, applied to this step's search
    /// parameters.
    /// </summary>
    public Exception ValidateGroupTrackingProcessStepRequest(CrossCameraTrackingProcessStepRequest request, ClientData clientData)
    {
        try
        {
            User user = this.m_authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            foreach (InteractiveSearchChannelParams searchChannelParams in request.SearchParams.ChannelParams)
            {
                Guid channelId = searchChannelParams.Channel;
                if (!this.IsAccessSuccess(channelId, user, true))
                {
                    return new ServerAccessDeniedException(request.GetType().Name);
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            ApplicationLog.LogErrorColored(ex.ToString());
            return ex;
        }
    }

    /// <summary>
    /// An unresolved user may still receive sound by authenticating as superuser. A resolved user
    /// with no group is allowed; otherwise the group's CanReceiveSound must be true. Any exception
    /// denies.
    /// </summary>
    public bool CanReceiveSound(ServerRequest request, ClientData clientData)
    {
        try
        {
            var user = m_authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            if (user == null)
            {
                return m_authorizator.AuthenticateSuperUser(request.AuthInfo);
            }

            return user.Group == null || user.Group.CanReceiveSound == true;
        }
        catch (Exception ex)
        {
            ApplicationLog.LogErrorColored(ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Boolean form of the live-view check for an already resolved user.
    /// </summary>
    public bool CanGetRtVideo(User user, Guid channelId, ClientData clientData)
    {
        return this.IsAccessSuccess(channelId, user, false);
    }

    /// <summary>
    /// Takes the group directly and checks only archive-forbidden groups; no authentication or
    /// superuser check happens here.
    /// </summary>
    public bool CanGetArchiveVideo(UserGroup group, Guid channelId, ClientData clientData)
    {
        ChannelBindings binds = GetConfig()?.ChannelsBindings[channelId];
        if (binds == null || binds.ForbiddenGroupsArchive.Contains(group))
        {
            return false;
        }

        return true;
    }
}
