/*
 * Contract returning the archive mode for a given archive part.
 */
using Gardalor.Config;

interface IChannelArchiveModeProvider
{
	ChannelArchiveModes GetChannelArchiveMode(ArchivePart mediaDescription);
}
