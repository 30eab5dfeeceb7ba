/*
 * Declares looking up a channel archive mode from a media description key.
 */
using Gardalor.Config;

internal interface IChannelArchiveModeProvider
{
	ChannelArchiveModes GetChannelArchiveMode(ArchiveMediaDescriptionKey mediaDescription);
}
