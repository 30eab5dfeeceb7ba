using System;

/// <summary>
/// Параметры воспроизведения
/// </summary>
internal class PlaybackParams
{
	/// <summary>
	/// Идентификатор канала
	/// </summary>
	public Guid ChannelId { get; private set; }

	/// <summary>
	/// true - прямое воспроизведение, false - обратное
	/// </summary>
	public bool IsOpenEnded { get; private set; }

	/// <summary>
	/// Запрошенный момент времени начала интервала
	/// </summary>
	public DateTime StartTime { get; private set; }

	/// <summary>
	/// Создаёт параметры воспроизведения
	/// </summary>
	public PlaybackParams(Guid channelId, DateTime startTime, bool isOpenEnded = true)
	{
		// StartTime is where playback begins; the controller builds new instances instead of
		// mutating them.
		ChannelId = channelId;
		// True plays forward and false plays backward, which also sets the search direction.
		IsOpenEnded = isOpenEnded;
		StartTime = startTime;
	}
}
