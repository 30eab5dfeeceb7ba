/*
 * Sends plugin commands to one channel on behalf of one application id. The constructor fixes the
 * application id, and Initialize must then supply the tool set and the channel before any send
 * method runs. Each send method builds one command object and passes it with a one-element channel
 * list to SendChannelsCommand, so every command reaches only the selected channel.
 */
using Gardalor;
using PeopleCounting3D.Common;
using PeopleCounting3D.Common.Commands;
using System;
using System.Collections.Generic;

internal sealed class ChannelCommandSender
{
    private readonly Guid _appId;
    /// <summary>
    /// Both of these are set only by Initialize, so a send method called before it works on a null
    /// tool set.
    /// </summary>
    private Guid _selectedChannel;
    private IPluginClientToolSet _cToolSet;

    public ChannelCommandSender(Guid appId)
    {
        _appId = appId;
    }

    public void Initialize(IPluginClientToolSet cToolSet, Guid channel)
    {
        _cToolSet = cToolSet;
        _selectedChannel = channel;
    }


    public void SendLineCoordinates()
    {
        var command = new SendLineCoordinatesCommand();
        _cToolSet.SendChannelsCommand(_appId, new List<Guid> {_selectedChannel}, command);
    }

    public void SendCounters()
    {
        var command = new SendCountersCommand();
        _cToolSet.SendChannelsCommand(_appId, new List<Guid> {_selectedChannel}, command);
    }

    public void RequestDebugStatus()
    {
        var command = new SendDebugStatusCommand();
        _cToolSet.SendChannelsCommand(_appId, new List<Guid> {_selectedChannel}, command);
    }

    public void EnableVisuals()
    {
        var command = new EnableVisualsCommand();
        _cToolSet.SendChannelsCommand(_appId, new List<Guid> {_selectedChannel}, command);
    }

    /// <summary>
    /// The depth map type chosen by the caller travels inside the command.
    /// </summary>
    public void EnableDepthMap(DepthMapType message)
    {
        var command = new EnableDepthMapCommand(message);
        _cToolSet.SendChannelsCommand(_appId, new List<Guid> {_selectedChannel}, command);
    }

    public void ChangeDebugStatus(bool message)
    {
        var command = new ChangeDebugStatusCommand(message);
        _cToolSet.SendChannelsCommand(_appId, new List<Guid> {_selectedChannel}, command);
    }
}
