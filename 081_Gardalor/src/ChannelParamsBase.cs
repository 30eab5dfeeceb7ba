using System;

/// <summary>
/// The parameters of getting one channel's frames (live or from the archive): the channel they are for.
/// </summary>
public abstract class ChannelParamsBase
{
    public Guid ChannelId { get; protected set; }
}
