using System;

namespace Gardalor
{
    /// <summary>An object of the client's channel trees (a channel, or a part of one): its id and name.</summary>
    public interface ISecObjectOrChanelDescription
    {
        Guid Id { get; }

        string Name { get; }
    }

    /// <summary>A part of a channel a report can be built for (an analyst's zone): its channel's id and its name.</summary>
    public interface IChannelContentDescription
    {
        Guid Id { get; }

        string Name { get; }
    }
}
