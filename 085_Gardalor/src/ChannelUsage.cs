/// <summary>
/// Immutable pairing of an ArchiveContext with a byte count, both set once in the constructor.
/// </summary>
internal class ChannelUsage
{
	private ArchiveContext _channel;
	private long _usedBytes;
	public ArchiveContext Channel
	{
		get { return _channel; }
		private set
		{
			_channel = value;
		}
	}

	public long UsedBytes
	{
		get { return _usedBytes; }
		private set
		{
			_usedBytes = value;
		}
	}

	public ChannelUsage(ArchiveContext a, long b)
	{
		Channel = a;
		UsedBytes = b;
	}
}
