/*
 * Maps a media description to the archive mode of its channel.
 */
using Gardalor.Config;

internal interface IChannelModeProvider
{
	ChannelArchiveModes GetChannelArchiveMode(MediaDescription mediaDescription);
}
