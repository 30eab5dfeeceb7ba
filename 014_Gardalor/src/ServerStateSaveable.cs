using System;
using System.Collections.Generic;
using Gardalor.ClientServer;

/// <summary>
/// The server's state that is written to its state file and read back at the next start: the saved state of each
/// channel by the channel's id.
/// </summary>
[Serializable]
public class ServerStateSaveable
{
    private readonly List<Tuple<Guid, ChannelAnalyserState>> _channelsStates = new List<Tuple<Guid, ChannelAnalyserState>>();

    public List<Tuple<Guid, ChannelAnalyserState>> ChannelsStates
    {
        get { return _channelsStates; }
    }

    /// <summary>
    /// The channel's saved state; a channel with none gets a new empty state, kept from then on.
    /// </summary>
    public ChannelAnalyserState GetChannelAnalyserState(Guid channelId)
    {
        foreach (var channelState in _channelsStates)
        {
            if (channelState.Item1 == channelId)
                return channelState.Item2;
        }
        var state = new ChannelAnalyserState();
        _channelsStates.Add(Tuple.Create(channelId, state));
        return state;
    }
}
