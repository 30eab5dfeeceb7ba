using Gardalor.Config;

internal interface IChannelArchiveModeProvider
{
	ChannelArchiveModes GetChannelArchiveMode(ArchiveFileHandle mediaDescription);
}
