/*
 * Runs client commands on behalf of a user. ExecuteCommand stores the host it was given and calls
 * the subclass's ExecuteAuthorizedCommand with this object as the host. Channel lookups then go
 * through the video server behaviour with the User's auth info, and Logger is forwarded to the
 * stored host. _executionHost is only assigned in ExecuteCommand, so Logger reads a null host
 * until that call has run.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.RequestProcessors;

public abstract class AuthorizedCommandProcessorBase : ClientCommandProcessorBase, IService, CommandContext, IChannelCommandHost
{
    public User User;
    private readonly IVideoServerBehaviour _videoServerBehaviour;
    private IChannelCommandHost _executionHost;

    protected AuthorizedCommandProcessorBase(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoServerBehaviour)
        : base(commonConfigReader)
    {
        _videoServerBehaviour = videoServerBehaviour;
    }

    IMcLogger CommandContext.Logger
    {
        get { return ((CommandContext)_executionHost).Logger; }
    }

    protected abstract object ExecuteAuthorizedCommand(IChannelCommandHost execContext);

    protected sealed override object ExecuteCommand(IChannelCommandHost execContext)
    {
        _executionHost = execContext;
        // Passes this instance instead of execContext, so every channel the subclass reaches is
        // resolved with User's auth info rather than through the caller's host.
        return ExecuteAuthorizedCommand(this);
    }

    private RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        AuthInfo authInfo = User.GetAuthInfo();
        return _videoServerBehaviour.GetRtChannel(channelId, authInfo);
    }

    void IChannelCommandHost.ExecuteChannelCommand(ChannelCommand channelCommand)
    {
        var channelId = channelCommand.ChannelId;
        var channel = GetRealTimeCameraChannel(channelId);

        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", channelId));

        channel.ExecCommand(channelCommand, false);
    }

    RealTimeCameraChannel IChannelCommandHost.GetRealTimeCameraChannel(Guid channelId)
    {
        return GetRealTimeCameraChannel(channelId);
    }
}
