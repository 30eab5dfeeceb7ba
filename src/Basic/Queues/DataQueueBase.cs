using System;
using System.Collections.Generic;
using System.Threading;
using CommonTools.DataQueue;

namespace Basic.Queues
{
	/// <summary>
	/// Представляет абстрактную очередь данных, потокобезопасную и реализующую механизм ожидания появления в ней новых данных
	/// </summary>
	public abstract class DataQueueBase<T> : IQueueWriter<T>, IQueueReader<T>
	{
		/// <summary>
		/// Словарь, хранящий состояния (как флаг переполнения) для каждой из граппы очередей
		/// </summary>
		public static Dictionary<string, bool> GroupOverloadFlags = new Dictionary<string, bool>();

		/// <summary>
		/// Максимальное количество элементов, которые очередь может содержать (очередь должна контролиовать это ограничение)
		/// </summary>
		protected int MaxItemsSize;

		/// <summary>
		/// Максимально возможное количество элементов в очереди, при котором еще разрешается добавлять очередной элемент
		/// </summary>
		protected int DenyToEnqueueSize;

		/// <summary>
		/// True, если очередь должки быть декодированы полностью, независимо от необходимости для просмотра в клиенте
		/// </summary>
		protected readonly bool NeedFullDecode;

		/// <summary>
		/// True, если очередь является визуализационной (для интерфейса). Нужно для ключевых кадров
		/// </summary>
		private readonly bool _isVisualizatorQueue = false;

		#region notification

		private SynchronizationContext _notifyContext;
		private SendOrPostCallback _notifyHandler;
		private bool _notifyOnlyWhenEmpty;
		private bool _notifyOnlyOnce;
		private bool _notifyWithData;

		#endregion

		private volatile bool _isDisposed;

		private string _groupName;
		private bool _overload;

		private int _enqueuedCnt;
		private int _dequeuedCnt;
		private int _shrinkedCnt;

		private bool _isClientServerQueue;
		/// <summary>
		/// Counts queue overloads per "session". Each queue adds at most 1 between two calls to
		/// ClearClientServerOverloadCounter, because its stored session number must fall behind the
		/// static one first.
		/// </summary>
		public static int ClientServerOverloadCounter;
		private int clientServerOverloadCounterIncrementedSession = 0;
		private static int clientServerOverloadCounterSession = 1;

		private bool _isAnalyserQueue;
		public static int AnalyserOverloadCounter;
		private int analyserOverloadCounterIncrementedSession = 0;
		private static int analyserOverloadCounterSession = 1;

		protected abstract void _Clear();
		
		/// <summary>
		/// Укорачивает очередь до тех пор, пока её размер не будет рен MaxItemsSize
		/// </summary>
		/// <returns>True, если очередь была урезана</returns>
		protected abstract bool _Shrink();

		protected abstract void _Enqueue(T data);

		protected abstract int _Count { get; }

		protected abstract T _Dequeue();

		protected abstract void _Dispose();

		/// <summary>
		/// Задает либо возвращает максимально возможный размер очереди.
		/// Если число, которое задается, является меньшим, чем текущий размер очереди, то очередь будет обрезана
		/// до указанного размера без каких-либо переопределений ее реализации.
		/// </summary> 
		public int MaxSize
		{
			get { return MaxItemsSize; }
			set
			{
				lock (SyncObj)
				{
					MaxItemsSize = value;
					// Lowering MaxSize drops items through _Shrink at once, but this path does not
					// set the overload flag or update the shrink counter.
					if (_Count > MaxItemsSize)
					{
						_Shrink();
					}
				}
			}
		}

		/// <summary>
		/// Возвращает либо задает признак, что в очередь можно выполнить очередную запись. Очередь управляет данным параметром напрямую,
		/// однако, в маркерных очередях, например, наследующихся от DataMarkerQueueBase, данный параметр переопределен и ориентирован на обработку меток.
		/// </summary>
		public bool CanEnqueue
		{
			// DenyToEnqueueSize defaults to Int32.MaxValue, so by default only MaxItemsSize limits
			// the queue, and it does so by dropping items instead of refusing them.
			get { return (_Count < DenyToEnqueueSize); }
		}

