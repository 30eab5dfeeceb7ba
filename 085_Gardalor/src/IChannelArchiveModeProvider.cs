/*
 * Maps an archive item to its channel's configured archive mode.
 */
using Gardalor.NewArchive;

internal interface IChannelArchiveModeProvider
{
	Gardalor.Config.ChannelArchiveModes GetChannelArchiveMode(ArchiveItem mediaDescription);
}
