using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A JPEG stream of one channel of an Echolot multi-channel server (006 Plugin.Echolot.cs gives it the main and the
/// third stream of a JPEG channel): the server's pictures of the channel over HTTP on the channel's address, cut between
/// the JPEG markers by the base. Nothing gives the server's request; the path is the plainest one its use implies:
/// /jpeg with the channel's zero-based number, as the Echolot audio stream asks for its channel ("channel=N").
/// </summary>
public class EcholotSubStream : JpegStreamProviderBase
{
    public EcholotSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ContentBase = string.Format("http://{0}/jpeg?channel={1}", conParams.Address, ConnectionHelper.GetChannelNumberThatStartsFromZero(conParams));
    }
}
