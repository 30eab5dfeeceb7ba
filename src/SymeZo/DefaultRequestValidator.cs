/*
 * Decides whether client requests may proceed. Each Validate method returns null to allow a
 * request, or an Exception describing the refusal, rather than throwing it. The user is resolved
 * through the authorizator. Channel access is decided by the channel config's bindings: a missing
 * config denies, and so does a user group listed in the forbidden real-time or archive set.
 * Several entry points pass their auth info and channel id to the shared real-time or archive
 * check. The archive, search, tracking and sound checks catch any exception and log it; the
 * Validate methods among them return it as the refusal.
 */
using System;
using System.Linq;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Commands;
using Localization;
using Gardalor.DiscreteEvents;
using Gardalor;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;
using IClientData = ClientConnection;
using Strings = Localization.Strings;

namespace SymeZo
{
    class DefaultRequestValidator : IRequestValidator, IService
    {
        private readonly IAuthorizator _authorizator;
        private readonly IChannelsConfigReader _channelsConfigReader;

        public DefaultRequestValidator(IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
        {
            _authorizator = authorizator;
            _channelsConfigReader = channelsConfigReader;
        }
        public Exception ValidateProxyRequest(ProxyRequest request, IClientData clientData)
        {
            return ValidateProxyServerRealTimeRequest(request.AuthInfo, request.ChannelId, clientData);
        }        

        /// <summary>
        /// Does not look at channel config. Manual recording needs CanManageRec, and a PTZ command
        /// needs CanPTZ to be exactly true, so a null value denies. Any other command type passes
        /// for any authenticated user.
        /// </summary>
        public Exception ValidateChannelCommandRequest(AuthInfo authInfo, ChannelCommand channelCommand, IClientData clientData)
        {
            var user = _authorizator.TryGetAuthenticatedUser(authInfo);
            if (user == null)
                return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

            if ((channelCommand is SwitchManualRecCommand && !user.Group.CanManageRec) 
                || ((channelCommand is PtzCommand) && user.Group.CanPTZ != true))
            {
                return new ServerRequestErrorException(Strings.Common.MsgNotAuthorizated);
            }

            return null;
        }

        public Exception ValidateProxyServerLiveStreamedRequest(ProxyServerStreamedRequest request, IClientData clientData)
        {
            return ValidateProxyServerRealTimeRequest(request.AuthInfo, request.ChannelId, clientData);
        }

        /// <summary>
        /// The user is authenticated before the channel is looked up. Unlike the archive check,
        /// there is no super-user path here.
        /// </summary>
        public Exception ValidateProxyServerRealTimeRequest(AuthInfo authInfo, Guid channelId, IClientData clientData)
        {
            var user = _authorizator.TryGetAuthenticatedUser(authInfo);
            if (user == null)
                return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

            var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
            // Example: the config is found and the user's group is in ForbiddenGroupsRT, so a
            // GardalorException is returned. An unknown channel id is refused in the same way.
            if (channelConfig == null || channelConfig.Bindings.ForbiddenGroupsRT.Contains(user.Group))
            {
                return new GardalorException(Strings.Common.MsgNotAuthorizated);
            }

            return null;
        }

        public Exception ValidateDeviceArchiveFramesRequest(ProxyDeviceArchiveFramesRequest request, IClientData clientData)
        {
            return ValidateCommonArchiveRequest(request.AuthInfo, request.ChannelId, clientData);
        }

        public Exception ValidateDeviceArchiveFragmentsRequest(ProxyDeviceArchiveFragmentsRequest request, IClientData clientData)
        {
            return ValidateCommonArchiveRequest(request.AuthInfo, request.ChannelId, clientData);
        }

        public Exception ValidateCommonArchiveRequest(ServerRequest request, IClientData clientData)
        {
            return ValidateCommonArchiveRequest(request.AuthInfo, request.ChannelId, clientData);
        }

        public Exception ValidateCommonArchiveRequest(AuthInfo authInfo, Guid channelId, IClientData clientData)
        {
            try
            {
                // A super-user passes before any user lookup or config check, so even an unknown
                // channel id is allowed.
                if (_authorizator.AuthenticateSuperUser(authInfo))
                    return null;

                var user = _authorizator.TryGetAuthenticatedUser(authInfo);
                if (user == null)
                    return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

                var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
                if (channelConfig == null || channelConfig.Bindings.ForbiddenGroupsArchive.Contains(user.Group))
                {
                    return new GardalorException(Strings.Common.MsgNotAuthorizated);
                }

                return null;
            }
            catch (Exception ex)
            {
                // The caught exception is logged and returned, so the caller treats it as the
                // refusal reason.
                LogManager.LogEr(ex.ToString());
                return ex;
            }
        }

        public Exception ValidateInteractiveSearchRequest(InteractiveSearchRequest request, IClientData clientData)
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
                if (user == null)
                    return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);
                // Every channel in the search must allow archive access for the user's group. The
                // first one that does not returns ServerAccessDeniedException with the request's
                // type name. An empty channel list allows the request.
                foreach (var channelParam in request.SearchParams.ChannelParams)
                {
                    Guid channelId = channelParam.Channel;
                    var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
                    if (channelConfig == null || channelConfig.Bindings.ForbiddenGroupsArchive.Contains(user.Group))
                    {
                        return new ServerAccessDeniedException(request.GetType().Name);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogEr(ex.ToString());
                return ex;
            }
        }

