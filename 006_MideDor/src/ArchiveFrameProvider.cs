/*
 * Frame provider for archive playback that keeps FrameProviderBase4's behaviour and only supplies
 * an ArchiveParser as its frame parser.
 */
#pragma warning disable 1591

using Basic;
using Basic.Data;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Parsing.TransportLevel;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFrameProvider : FrameProviderBase4
{
	public ArchiveFrameProvider( ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams )
		: base( conParams, archiveSubParams )
	{
	}

	protected override PsiaChannelClient CreateFrameParser()
	{
		// Binds the parser to this provider's connection parameters.
		return new ArchiveParser( this.ConParams, null );
	}
}

#pragma warning restore 1591
