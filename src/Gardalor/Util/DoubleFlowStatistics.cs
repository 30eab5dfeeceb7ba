using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Util
{
	/// <summary>
	/// Statistics over a flow of values (decoding times, key-frame spacings): the last valuesCount values are kept;
	/// they count as actual once minValuesCount of them are there and the last came in lately. A pause longer than
	/// resetAfterMs (0: never) between two values starts the collection again.
	/// </summary>
	public class DoubleFlowStatistics
	{
		private readonly int _valuesCount;
		private readonly int _minValuesCount;
		private readonly long _resetAfterMs;
		private readonly Queue<double> _values = new Queue<double>();
		private int _lastAddTick;

		public DoubleFlowStatistics(int valuesCount, int minValuesCount, long resetAfterMs)
		{
			_valuesCount = valuesCount;
			_minValuesCount = minValuesCount;
			_resetAfterMs = resetAfterMs;
		}

		public void Add(double value)
		{
			lock (_values)
			{
				var now = Environment.TickCount;
				if (_resetAfterMs > 0 && _values.Count > 0 && unchecked((uint)(now - _lastAddTick)) > _resetAfterMs)
					_values.Clear();
				_values.Enqueue(value);
				while (_values.Count > _valuesCount)
					_values.Dequeue();
				_lastAddTick = now;
			}
		}

		/// <summary>
		/// True when enough values are kept and the last one came in less than actualMs ago.
		/// </summary>
		public bool IsStatisticsActual(long actualMs)
		{
			lock (_values)
				return _values.Count > 0 && _values.Count >= _minValuesCount &&
				       unchecked((uint)(Environment.TickCount - _lastAddTick)) < actualMs;
		}

		public double Avg
		{
			get { lock (_values) return _values.Count == 0 ? 0.0 : _values.Average(); }
		}

		public double Min
		{
			get { lock (_values) return _values.Count == 0 ? 0.0 : _values.Min(); }
		}

		public double Max
		{
			get { lock (_values) return _values.Count == 0 ? 0.0 : _values.Max(); }
		}

		public double Last
		{
			get { lock (_values) return _values.Count == 0 ? 0.0 : _values.Last(); }
		}
	}
}
