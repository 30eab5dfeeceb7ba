using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace

/// <summary>
/// Контроллер, который позволяет получить максимально близкую точку к текущему моменту времени.
/// Позволяет поддерживать проигрывание видео максимально длинными кусками - без резких дерганий
/// </summary>
internal class ArchiveSelectionController : IDataSyncTarget
{
	/// <summary>
	/// Текущий выбранный архив
	/// </summary>
	private RemoteArchiveInfo _currentArchive;

	/// <summary>
	/// Ожидаемый момент времени проигрывания видео.
	/// </summary>
	private DateTime? _pendingTime;

	/// <summary>
	/// Событие возникает, когда определён архив и момент времени, которые нам подходят
	/// </summary>
	public event Action<RemoteArchiveInfo, PlaybackParams> ArchiveChanged;

	/// <summary>
	/// Событие возникает, если не найден ни один архив, соответствующий всем критериям
	/// </summary>
	public event Action Finished;

	/// <summary>
	/// Текущие параметры воспроизведения
	/// </summary>
	private PlaybackParams _playbackParams;

	/// <summary>
	/// Допустимое отклонение времени в секундах
	/// </summary>
	private int _maxDeviationSeconds;

	/// <summary>
	/// Отображение архивов на время
	/// </summary>
	private readonly ArchiveSyncManager _syncManager;

	/// <summary>
	/// Создаёт контроллер
	/// </summary>
	public ArchiveSelectionController(IEventDescriptorProvider provider)
	{
		_syncManager = new ArchiveSyncManager(provider);
		_maxDeviationSeconds = 120;
	}

	/// <summary>
	/// Устанавливает архивы и параметры воспроизведения
	/// </summary>
	public void Start(PlaybackParams playbackParams, List<RemoteArchiveInfo> remoteArchiveInfos)
	{
		if (playbackParams == null)
			throw new ArgumentNullException("playbackParams");
		if (remoteArchiveInfos == null)
			throw new ArgumentNullException("remoteArchiveInfos");
		if (remoteArchiveInfos.Count == 0)
			throw new ArgumentOutOfRangeException("remoteArchiveInfos");

		_syncManager.ClearCachedResponses();

		// A single archive is used directly, with no sources registered and no distance
		// computation, so the tolerance stays at its previous value.
		if (remoteArchiveInfos.Count == 1)
		{
			_pendingTime = null;
			_currentArchive = remoteArchiveInfos.First();
			_playbackParams = playbackParams;
			var archive = _currentArchive;
			OnArchiveChanged(archive, playbackParams);
			return;
		}

		// With several archives the tolerance becomes the smallest LeadSeconds among them, e.g.
		// leads of 30 and 60 give 30 seconds; the constructor default of 120 is kept only until
		// the first multi-archive start.
		_maxDeviationSeconds = remoteArchiveInfos.Min(remoteArchiveInfo => remoteArchiveInfo.LeadSeconds);
		_syncManager.ReplaceSources(playbackParams, remoteArchiveInfos);

		var distances = ArchiveFragmentUtils.CalculateDistances(_syncManager.GetCachedResponses(), playbackParams.StartTime);

		if (!distances.Any())
		{
			OnFinished();
			return;
		}

		var selected = distances.First().Key;

		_pendingTime = null;
		_currentArchive = selected;
		_playbackParams = playbackParams;
		OnArchiveChanged(selected, playbackParams);
	}

	/// <summary>
	/// Отображает момент времени, которое показывает горизонт
	/// </summary>
	public void UpdateTimestamp(DateTime time)
	{
		// Nothing is tracked until Start has set playback parameters.
		if (_playbackParams == null)
			return;

		// The first timestamp after a start or switch only seeds the expected time; deviation is
		// measured from the second call on.
		if (_pendingTime == null)
		{
			_pendingTime = time;
			return;
		}

		_syncManager.TryRefresh(time);

		var expected = _pendingTime.Value;
		// Each call compares the previous timestamp with the new one, so the check is between
		// consecutive reports.
		_pendingTime = time;

		// если отклонение слишком большое, то выбирается новый архив
		if ((expected - time).Duration() > TimeSpan.FromSeconds(_maxDeviationSeconds))
			SelectArchive(_playbackParams.ChannelId, _playbackParams.IsOpenEnded, expected, time);
	}

	/// <summary>
	/// Выбирает архив для интервала от текущего момента до конца в направлении воспроизведения
	/// </summary>
	public void FlushPending()
	{
		if (_playbackParams == null)
			return;

		// Without a pending timestamp the search starts from the original start time.
		var from = _pendingTime ?? _playbackParams.StartTime;
		// Forward playback searches up to DateTime.MaxValue, reverse playback down to
		// DateTime.MinValue.
		var to = _playbackParams.IsOpenEnded ? DateTime.MaxValue : DateTime.MinValue;

		SelectArchive(_playbackParams.ChannelId, _playbackParams.IsOpenEnded, from, to);
	}

	/// <summary>
	/// Фиксирует последний момент времени, который был передан в UpdateTimestamp,
	/// и повторно сообщает о текущем архиве
	/// </summary>
	public void CommitPending()
	{
		if (_playbackParams == null)
			return;
		if (_pendingTime != null)
		{
			// Restarts the same archive from the last reported time, keeping channel and
			// direction.
			var newParams = new PlaybackParams(_playbackParams.ChannelId, _pendingTime.Value, _playbackParams.IsOpenEnded);

			_pendingTime = null;
			_playbackParams = newParams;

			var archive = _currentArchive;
			OnArchiveChanged(archive, _playbackParams);
		}
	}

	/// <summary>
	/// Выбирает наиболее подходящий архив, запрашивает интервал времени и проигрывает его
	/// </summary>
	private void SelectArchive(Guid channelId, bool isOpenEnded, DateTime from, DateTime to)
	{
		// The current archive is excluded, so a switch always moves to a different archive; note
		// that to and from are passed in that order.
		var distances = ArchiveFragmentUtils.ComputeDistancesInRange(_syncManager.GetCachedResponses().Where(IsNotCurrentArchive), to, from, isOpenEnded, _maxDeviationSeconds).ToList();

		if (distances.Any())
		{
			var best = distances.First();
			// A distance equal to double.MaxValue is treated as no usable candidate; the
			// comparison uses a 0.5 margin because the value is a double.
			if (!(Math.Abs(best.Value - double.MaxValue) < 0.5))
			{
				var newParams = new PlaybackParams(channelId, from, isOpenEnded);

				_pendingTime = null;
				_currentArchive = best.Key;
				_playbackParams = newParams;
				OnArchiveChanged(best.Key, newParams);
			}
		}
	}

	/// <summary>
	/// Вызывает событие Finished
	/// </summary>
	private void OnFinished()
	{
		// Copying the delegate keeps an unsubscribe between the null check and the call from
		// causing a null invocation.
		var handler = Finished;
		if (handler != null)
			handler();
	}

	/// <summary>
	/// Вызывает событие ArchiveChanged
	/// </summary>
	private void OnArchiveChanged(RemoteArchiveInfo archive, PlaybackParams playbackParams)
	{
		var handler = ArchiveChanged;
		if (handler != null)
			handler(archive, playbackParams);
	}

	/// <summary>
	/// Отбирает фрагменты, которые не принадлежат текущему архиву
	/// </summary>
	private bool IsNotCurrentArchive(ArchiveFragmentGroup group)
	{
		// Compares by reference, not with RemoteArchiveInfo.Equals.
		return !ReferenceEquals(group.Archive, _currentArchive);
	}
}
