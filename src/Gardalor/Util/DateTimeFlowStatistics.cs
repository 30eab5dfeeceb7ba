using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Util
{
	/// <summary>
	/// Statistics of a flow of frame times: the intervals (ms) between successive times within the last windowMs of
	/// the flow; Avg/Min/Max/Last are intervals, Fps the rate they give. The intervals count as actual once
	/// minValuesCount of them are there and the last time came in lately. A time more than resetAfterMs (0: never)
	/// after the one before, or before it, starts the collection again.
	/// </summary>
	public class DateTimeFlowStatistics
	{
		private readonly double _windowMs;
		private readonly int _minValuesCount;
		private readonly long _resetAfterMs;
		private readonly Queue<KeyValuePair<DateTime, double>> _intervals = new Queue<KeyValuePair<DateTime, double>>();
		private DateTime? _lastTime;
		private int _lastAddTick;

		public DateTimeFlowStatistics(double windowMs, int minValuesCount, long resetAfterMs = 0)
		{
			_windowMs = windowMs;
			_minValuesCount = minValuesCount;
			_resetAfterMs = resetAfterMs;
		}

		public void Add(DateTime time)
		{
			lock (_intervals)
			{
				_lastAddTick = Environment.TickCount;
				if (_lastTime.HasValue)
				{
					var interval = (time - _lastTime.Value).TotalMilliseconds;
					if (interval < 0 || (_resetAfterMs > 0 && interval > _resetAfterMs))
						_intervals.Clear();
					else
						_intervals.Enqueue(new KeyValuePair<DateTime, double>(time, interval));
				}
				_lastTime = time;
				while (_intervals.Count > 0 && (time - _intervals.Peek().Key).TotalMilliseconds > _windowMs)
					_intervals.Dequeue();
			}
		}

		/// <summary>
		/// True when enough intervals are kept and the last time came in less than actualMs ago.
		/// </summary>
		public bool IsStatisticsActual(long actualMs)
		{
			lock (_intervals)
				return _intervals.Count > 0 && _intervals.Count >= _minValuesCount &&
				       unchecked((uint)(Environment.TickCount - _lastAddTick)) < actualMs;
		}

		public double Avg
		{
			get { lock (_intervals) return _intervals.Count == 0 ? 0.0 : _intervals.Average(i => i.Value); }
		}

		public double Min
		{
			get { lock (_intervals) return _intervals.Count == 0 ? 0.0 : _intervals.Min(i => i.Value); }
		}

		public double Max
		{
			get { lock (_intervals) return _intervals.Count == 0 ? 0.0 : _intervals.Max(i => i.Value); }
		}

		public double Last
		{
			get { lock (_intervals) return _intervals.Count == 0 ? 0.0 : _intervals.Last().Value; }
		}

		/// <summary>
		/// Frames a second at the average interval; 0 while no interval is kept.
		/// </summary>
		public double Fps
		{
			get
			{
				var avg = Avg;
				return avg > 0 ? 1000.0 / avg : 0.0;
			}
		}
	}
}
