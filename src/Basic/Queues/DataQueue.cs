using System;
using System.Collections.Generic;

namespace Basic.Queues
{
	/// <summary>
	/// Потокобезопасная очередь на базе System.Collections.Generic.Queue(T) с расширенной функциональностью:
	/// 1. В очередь можно добавлять данные, когда она заполнена, при этом при переполнении произойдет автоматический сдвиг для очередных данных
	/// 2. Можно получать данные из очереди, когда она пуста, при этом вызывающий данный метод поток не будет блокирован, но получит значение по умолчанию
	/// 3. Можно добавлять обработчики, которые будут выполняться, когда очередь станет готовой для обработки
	/// </summary>
	/// <typeparam name="T">Тип элементов внутри очереди</typeparam>
	public class DataQueue<T> : DataQueueBase<T>
	{
		protected Queue<T> Items;

		/// <summary>
		/// Конструктор без учета группы очередей
		/// </summary>
		/// <param name="maxItemsSize">Максимальное количество элементов</param>
		/// <param name="isVisualizatorQueue">Является ли очередь очередью визуализатора(для интерфейса)</param>
		public DataQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false)
			: this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
		{
		}


		/// <summary>
		/// Конструктор с учетом группы очередей
		/// </summary>
		/// <param name="maxItemsSize">Максимальное количество элементов</param>
		/// <param name="groupName">Имя группы очередей</param>
		/// <param name="isVisualizatorQueue">Является ли очередь очередью визуализатора(для интерфейса)</param>
		public DataQueue(int maxItemsSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
			: this(maxItemsSize, Int32.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
		{
		}

		public DataQueue(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
			: base(maxItemsSize, denyToEnqueueSize, groupName, needFullDecode, isVisualizatorQueue)
		{
			// The initial capacity is twice the limit because the queue briefly holds more than
			// MaxItemsSize before _Shrink runs. This overflows for very large limits.
			Items = new Queue<T>(maxItemsSize * 2);
		}

		protected override void _Clear()
		{
			Items.Clear();
		}

		protected override bool _Shrink()
		{
			bool hasShrinked = false;
			// Drops the oldest items until the count is back at the limit. Returns false only when
			// nothing was removed.
			while (Items.Count > MaxItemsSize)
			{
				Items.Dequeue();
				hasShrinked = true;
			}

			return hasShrinked;
		}

		protected override void _Enqueue(T data)
		{
			Items.Enqueue(data);
		}

		protected override T _Dequeue()
		{
			return Items.Dequeue();
		}

		protected override int _Count
		{
			get { return Items.Count; }
		}

		protected override void _Dispose()
		{
			// After disposal Items is null, which only works because every caller checks
			// _isDisposed or Items first.
			Items = null;
		}

		/// <summary>
		/// Подсчитать количество элементов, имеющих позитивный результат по заданному предикату, без удаления элементов.
		/// </summary>
		/// <param name="predicate">Предикат, по которому считается положительный результат</param>
		public int PositiveConditionCount(Func<T, bool> predicate)
		{
			lock (SyncObj)
			{
				int positiveConditionCount = 0;
				if (Items != null)
				{
					foreach (T item in Items)
					{
						if (predicate(item)) { positiveConditionCount++; }
					}
				}
				return positiveConditionCount;
			}
		}
	}
}
