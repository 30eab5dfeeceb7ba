using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Util
{
	/// <summary>
	/// Flow of values per second over a sliding time window: each value is stamped with the tick
	/// count it came at, values older than the window are dropped.
	/// </summary>
	public class FlowPerSecondStatistics
	{
		private readonly object _syncRoot = new object();
		private readonly Queue<KeyValuePair<int, double>> _values = new Queue<KeyValuePair<int, double>>();
		private readonly int _windowMs;
		private readonly int _maxValuesCount;

		public FlowPerSecondStatistics(int windowMs, int maxValuesCount = 100000)
		{
			_windowMs = windowMs;
			_maxValuesCount = maxValuesCount;
		}

		public void AddValueToFlow(double value)
		{
			lock (_syncRoot)
			{
				_values.Enqueue(new KeyValuePair<int, double>(Environment.TickCount, value));
				while (_values.Count > _maxValuesCount)
					_values.Dequeue();
				RemoveOutdated(Environment.TickCount);
			}
		}

		/// <summary>
		/// Sum of the values that came after the first one in the window, divided by the seconds
		/// between the first and the last; null until two values more than a tick apart exist.
		/// </summary>
		public double? FlowPerSecond
		{
			get
			{
				lock (_syncRoot)
				{
					RemoveOutdated(Environment.TickCount);
					if (_values.Count < 2)
						return null;

					var first = _values.Peek();
					var last = _values.Last();
					int elapsedMs = last.Key - first.Key;
					if (elapsedMs <= 0)
						return null;

					return (_values.Sum(x => x.Value) - first.Value) * 1000.0 / elapsedMs;
				}
			}
		}

		private void RemoveOutdated(int now)
		{
			while (_values.Count > 0 && TimeoutChecks.IsTimedOut(_values.Peek().Key, _windowMs))
				_values.Dequeue();
		}
	}

	/// <summary>
	/// Average of the last samples added (at most 60, one a second for the statistics timers).
	/// </summary>
	public class FrameSpeedStatistics
	{
		private const int MaxSamplesCount = 60;

		private readonly object _syncRoot = new object();
		private readonly Queue<double> _samples = new Queue<double>();

		public void AddSample(double value)
		{
			lock (_syncRoot)
			{
				_samples.Enqueue(value);
				if (_samples.Count > MaxSamplesCount)
					_samples.Dequeue();
			}
		}

		/// <summary>
		/// 0 while no sample was added.
		/// </summary>
		public double GetAverage()
		{
			lock (_syncRoot)
			{
				return _samples.Count == 0 ? 0d : _samples.Average();
			}
		}
	}

	/// <summary>
	/// The archive-size counter of the server's statistics timer: the same rolling average under
	/// the name that timer uses.
	/// </summary>
	public class FrameCounterSet : FrameSpeedStatistics
	{
		public double GetSummary()
		{
			return GetAverage();
		}
	}
}
