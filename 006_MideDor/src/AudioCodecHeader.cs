/*
 * Reads the audio format fields of a stream packet header on top of what StreamPacketHeader
 * already parses. _Initialize first lets the base class read its part, then reads four consecutive
 * big-endian 16-bit values: codec type, channel count, sample rate and bits per sample. The
 * properties can be set only from inside the class. Signature returns one fixed four-byte array
 * that every instance shares.
 */
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio;

internal class AudioCodecHeader : StreamPacketHeader
{
	private DLink_NIPCA_AudioCodecType _audioCodec;

	public DLink_NIPCA_AudioCodecType CodecType
	{
		get
		{
			return _audioCodec;
		}
		private set
		{
			_audioCodec = value;
		}
	}

	private ushort _channelsNumber;

	public ushort ChannelsNumber
	{
		get
		{
			return _channelsNumber;
		}
		private set
		{
			_channelsNumber = value;
		}
	}

	private ushort _sampleRate;

	public ushort SampleRate
	{
		get
		{
			return _sampleRate;
		}
		private set
		{
			_sampleRate = value;
		}
	}

	private ushort _bitsPerSample;

	public ushort BitsPerSample
	{
		get
		{
			return _bitsPerSample;
		}
		private set
		{
			_bitsPerSample = value;
		}
	}

	private static readonly byte[] _signature = new byte[]{0x00, 0x00, 0x01, 0xF6};
	
	public override byte[] Signature
	{
		get
		{
			return _signature;
		}
	}

	protected override void _Initialize(byte[] dataChunk, int startingIndex)
	{
		base._Initialize(dataChunk, startingIndex);
		// The audio fields follow the 28 bytes the base header occupies, and the four reads cover
		// offsets 28 to 35, so the chunk must hold at least 36 bytes from startingIndex. The cast
		// throws InvalidCastException if FieldReader is not a BigEndianReader.
		int iter = startingIndex + 28/*base sizes*/;
		CodecType = (DLink_NIPCA_AudioCodecType)((BigEndianReader)FieldReader).ReadUInt16(dataChunk, iter);
		iter += 2;
		ChannelsNumber = ((BigEndianReader)FieldReader).ReadUInt16(dataChunk, iter);
		iter += 2;
		SampleRate = ((BigEndianReader)FieldReader).ReadUInt16(dataChunk, iter);
		iter += 2;
		BitsPerSample = ((BigEndianReader)FieldReader).ReadUInt16(dataChunk, iter);
	}
}
