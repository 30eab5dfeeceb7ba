/*
 * Points a sound stream at the fixed mixed-mode nphAudio HTTP resource. The host and port are
 * taken from the connection address, and ContentBase is built as an http URL from them and the
 * path.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// A mixed audio sub stream read from the nphAudio HTTP resource
/// </summary>
public class NphAudioSubStream : SoundStreamProvider
{
    /// <inheritdoc />
    public NphAudioSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	    // If the address has no host part, the whole address is used as the host.
	    this.host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// The port defaults to "80" and is parsed with int.Parse, so a port part that is not
		// numeric throws FormatException.
		this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		this.Path2 = "/nphAudio?Mode=Mixed";
		this.ContentBase = string.Format("http://{0}:{1}{2}", this.host, this.port, this.Path2);
	}
    /// <inheritdoc />
    protected override string GetUserName()
    {
        // Null credentials are returned whatever the connection parameters hold.
        return null;
    }
    /// <inheritdoc />
    protected override string GetPassword()
    {
        return null;
    }

}