        /// <summary>
        /// A user whose group has CanConfigure passes first. Otherwise only a super-user passes,
        /// and the refusal is a ServerRequestErrorException carrying the wrong-authentication
        /// message.
        /// </summary>
        public Exception ValidateConfigRequest(ServerRequest request, IClientData clientData)
        {
            var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
            if (user != null && user.Group != null && user.Group.CanConfigure)
                return null;

            if (!_authorizator.AuthenticateSuperUser(request.AuthInfo))
                return new ServerRequestErrorException(Strings.Common.MsgWrongAuthentificate);

            return null;
        }

        public Exception ValidateGroupTrackingStartRequest(CrossCameraTrackingStartRequest request, IClientData clientData)
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
                if (user == null)
                    return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);

                // Only the single starting channel is checked, against the archive bindings rather
                // than the real-time ones.
                Guid channelId = request.Parameters.ChannelId;
                var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
                if (channelConfig == null || channelConfig.Bindings.ForbiddenGroupsArchive.Contains(user.Group))
                {
                    return new ServerAccessDeniedException(request.GetType().Name);
                }

                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogEr(ex.ToString());
                return ex;
            }
        }

        public Exception ValidateGroupTrackingProcessStepRequest(CrossCameraTrackingProcessStepRequest request, IClientData clientData)
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
                if (user == null)
                    return new IncorrectLoginOrPasswordException(Localization.Strings.Common.MsgWrongAuthentificate);
                // Same per-channel archive rule as the interactive search: all listed channels
                // must pass.
                foreach (var channelParam in request.SearchParams.ChannelParams)
                {
                    Guid channelId = channelParam.Channel;
                    var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
                    if (channelConfig == null || channelConfig.Bindings.ForbiddenGroupsArchive.Contains(user.Group))
                    {
                        return new ServerAccessDeniedException(request.GetType().Name);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogEr(ex.ToString());
                return ex;
            }
        }

        public bool CanReceiveSound(ServerRequest request, IClientData clientData)
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
                // Returns true when no user is found or the user has no group. It is false only
                // when the group's CanReceiveSound is not exactly true, or when the lookup throws.
                return user == null || user.Group == null || user.Group.CanReceiveSound==true;
            }
            catch (Exception ex)
            {
                LogManager.LogEr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Takes a user that has already been resolved and does no authentication. user must not be
        /// null, because its Group is read directly. A missing channel config gives false.
        /// </summary>
        public bool CanGetRtVideo(User user, Guid channelId, IClientData clientData)
        {
            UserGroup userGroup = user.Group;
            var config = _channelsConfigReader.FindChannelConfig(channelId);
            return config != null && !config.Bindings.ForbiddenGroupsRT.Contains(userGroup);
        }

        public bool CanGetArchiveVideo(UserGroup group, Guid channelId, IClientData clientData)
        {
            var config = _channelsConfigReader.FindChannelConfig(channelId);
            // Same rule as CanGetRtVideo, but checked against the archive forbidden groups for a
            // group supplied by the caller.
            return config != null && !config.Bindings.ForbiddenGroupsArchive.Contains(group);
        }
    }
}