		/// <summary>
		/// Имя группы очередей, для которого необходимо отметить переполение или вернуть текущее состояние
		/// Не превращает очередь в группу!!!
		/// </summary>
		public string GroupName
		{
			get
			{
				return _groupName;
			}
			set
			{
				_groupName = value;
				// Registering a name puts a false flag in the shared dictionary. Reassigning the
				// name does not remove the old entry.
				if (_groupName != null)
				{
					lock (DataQueueBase<T>.GroupOverloadFlags)
					{
						if (!DataQueueBase<T>.GroupOverloadFlags.ContainsKey(_groupName))
						{
							DataQueueBase<T>.GroupOverloadFlags.Add(_groupName, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Получает признак, возникло ли переполнение очереди в результате выполнения операций записи
		/// </summary>
		public bool Overload
		{
			get { return _overload; }
		}

		/// <summary>
		/// Шэрит(сбрасывает) признак перегрузки очереди
		/// </summary>
		public void ClearOverloadFlag()
		{
			_overload = false;
		}

		public int EnqueuedCnt
		{
			get
			{
				lock (SyncObj)
				{
					return _enqueuedCnt;
				}
			}
		}

		public int DequeuedCnt
		{
			get
			{
				lock (SyncObj)
				{
					return _dequeuedCnt;
				}
			}
		}

		public int ShrinkedCnt
		{
			get
			{
				lock (SyncObj)
				{
					return _shrinkedCnt;
				}
			}
		}

		public void ClearCounters()
		{
			lock (SyncObj)
			{
				_enqueuedCnt = 0;
				_dequeuedCnt = 0;
				_shrinkedCnt = 0;
			}
		}

		/// <summary>
		/// Конструктор без признака "очередь для отдачи клиентам"
		/// </summary>
		/// <param name="maxItemsSize">Максимальное количество элементов</param>
		/// <param name="needFullDecode">Нужен ли полный декод фрейма (InsColor) </param>
		/// <param name="isVisualizatorQueue">Является ли очередь очередью визуализатора(для интерфейса)</param>
		protected DataQueueBase(int maxItemsSize, bool needFullDecode, bool isVisualizatorQueue = false)
			: this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
		{
		}

		/// <summary>
		/// Конструктор без признака "очередь для отдачи клиентам" с учётом группы очередей
		/// </summary>
		/// <param name="maxItemsSize">Максимальное количество элементов</param>
		/// <param name="groupName">Имя группы очередей</param>
		/// <param name="needFullDecode">Нужен ли полный декод фрейма (InsColor)  </param>
		/// <param name="isVisualizatorQueue">Является ли очередь очередью визуализатора(для интерфейса)</param>
		protected DataQueueBase(int maxItemsSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
			: this(maxItemsSize, Int32.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
		{
		}

		protected object SyncObj = new object();
		readonly ManualResetEvent _wh = new ManualResetEvent(false);

		protected DataQueueBase(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode,
			bool isVisualizatorQueue = false)
		{
			MaxItemsSize = maxItemsSize;
			DenyToEnqueueSize = denyToEnqueueSize;
			GroupName = groupName;
			NeedFullDecode = needFullDecode;
			_isVisualizatorQueue = isVisualizatorQueue;
		}

		/// <summary>
		/// Очищает очередь
		/// </summary>
		public void Clear()
		{
			if (_isDisposed)
				return;

			lock (SyncObj)
			{
				_wh.Reset();
				_Clear();
			}
		}

		public bool IsClientServerQueue
		{
			get { return _isClientServerQueue; }
			set { _isClientServerQueue = value; }
		}

		/// <summary>
		/// Обнулить счетчик ClientServerOverloadCounter
		/// </summary>
		public static void ClearClientServerOverloadCounter()
		{
			ClientServerOverloadCounter = 0;
			// Advancing the session lets every queue count one new overload. The reset itself is
			// not atomic with respect to increments already in flight.
			Interlocked.Increment(ref clientServerOverloadCounterSession);
		}

		public bool IsAnalyserQueue
		{
			get { return _isAnalyserQueue; }
			set { _isAnalyserQueue = value; }
		}

		/// <summary>
		/// Обнулить счетчик AnalyserOverloadCounter
		/// </summary>
		public static void ClearAnalyserOverloadCounter()
		{
			AnalyserOverloadCounter = 0;
			Interlocked.Increment(ref analyserOverloadCounterSession);
		}

		/// <summary>
		/// Добавляет данные на обработку
		/// </summary>
		/// <param name="data">Данные для обработки</param>
		public void Enqueue(T data)
		{
			bool groupOverloaded = false;
			
			lock (SyncObj)
			{
				if (_isDisposed) return;

				// Items rejected by the filter are not counted, do not signal the wait handle and
				// do not notify.
				if (_FilterAllows(data))
				{
					_Enqueue(data);
					_enqueuedCnt++;

					// With onlyWhenEmpty, a notification is posted only for the item that turned
					// an empty queue into a one-item queue. Posting is asynchronous, so the
					// handler runs after the lock is released.
					if (!_notifyOnlyWhenEmpty || _Count == 1)
					{
						if (_notifyContext != null && _notifyHandler != null)
						{
							object state = _notifyWithData ? data : null;
							_notifyContext.Post(_notifyHandler, state);
							if (_notifyOnlyOnce)
							{
								_notifyContext = null;
								_notifyHandler = null;
								_notifyOnlyOnce = false;
							}
						}
					}

					// если в очереди более MaxItemsSize, то избавляемся от устаревших--
					if (_Count > MaxItemsSize)
					{
						int cntBeforeRemove = _Count;

						if (_Shrink())
						{
							_overload = true;
							groupOverloaded = true;
							if (_groupName != null)
							{
								lock (GroupOverloadFlags)
								{
									GroupOverloadFlags[_groupName] = true;
								}
							}
						}

						// Records the number of items actually removed, which can be more than
						// one, as in the sound queue.
						_shrinkedCnt += cntBeforeRemove - _Count;
					}

					// The event stays set while the queue holds data. Dequeue resets it only when
					// the queue becomes empty.
					_wh.Set();
				}
			}

			// Session counters are updated outside the lock. The per-instance session field is
			// checked and marked under the lock, so two racing enqueues on one queue increment once.
			if (groupOverloaded)
			{
				bool countClientServer = false;
				bool countAnalyser = false;
				lock (SyncObj)
				{
					int session = clientServerOverloadCounterSession;
					if (_isClientServerQueue
					    && clientServerOverloadCounterIncrementedSession < session)
					{
						clientServerOverloadCounterIncrementedSession = session;
						countClientServer = true;
					}

					session = analyserOverloadCounterSession;
					if (_isAnalyserQueue
					    && analyserOverloadCounterIncrementedSession < session)
					{
						analyserOverloadCounterIncrementedSession = session;
						countAnalyser = true;
					}
				}
				if (countClientServer)
					Interlocked.Increment(ref ClientServerOverloadCounter);
				if (countAnalyser)
					Interlocked.Increment(ref AnalyserOverloadCounter);
			}

			AfterEnqueue();
		}

		/// <summary>
		/// Вызывается после добавления данных в очередь
		/// </summary>
		protected virtual void AfterEnqueue()
		{ }

		/// <summary>
		/// Этот метод будет унаследован очередями, которые имеют предварительный фильтр перед записью
		/// </summary>
		/// <param name="data">Данные, которые необходимо записать в очередь</param>
		/// <returns>True, если данные можно записать в очередь, иначе False</returns>
		protected virtual bool _FilterAllows(T data)
		{
			return this.CanEnqueue;
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Удаляет данные из очереди задач и возвращает их значение, если очередь пуста, то возвращает ключевое слово default(T).
		/// Вызывающий поток не ожидается в случае пустой очереди.
		/// </summary>
		/// <returns>Данные из очереди задач</returns>
		public T Dequeue()
		{
			return Dequeue(0);
		}

		/// <summary>
		/// Удаляет данные из очереди задач и возвращает их значение, если очередь пуста, то возвращает ключевое слово default(T).
		/// Вызывающий поток не ожидается в случае пустой очереди.
		/// </summary>
		/// <param name="millisecondTimeout">Интервал таймаута ожидания пока очередь станет не пустой в миллисекундах, по истечению которого
		/// слежение за очередью будет прервано, а выполнение вызывающего потока – продолжено. Если значение ожидания установлено в ноль,
		/// то вызывающий поток не будет ожидаться</param>
		/// <returns>Данные из очереди задач</returns>
		public T Dequeue(int millisecondTimeout)
		{
			WaitHandle waitHandle;
			// The first attempt does not wait. Only an empty queue returns the handle, and a
			// timeout of 0 checks once more without blocking. Another reader can take the item
			// between the signal and the second attempt, so the result can still be default(T).
			T to = Dequeue(out waitHandle);
			// A queue disposed during the wait closes the handle; that case returns the default value.
			try
			{
				if (waitHandle != null)
					if (waitHandle.WaitOne(millisecondTimeout))
					{
						to = Dequeue(out waitHandle);
					}
			}
			catch (ObjectDisposedException)
			{
			}

			return to;
		}

		/// <summary>
		/// Удаляет данные из очереди задач и возвращает их значение, если очередь пуста, то возвращает ключевое слово default(T)
		/// </summary>
		/// <returns>Ожидающий объект, ассоциированный с очередью (приоритет операций, где используется данный объект, – средний)</returns>
		public T Dequeue(out WaitHandle waitHandle)
		{
			T tr;
			tr = default(T);
			waitHandle = null;

			lock (SyncObj)
			{
				// A disposed queue returns default(T) without a handle, so callers do not block on
				// the closed event.
				if (_isDisposed) return tr;

				if (_Count > 0)
				{
					tr = _Dequeue();
					_dequeuedCnt++;
				}
				else
				{
					waitHandle = _wh;
				}

				if (_Count == 0)
				{
					_wh.Reset();
				}
			}
			return tr;
		}

		/// <summary>
		/// Удаляет все данные из очереди задач.
		/// Вызывающий поток не ожидается в случае пустой очереди.
		/// </summary>
		/// <returns>Массив данных, удаленных из очереди задач</returns>
		public List<T> DequeueAll()
		{
			return DequeueAll(0);
		}

		/// <summary>
		/// Удаляет все данные из очереди задач.
		/// Вызывающий поток не ожидается в случае пустой очереди.
		/// </summary>
		/// <param name="millisecondTimeout">Интервал таймаута ожидания пока очередь станет не пустой в миллисекундах,
		/// по истечению которого слежение за очередью будет прервано, а выполнение вызывающего потока – продолжено.
		/// Если значение ожидания установлено в ноль, то вызывающий поток не будет ожидаться</param>
		/// <returns>Массив данных, удаленных из очереди задач</returns>
		public List<T> DequeueAll(int millisecondTimeout)
		{
			WaitHandle waitHandle;
			List<T> data = DequeueAll(out waitHandle);
			if (waitHandle != null)
				if (waitHandle.WaitOne(millisecondTimeout))
				{
					data = DequeueAll(out waitHandle);
				}

			return data;
		}

		/// <summary>
		/// Удаляет все данные из очереди задач
		/// </summary>
		/// <returns>Массив данных, удаленных из очереди задач</returns>
		public List<T> DequeueAll(out WaitHandle waitHandle)
		{
			// Returns null, not an empty list, when there is nothing. A disposed queue returns
			// null without a handle.
			List<T> tr = null;
			waitHandle = null;
			lock (SyncObj)
			{
				if (_isDisposed) return tr;

				if (_Count > 0)
				{
					tr = new List<T>();
					while (_Count > 0)
					{
						tr.Add(_Dequeue());
						_dequeuedCnt++;
					}
				}
				else
				{
					waitHandle = _wh;
				}

				if (_Count == 0)
				{
					_wh.Reset();
				}
			}

			return tr;
		}

		/// <summary>
		/// Получает системный объект, который сигнализирует о существовании данных в очереди
		/// </summary>
		/// <returns>Ожидающий объект, ассоциированный с очередью</returns>
		public WaitHandle GetWaitHandle()
		{
			return _wh;
		}

		/// <summary>
		/// Устанавливает очереди параметры специфичного контроля перед записью данных в очередь
		/// </summary>
		/// <param name="context">Контекст отправки данных</param>
		/// <param name="handler">Обработчик, котророму будет передано управлением после записи в очередь</param>
		/// <param name="onlyWhenEmpty">True, если данные будут обработаны лишь тогда, когда очередь пуста</param>
		public void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty)
		{
			lock (SyncObj)
			{
				_notifyContext = context;
				_notifyHandler = handler;
				_notifyOnlyWhenEmpty = onlyWhenEmpty;
			}
		}

		public void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty, bool onlyOnce, bool withData)
		{
			lock (SyncObj)
			{
				_notifyContext = context;
				_notifyHandler = handler;
				_notifyOnlyWhenEmpty = onlyWhenEmpty;
				_notifyOnlyOnce = onlyOnce;
				_notifyWithData = withData;
			}
		}

		/// <summary>
		/// Возвращает признак наличия данных в очереди
		/// </summary>
		public bool HasData
		{
			get
			{
				lock (SyncObj)
				{
					return _Count > 0;
				}
			}
		}

		/// <summary>
		/// Возвращает количество данных в очереди (блокирует очередь)
		/// </summary>
		public int Count
		{
			get
			{
				if (_isDisposed)
					return 0;

				lock (SyncObj)
				{
					return _Count;
				}
			}
		}

		public int Capacity
		{
			get
			{
				return MaxItemsSize;
			}
		}

		public bool IsFilledMoreThanHalf
		{
			get
			{
				// Reads Count under the lock. MaxItemsSize is read without the lock, and for
				// MaxItemsSize 10 the result is true from 6 items on.
				return (Count > 0.5 * MaxItemsSize);
			}
		}

		/// <summary>
		/// Освобождает ресурсы очереди
		/// </summary>
		public void Dispose()
		{
			lock (SyncObj)
			{
				// The flag is set before the event is closed, so later calls that check it never
				// touch the closed handle. GetWaitHandle may still hand out the closed event.
				_isDisposed = true;
				_notifyHandler = null;
				_wh.Set();
				_wh.Close();
				try
				{
					_Dispose();
				}
				catch (Exception ex)
				{
					LogFacade.LogExceptionMessage(ex, "");
				}
			}
		}

		public bool IsNeedFullDecode
		{
			get
			{
				return NeedFullDecode;
			}
		}

		/// <summary>
		/// True, если очередь предназначена готовит данные для визуализатора
		/// </summary>
		public bool IsVisualizatorQueue
		{
			get
			{
				return _isVisualizatorQueue;
			}
		}
	}
}
