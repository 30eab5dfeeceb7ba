/*
 * Wraps another authorizator so that, besides its own users, one fixed "onvif" login is accepted
 * while ONVIF is enabled. Authentication asks the wrapped authorizator first and only falls back
 * to the ONVIF check when it returns null, while authorization succeeds at once for the ONVIF
 * login and otherwise defers to the wrapped object. The password is hashed once in the constructor
 * and compared with the password in AuthInfo, so callers supply the MD5 hash rather than plain
 * text. Apart from FindUserInConfig, which always throws, the remaining members forward unchanged
 * to the wrapped object.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public sealed class OnvifAuthorizator : IService, IAuthorizator, IAuthenticator
{
    private readonly IAuthorizator _decoratedAuthorizator;
    private readonly string _onvifPasswordHash;
    private readonly bool _isOnvifEnabled;
    private readonly User _onvifUserForRealtimeVideo;

    public OnvifAuthorizator(IAuthorizator originalAuthorizator, OnvifServerSettings onvifSettings)
    {
        _decoratedAuthorizator = originalAuthorizator;
        _onvifPasswordHash = MD5Helper.MD5HashWithCheckEmpty(onvifSettings.PlainPassword);
        _isOnvifEnabled = onvifSettings.IsEnabled;
        // One shared User with an empty group is returned to every ONVIF login, so changes to it
        // affect all of them.
        _onvifUserForRealtimeVideo = new User {Group = new UserGroup()};
    }


    public User TryGetAuthenticatedUser(AuthInfo authInfo)
    {
        var originalUser = _decoratedAuthorizator.TryGetAuthenticatedUser(authInfo);
        if (originalUser != null)
        {
            return originalUser;
        }

        if (IsOnvifUser(authInfo))
        {
            return _onvifUserForRealtimeVideo;
        }

        return null;
    }

    public AuthorizationResult AuthorizeUser(AuthInfo authInfo,
        ClientConnection clientData)
    {
        if (!IsOnvifUser(authInfo))
        {
            return _decoratedAuthorizator.AuthorizeUser(authInfo, clientData);
        }

        // The success result carries no User, unlike TryGetAuthenticatedUser, which returns the
        // shared ONVIF user.
        var result = new AuthorizationResult {User = null};
        result.SetStatus(AuthStatus.Success);
        return result;
    }

    private bool IsOnvifUser(AuthInfo authInfo)
    {
        // A null AuthInfo or null password yields false instead of throwing; the user name must
        // match exactly, but the hash is compared ignoring case, so upper- and lower-case hex
        // digests both pass.
        return _isOnvifEnabled && authInfo != null && authInfo.UserName == "onvif" &&
               authInfo.Password != null &&
               authInfo.Password.Equals(_onvifPasswordHash, StringComparison.OrdinalIgnoreCase);
    }

    public bool AuthenticateSuperUser(AuthInfo authInfo)
    {
        // The cast throws InvalidCastException if the wrapped authorizator does not also implement
        // IAuthenticator; IsUserBlocked relies on the same cast.
        return ((IAuthenticator)_decoratedAuthorizator).AuthenticateSuperUser(authInfo);
    }

    public bool IsUserBlocked(AuthInfo authInfo)
    {
        return ((IAuthenticator)_decoratedAuthorizator).IsUserBlocked(authInfo);
    }

    public User FindUserInConfig(AuthInfo authInfo)
    {
        throw new NotSupportedException("This method is supposed to be called from client modules, but " +
                                        "is called from server ONVIF module.");
    }

    public bool CanConfigure(AuthInfo authInfo)
    {
        return _decoratedAuthorizator.CanConfigure(authInfo);
    }

    public bool IsGrantedRtForUser(AuthInfo authInfo, Guid channelId)
    {
        return _decoratedAuthorizator.IsGrantedRtForUser(authInfo, channelId);
    }

    public bool IsGrantedRtForUser(User user, Guid channelId)
    {
        return _decoratedAuthorizator.IsGrantedRtForUser(user, channelId);
    }

    public bool IsGrantedArchiveForUser(AuthInfo authInfo, Guid channelId)
    {
        return _decoratedAuthorizator.IsGrantedArchiveForUser(authInfo, channelId);
    }

    public bool IsGrantedArchiveForUser(User user, Guid channelId)
    {
        return _decoratedAuthorizator.IsGrantedArchiveForUser(user, channelId);
    }

    public bool IsGrantedRtForGroup(UserGroup userGroup, Guid channelId)
    {
        return _decoratedAuthorizator.IsGrantedRtForGroup(userGroup, channelId);
    }

    public bool IsGrantedArchiveForGroup(UserGroup userGroup, Guid channelId)
    {
        return _decoratedAuthorizator.IsGrantedArchiveForGroup(userGroup, channelId);
    }
}
