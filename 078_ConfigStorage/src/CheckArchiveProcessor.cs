/*
 * Reports whether the archive of a channel holds a frame at a requested time. CanExecute requires
 * a channel id and SearchTime, and the channel must exist and not be disabled. It then applies the
 * group's access rules. ExecuteAuthorizedCommand opens a ReplicationClient for the user and asks
 * for the frame at SearchTime using exact search. The session is disposed when the call ends. A
 * CheckArchiveResult carries the frame's timestamp only when that frame lies within one second of
 * the requested time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigStorage;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using Gardalor;
using Gardalor.NewArchive;
using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;
using ConfigStorage.RequestProcessors.Storage;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

public class CheckArchiveProcessor : AuthorizedCommandProcessorBase
{
    public System.Guid ChannelId = Guid.Empty;

    public DateTime? SearchTime = null;

    private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;

    public CheckArchiveProcessor(ICommonConfigReader commonConfigReader, IArchiveFramesReceiverFabric archiveFramesReceiverFabric, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    {
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
    }

    public override bool CanExecute()
    {
        if (this.ChannelId == Guid.Empty || !this.SearchTime.HasValue)
        {
            return false;
        }
        var ch = this.CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(this.ChannelId);

        if (ch == null || ch.IsDisabled)
        {
            return false;
        }

        // A group with CanWatchArchive is allowed at once, and neither forbidden list below is
        // consulted for it.
        if (this.User.Group.CanWatchArchive)
        {
            return true;
        }

        // Without that right, access is denied if the channel is in the group's own
        // ForbiddenChannelsRT list.
        if (this.User.Group.ForbiddenChannelsRT.Contains(this.ChannelId))
        {
            return false;
        }

        // It is also denied if the channel's bindings list this group's id among
        // ForbiddenGroupsRT.
        bool isForbidden = this.CommonConfigReader.GetCommonConfig().ChannelsBindings[this.ChannelId].ForbiddenGroupsRT.Select(g => g.Id)
            .Contains(this.User.Group.Id);
        return !isForbidden;
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {
        using (var archiveSession =
            new ReplicationClient(_archiveFramesReceiverFabric, this.ChannelId, this.User, null, false))
        {
            // One frame is requested in exact mode at SearchTime. The 1-second and 60000 ms
            // timeouts bound the wait.
            IFrameResult archiveFrames = ((IReplicationClient)archiveSession)
                .GetNextFrames(packetMode: true, timeoutSec: 1.0, dropAllFrames: false, getPreviousFrame: false,
                    fieldsPerSecond: 1, timeoutMs: 60000, userSessionId: Guid.Empty, searchType: SearchTypes.Exact,
                    searchTime: this.SearchTime, andOr: false, sensorDetecting: false, isMirror: true);

            // A missing result or frame gives an empty CheckArchiveResult. So does a frame too far
            // from the requested time: asking for 12:00:00 and getting 12:00:01.5 is 1.5 s apart,
            // which exceeds 1.0, so the result is empty.
            if (archiveFrames == null || archiveFrames.frame?.FrameWrapper == null ||
                Math.Abs((archiveFrames.frame.FrameWrapper.TimeStamp - this.SearchTime.GetValueOrDefault()).TotalSeconds) > 1.0)
            {
                return new CheckArchiveResult();
            }

            return new CheckArchiveResult(archiveFrames.frame.FrameWrapper.TimeStamp);
        }
    }
}
