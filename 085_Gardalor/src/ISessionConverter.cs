/// <summary>
/// Maps a ChannelOwner into a SessionEntry.
/// </summary>
internal interface ISessionConverter
{
    SessionEntry Convert(ChannelOwner data);
}
