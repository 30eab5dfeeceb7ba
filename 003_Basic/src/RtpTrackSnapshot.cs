/// <summary>
/// Copy of an RtpChannel's settings that fixes its values at one moment.
/// </summary>
public class RtpTrackSnapshot {
	public int Channel;
	public int ClockRate;
	public int PayloadType;
	/// <summary>
	/// Заголовок пакетов RTP
	/// </summary>
	public byte[] Prefix;
	/// <summary>
	/// Признак того, что заголовок добавляется только к первому пакету RTP
	/// Если false , то заголовок добавляется ко всем пакетам
	/// </summary>
	public bool PrependPrefix;
	public RtpTrackSnapshot() {
	}
	public RtpTrackSnapshot(RtpChannel channel) {
		Channel = channel.Channel;
		ClockRate = channel.ClockRate;
		PayloadType = channel.PayloadType;
		Prefix = channel.Prefix;
		PrependPrefix = channel.PrependPrefix;
	}
}
