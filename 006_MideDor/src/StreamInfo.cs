/*
 * Holds a stream's type and audio codec, with VersionBytes defaulting to 1, 2 and a one-byte,
 * zeroed Reserved array.
 */
using System.Net.NetworkInformation;
using MideDor.DevCon.GarvoLix;
using MideDor.DevCon.GarvoLix.Output;
using MideDor.DevCon.GarvoLix.Video;
using MCS_SDK3;

public class StreamInfo {
	public GarvoLixStreamType StreamType;
	public AudioCodecType AudioCodec;
	public byte[] VersionBytes = new byte[] { 1, 2 };
	public byte[] Reserved = new byte[1];

	public StreamInfo () {

	}
}
