/*
 * Implements a lock-guarded queue whose storage comes from subclasses through the abstract
 * underscore members, each called while SyncObj is held. Producers call Enqueue, which stores the
 * item, may post a notification to a SynchronizationContext, trims the store through _Shrink once
 * it exceeds MaxItemsSize, and signals a manual-reset event. Consumers take one item or all items,
 * and when the queue is empty they get that event back to wait on; it is reset whenever a removal
 * leaves the queue empty. Dispose wakes waiters and turns later calls into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CommonTools.DataQueue
{
	/// <summary>
	/// Basic thread-safe queue supporting IQueueWriter and IQueueReader.
	/// </summary>
	public abstract class DataQueueBase<T> : IQueueWriter<T>, IQueueReader<T>
	{
		/// <summary>
		/// Set by each stored item and reset once the queue is drained, so a set state means data
		/// may be present; Dispose sets and then closes it.
		/// </summary>
		private readonly ManualResetEvent _wh = new ManualResetEvent(false);
		private SynchronizationContext _notifyContext;
		private SendOrPostCallback _notifyHandler;
		private bool _notifyOnlyWhenEmpty;
		private bool _notifyOnlyOnce;
		private bool _notifyWithData;
		/// <summary>
		/// Volatile because Clear and Count read it before taking SyncObj.
		/// </summary>
		private volatile bool _isDisposed;
		private string _groupName;
		private bool _overload;
		private int _enqueuedCnt;
		private int _dequeuedCnt;
		/// <summary>
		/// Counts items removed by _Shrink, measured as the drop in count around each call.
		/// </summary>
		private int _shrinkedCnt;
		private bool _isClientServerQueue;
		public static int ClientServerOverloadCounter;
		/// <summary>
		/// The last overload session this queue counted in ClientServerOverloadCounter; it starts
		/// at 0 while the session starts at 1, so the first shrink of a flagged queue is counted.
		/// </summary>
		private int clientServerOverloadCounterIncrementedSession;
		private bool _isAnalyserQueue;
		public static int AnalyserOverloadCounter;
		private int analyserOverloadCounterIncrementedSession;
		private static int clientServerOverloadCounterSession = 1;
		private static int analyserOverloadCounterSession = 1;

		/// <summary>
		/// Shared by all queues and locked on itself; a key is added as false when GroupName is
		/// set, and set to true when a queue of that group shrinks. Nothing in this class sets an
		/// existing key back to false.
		/// </summary>
		public static Dictionary<string, bool> GroupOverloadFlags = new Dictionary<string, bool>();
		protected object SyncObj = new object();

		protected int MaxItemsSize;

		protected int DenyToEnqueueSize;

		protected abstract void _Clear();
		protected abstract bool _Shrink();
		protected abstract bool _TryEnqueue(T data);
		protected abstract int _Count { get; }
		protected abstract T _Dequeue();
		protected abstract void _Dispose();
		protected readonly bool NeedFullDecode;

		public int MaxSize
		{
			get
			{
				return MaxItemsSize;
			}
			set
			{
				lock (SyncObj)
				{
					MaxItemsSize = value;
					// Lowering the limit below the current count trims at once, but unlike Enqueue
					// this path leaves the overload flags and ShrinkedCnt unchanged.
					if (_Count > MaxItemsSize)
						_Shrink();
				}
			}
		}

		public bool CanEnqueue
		{
			get
			{
				// Reads _Count without taking SyncObj; the default _FilterAllows calls it while
				// the lock is held.
				return _Count < DenyToEnqueueSize;
			}
		}

		public string GroupName
		{
			get
			{
				return _groupName;
			}
			set
			{
				_groupName = value;

				if (_groupName != null)
					lock (GroupOverloadFlags)
					{
						if (!GroupOverloadFlags.ContainsKey(_groupName))
						{
							GroupOverloadFlags.Add(_groupName, false);
						}
					}
			}
		}

		public bool Overload
		{
			get
			{
				return _overload;
			}
		}

		/// <summary>Sets overload flag to false</summary>
		public void ClearOverloadFlag()
		{
			_overload = false;
		}

		public int EnqueuedCnt
		{
			get
			{
				lock (this.SyncObj)
					return _enqueuedCnt;
			}
		}

		public int DequeuedCnt
		{
			get
			{
				lock (this.SyncObj)
					return _dequeuedCnt;
			}
		}

		public int ShrinkedCnt
		{
			get
			{
				lock (this.SyncObj)
					return _shrinkedCnt;
			}
		}

		public void ClearCounters()
		{
			lock (this.SyncObj)
			{
				_enqueuedCnt = 0;
				_dequeuedCnt = 0;
				_shrinkedCnt = 0;
			}
		}

		protected DataQueueBase(int maxItemsSize, bool needFullDecode, bool isVisualizatorQueue = false)
			: this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
		{
		}

		protected DataQueueBase(int maxItemsSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
			: this(maxItemsSize, int.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
		{
		}

		protected DataQueueBase(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
		{
			MaxItemsSize = maxItemsSize;
			DenyToEnqueueSize = denyToEnqueueSize;
			GroupName = groupName;
			NeedFullDecode = needFullDecode;
		}

		public void Clear()
		{
			if (_isDisposed)
				return;

			lock (SyncObj)
			{
				_Clear();
			}
		}

		public bool IsClientServerQueue
		{
			get
			{
				return _isClientServerQueue;
			}
			set
			{
				_isClientServerQueue = value;
			}
		}

		/// <summary>
		/// Resets the counter and opens a new session, so each client-server queue can add to it
		/// once more on its next shrink.
		/// </summary>
		public static void ClearClientServerOverloadCounter()
		{
			ClientServerOverloadCounter = 0;
			Interlocked.Increment(ref clientServerOverloadCounterSession);
		}

		public bool IsAnalyserQueue
		{
			get
			{
				return _isAnalyserQueue;
			}
			set
			{
				_isAnalyserQueue = value;
			}
		}

		public static void ClearAnalyserOverloadCounter()
		{
			AnalyserOverloadCounter = 0;
			Interlocked.Increment(ref analyserOverloadCounterSession);
		}

		public void Enqueue(T data)
		{
			bool shrink = false;
			lock (SyncObj)
			{
				if (_isDisposed)
					return; // ignore if disposed

				if (_FilterAllows(data))
				{
					if (!_TryEnqueue(data))
						return;

					_enqueuedCnt++;

					// With onlyWhenEmpty set, a count of 1 just after storing means the queue was
					// empty, so a burst of items posts one notification. Post runs the handler
					// later on the context, so it may see more items than the one that triggered
					// it.
					if (!_notifyOnlyWhenEmpty || _Count == 1)
					{
						if (_notifyContext != null && _notifyHandler != null)
						{
							object state = _notifyWithData ? data : null;
							_notifyContext.Post(_notifyHandler, state);
							// A one-shot subscription is dropped after its first post, and later
							// items notify nobody until SetNotifyData is called again.
							if (_notifyOnlyOnce)
							{
								_notifyContext = null;
								_notifyHandler = null;
								_notifyOnlyOnce = false;
							}
						}
					}

					if (_Count > MaxItemsSize)
					{
						var cnt = _Count;
						// If _Shrink returns false the overload flags stay as they are, yet
						// anything it removed still counts in _shrinkedCnt.
						if (_Shrink())
						{
							_overload = true;
							shrink = true;
							if (_groupName != null)
								lock (GroupOverloadFlags)
								{
									GroupOverloadFlags[_groupName] = true;
								}
						}
						_shrinkedCnt += cnt - _Count;
					}

					_wh.Set();
				}
			}

			if (shrink)
			{
				bool countClientServer = false;
				bool countAnalyser = false;
				lock (SyncObj)
				{
					// Example: with session 1 and this queue's counted session 0, the first shrink
					// raises the counter and records 1. Further shrinks add nothing until the
					// clear method moves the session to 2.
					int session = clientServerOverloadCounterSession;
					if (_isClientServerQueue && clientServerOverloadCounterIncrementedSession < session)
					{
						clientServerOverloadCounterIncrementedSession = session;
						countClientServer = true;
					}
					session = analyserOverloadCounterSession;
					if (_isAnalyserQueue && analyserOverloadCounterIncrementedSession < session)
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

			// Also runs when _FilterAllows rejects the item, but not after disposal or a failed
			// _TryEnqueue.
			AfterEnqueue(); // outside SyncObj lock!
		}

		protected virtual void AfterEnqueue()
		{ }

		protected virtual bool _FilterAllows(T data)
		{
			return CanEnqueue;
		}

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		public T Dequeue()
		{
			return Dequeue(0);
		}

		public T Dequeue(int millisecondTimeout)
		{
			WaitHandle wh;
			T data = Dequeue(out wh);
			// WaitOne throws on a handle closed by Dispose; that case returns the default value.
			try
			{
				// After an empty first attempt, this waits at most the timeout and tries once
				// more. Another consumer may take the item first, and then default(T) is returned.
				// A timeout of 0 only tests the current signal.
				if (wh != null && wh.WaitOne(millisecondTimeout))
				{
					data = Dequeue(out wh);
				}
			}
			catch (ObjectDisposedException)
			{
			}
			return data;
		}

		public T Dequeue(out WaitHandle waitHandle)
		{
			T data = default(T);
			waitHandle = null;

			lock (SyncObj)
			{
				// A disposed queue returns default(T) with a null handle, so callers do not wait.
				if (_isDisposed)
					return data; // ignore if disposed

				if (_Count > 0)
				{
					data = _Dequeue();
					_dequeuedCnt++;
				}
				else
				{
					waitHandle = _wh;
				}

				// The reset happens under the same lock that Enqueue holds while setting the
				// event, so the event state matches the count.
				if (_Count == 0)
					_wh.Reset();
			}

			return data;
		}

		public List<T> DequeueAll()
		{
			return DequeueAll(0);
		}

		public List<T> DequeueAll(int millisecondTimeout)
		{
			WaitHandle wh;
			var data = DequeueAll(out wh);
			if (wh != null && wh.WaitOne(millisecondTimeout))
			{
				data = DequeueAll(out wh);
			}
			return data;
		}

		public List<T> DequeueAll(out WaitHandle waitHandle)
		{
			// Stays null, not an empty list, when the queue is empty or disposed.
			List<T> data = null;
			waitHandle = null;

			lock (SyncObj)
			{
				if (_isDisposed)
					return data; // ignore if disposed

				if (_Count > 0)
				{
					data = new List<T>();
					while (_Count > 0)
					{
						data.Add(_Dequeue());
						_dequeuedCnt++;
					}
				}
				else
				{
					waitHandle = _wh;
				}

				if (_Count == 0)
					_wh.Reset();
			}

			return data;
		}

		public WaitHandle GetWaitHandle()
		{
			return _wh;
		}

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

		public bool HasData
		{
			get
			{
				lock (SyncObj)
					return _Count > 0;
			}
		}

		public int Count
		{
			get
			{
				if (_isDisposed)
					return 0;

				lock (SyncObj)
					return _Count;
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
				// Goes through Count, so it is false once disposed; with MaxItemsSize 10 it turns
				// true at 6 items.
				return Count > 0.5 * MaxItemsSize;
			}
		}

		public void Dispose()
		{
			lock (SyncObj)
			{
				_isDisposed = true;
				_notifyHandler = null;
				// Setting before closing wakes threads blocked in WaitOne. Their retry then finds
				// the queue disposed, or WaitOne throws ObjectDisposedException, which
				// Dequeue(int) absorbs.
				_wh.Set();
				_wh.Close();
				try
				{
					// Failures in the subclass cleanup are swallowed, so the queue still ends up
					// marked disposed.
					_Dispose();
				}
				catch (Exception)
				{
					// ignore
				}
			}
		}
	}
}
