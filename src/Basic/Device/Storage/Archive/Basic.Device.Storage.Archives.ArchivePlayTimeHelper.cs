/*
 * Chooses where archive playback starts and ends from the requested start time, direction and
 * search mode, using fragments fetched through the supplied delegate. Forward nearest search and
 * backward search widen the lookup from a day up to the whole archive until fragments appear, then
 * move the requested time into a fragment or to the nearer edge of a gap. Greater-or-equal mode
 * looks only from the requested time onward. Each update stores the fragment list and both times
 * in fields that the getters return.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

namespace Basic.Device.Storage.Archive
{
    public class ArchivePlayTimeHelper<T> where T : ArchiveFragment
	{
		protected readonly ArchiveSubStreamParameters ArchiveSubParams;

		private List<T> _archiveFragments;
		private DateTime _actualStartTime;
		private DateTime _actualEndTime;
		
		/// <summary>
		/// Margin, in minutes, kept from a fragment's edge when jumping to it.
		/// </summary>
		private const double PlayingTimeFromEndOfFragmentMin = 1;
		private readonly Func<DateTime, DateTime, List<T>> _getArchiveFragments;

		/// <summary>
		/// Enum.GetValues yields these in declared order, so the search widens from Day to Full.
		/// </summary>
		private enum ArchiveFragmentsSearchInterval
		{
			Day,
			Week,
			Month,
			Full
		}

		public ArchivePlayTimeHelper(
			ArchiveSubStreamParameters archiveSubParams,
			Func<DateTime, DateTime, List<T>> getArchiveFragments)
		{
			ArchiveSubParams = archiveSubParams;
			_getArchiveFragments = getArchiveFragments;
		}

		/// <summary>
		/// Backward playback takes precedence over the search mode.
		/// </summary>
		public virtual void UpdatePlayTime()
		{
			if (ArchiveSubParams.Forward == false)
			{
				SetBackwardPlayTime();
			}
			else if (ArchiveSubParams.DvrSearchMode == DvrSearchMode.GreaterOrEqual)
			{
				SetGreaterPlayTime();
			}
			else
			{
				SetNearestPlayTime();
			}
		}

		/// <summary>
		/// Recomputes everything; GetActualEndTime and GetArchiveFragments return the result of the
		/// last update.
		/// </summary>
		public DateTime GetActualStartTime()
		{
			UpdatePlayTime();
			return _actualStartTime;
		}

		public DateTime GetActualEndTime() => _actualEndTime;

		public List<T> GetArchiveFragments() => _archiveFragments;

		/// <summary>
		/// Treats list order as time order: the first fragment is the earliest and the last is the
		/// nearest.
		/// </summary>
		protected void SetNearestPlayTime()
		{
			_archiveFragments = GetNearestArchiveFragments();

			if (_archiveFragments.Count == 0)
			{
				throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
			}

			var nearestFragment = _archiveFragments[_archiveFragments.Count - 1];

			if (ArchiveSubParams.StartTime < _archiveFragments[0].StartTime)
			{
				_actualStartTime = _archiveFragments[0].StartTime;
			}
			else if (ArchiveSubParams.StartTime > nearestFragment.EndTime)
			{
				if (nearestFragment.Duration.TotalMinutes > PlayingTimeFromEndOfFragmentMin)
				{
					_actualStartTime = nearestFragment.EndTime.AddMinutes(-PlayingTimeFromEndOfFragmentMin);
				}
				else
				{
					_actualStartTime = nearestFragment.StartTime;
				}
			}
			else
			{
				// Scans until the requested time falls inside a fragment or into a gap between
				// two.
				for (var index = 0; index < _archiveFragments.Count; index++)
				{
					var currentFragment = _archiveFragments[index];

					if (TrySetActualStartTimeInsideTheFragment(currentFragment)
					    || index == _archiveFragments.Count - 1)
					{
						break;
					}

					var nextFragment = _archiveFragments[index + 1];
					if (TrySetActualStartTimeBetweenFragments(currentFragment, nextFragment))
					{
						break;
					}
				}
			}

			_actualEndTime = nearestFragment.EndTime;
		}

		protected void SetGreaterPlayTime()
		{
			// Fragments are fetched only from the requested time to now, with no widening.
			_archiveFragments = _getArchiveFragments(ArchiveSubParams.StartTime, DateTime.UtcNow);

			if (_archiveFragments.Count == 0)
			{
				throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
			}

			var firstGreaterFragmentStartTime = _archiveFragments[0].StartTime;
			var firstGreaterFragmentEndTime = _archiveFragments[0].EndTime;

			// A request inside the first fragment plays from that time; otherwise from the first
			// fragment's start.
			if (ArchiveSubParams.StartTime >= firstGreaterFragmentStartTime
			    && ArchiveSubParams.StartTime <= firstGreaterFragmentEndTime)
			{
				_actualStartTime = ArchiveSubParams.StartTime;
			}
			else
			{
				_actualStartTime = firstGreaterFragmentStartTime;
			}

			_actualEndTime = _archiveFragments[_archiveFragments.Count - 1].EndTime;
		}
		
		/// <summary>
		/// Tries the last day, week and month before the requested time, then everything since
		/// 1970, and stops at the first non-empty result.
		/// </summary>
		private List<T> GetNearestArchiveFragments()
		{
			var archiveFragments = new List<T>();

			foreach (ArchiveFragmentsSearchInterval searchInterval in Enum.GetValues(typeof(ArchiveFragmentsSearchInterval)))
			{
				//ищем за период
				if (searchInterval == ArchiveFragmentsSearchInterval.Day)
				{
					archiveFragments = _getArchiveFragments(ArchiveSubParams.StartTime.AddDays(-1), DateTime.UtcNow);
				}
				else if (searchInterval == ArchiveFragmentsSearchInterval.Week)
				{
					archiveFragments = _getArchiveFragments(ArchiveSubParams.StartTime.AddDays(-7), DateTime.UtcNow);
				}
				else if (searchInterval == ArchiveFragmentsSearchInterval.Month)
				{
					archiveFragments = _getArchiveFragments(ArchiveSubParams.StartTime.AddMonths(-1), DateTime.UtcNow);
				}
				//ищем все фрагменты архива
				else if (searchInterval == ArchiveFragmentsSearchInterval.Full)
				{
					archiveFragments = _getArchiveFragments(new DateTime(1970, 1, 1), DateTime.UtcNow);
				}

				if (archiveFragments.Count > 0)
				{
					break;
				}
			}

			return archiveFragments;
		}

		/// <summary>
		/// With the current fragment ending 10:00, the next starting 10:10 and a request at 10:03,
		/// the 3-minute gap is smaller, so playback starts at 9:59. When the next fragment is
		/// nearer it sets its start but returns false; later checks cannot match a time before that
		/// start, so the value stands.
		/// </summary>
		private bool TrySetActualStartTimeBetweenFragments(T currentFragment, T nextFragment)
		{
			if (ArchiveSubParams.StartTime > currentFragment.EndTime
			    && ArchiveSubParams.StartTime < nextFragment.StartTime)
			{
				if (ArchiveSubParams.StartTime - currentFragment.EndTime
				    < nextFragment.StartTime - ArchiveSubParams.StartTime)
				{
					if (currentFragment.Duration.TotalMinutes > PlayingTimeFromEndOfFragmentMin)
					{
						_actualStartTime = currentFragment.EndTime.AddMinutes(-PlayingTimeFromEndOfFragmentMin);
					}
					else
					{
						_actualStartTime = currentFragment.StartTime;
					}

					return true;
				}
				else
				{
					_actualStartTime = nextFragment.StartTime;
				}
			}

			return false;
		}

		/// <summary>
		/// Both ends are inclusive.
		/// </summary>
		private bool TrySetActualStartTimeInsideTheFragment(T currentFragment)
		{
			if (ArchiveSubParams.StartTime >= currentFragment.StartTime
			    && ArchiveSubParams.StartTime <= currentFragment.EndTime)
			{
				_actualStartTime = ArchiveSubParams.StartTime;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Mirrors the forward logic for reverse play; the end time is the first fragment's start.
		/// </summary>
		private void SetBackwardPlayTime()
		{
			_archiveFragments = GetNearestArchiveFragments();
			if (_archiveFragments.Count == 0)
			{
				throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
			}

			var nearestFragment = _archiveFragments[_archiveFragments.Count - 1];

			if (ArchiveSubParams.StartTime > nearestFragment.EndTime)
			{
				_actualStartTime = nearestFragment.EndTime;
			}
			else if (ArchiveSubParams.StartTime < _archiveFragments[0].StartTime)
			{
				// Before the first fragment, reverse play starts one minute into it, or at its end
				// if it lasts a minute or less.
				_actualStartTime = _archiveFragments[0].Duration.TotalMinutes > PlayingTimeFromEndOfFragmentMin
					? _archiveFragments[0].StartTime.AddMinutes(PlayingTimeFromEndOfFragmentMin)
					: _archiveFragments[0].EndTime;
			}
			else
			{
				SetNearestBackwardActualStartTime();
			}

			_actualEndTime = _archiveFragments[0].StartTime;
		}

		/// <summary>
		/// A gap nearer the earlier fragment gives that fragment's end; otherwise one minute into
		/// the later fragment if it lasts over a minute, else _actualStartTime is left unchanged.
		/// </summary>
		private void SetNearestBackwardActualStartTime()
		{
			for (var index = 0; index < _archiveFragments.Count; index++)
			{
				var currentFragment = _archiveFragments[index];

				if (TrySetActualStartTimeInsideTheFragment(currentFragment)
				    || index == _archiveFragments.Count - 1)
				{
					break;
				}

				var nextFragment = _archiveFragments[index + 1];

				if (ArchiveSubParams.StartTime > currentFragment.EndTime
				    && ArchiveSubParams.StartTime < nextFragment.StartTime)
				{
					if (ArchiveSubParams.StartTime - currentFragment.EndTime
					    < nextFragment.StartTime - ArchiveSubParams.StartTime)
					{
						_actualStartTime = currentFragment.EndTime;
					}
					else if (nextFragment.Duration.TotalMinutes > PlayingTimeFromEndOfFragmentMin)
					{
						_actualStartTime = nextFragment.StartTime.AddMinutes(PlayingTimeFromEndOfFragmentMin);
					}

					return;
				}
			}
		}
	}
}
