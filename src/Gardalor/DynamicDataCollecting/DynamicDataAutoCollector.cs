using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Gardalor.DynamicDataCollecting
{
	/// <summary>
	/// What a DynamicDataAutoCollector polls: the ids it watches and the data of one id (null when there is none).
	/// </summary>
	public interface IDynamicDataReceiver<T> where T : class
	{
		List<Guid> WatchedServerIds { get; }

		T ReceiveData(Guid id);
	}

	/// <summary>
	/// Polls each id the receiver watches once an interval, each on its own worker, and raises DataUpdated for the id
	/// after a poll that gave data. A poll still running for an id is not started again; a poll that throws is logged
	/// and gives nothing.
	/// </summary>
	public class DynamicDataAutoCollector<T> where T : class
	{
		private readonly IDynamicDataReceiver<T> _receiver;
		private readonly int _intervalMs;
		private readonly HashSet<Guid> _polling = new HashSet<Guid>();
		private readonly IMcLogger _logger = LoggerFactory.GetLogger("DynamicDataCollecting");

		public event Action<Guid> DataUpdated;

		public DynamicDataAutoCollector(IDynamicDataReceiver<T> receiver, double intervalMs)
		{
			_receiver = receiver;
			_intervalMs = (int)intervalMs;
			new Thread(CollectLoop) { IsBackground = true, Name = "DynamicDataAutoCollector" }.Start();
		}

		private void CollectLoop()
		{
			while (true)
			{
				Guid[] ids;
				try
				{
					ids = _receiver.WatchedServerIds.ToArray();
				}
				catch (InvalidOperationException)
				{
					// The list changed while being read: taken again on the next round.
					ids = new Guid[0];
				}

				foreach (var id in ids)
				{
					lock (_polling)
					{
						if (!_polling.Add(id))
							continue;
					}
					ThreadPool.QueueUserWorkItem(state => Collect((Guid)state), id);
				}

				Thread.Sleep(_intervalMs);
			}
		}

		private void Collect(Guid id)
		{
			try
			{
				if (_receiver.ReceiveData(id) != null)
					DataUpdated?.Invoke(id);
			}
			catch (Exception ex)
			{
				_logger.LogException(ex, "Ошибка при сборе данных для " + id);
			}
			finally
			{
				lock (_polling)
					_polling.Remove(id);
			}
		}
	}
}
