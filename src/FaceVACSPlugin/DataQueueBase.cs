using System;
using System.Collections.Generic;
using System.Threading;

using FaceVACSPlugin.Log;

namespace FaceVACSPlugin
{
    public partial interface IQueueWriter<in T>
    {
        int MaxSize { get; set; }

        bool CanEnqueue { get; }

        string GroupName { get; set; }

        bool Overload { get; }

        void ClearOverloadFlag();

        int EnqueuedCnt { get; }

        int DequeuedCnt { get; }

        int ShrinkedCnt { get; }

        void ClearCounters();

        void Clear();

        void Enqueue(T data);

        void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty);
    }

    public partial interface IQueueReader<T>
    {
        bool HasData { get; }

        int Count { get; }

        int Capacity { get; }

        bool IsFilledMoreThanHalf { get; }

        T Dequeue();

        T Dequeue(int millisecondTimeout);

        T Dequeue(out WaitHandle waitHandle);

        List<T> DequeueAll();

        List<T> DequeueAll(int millisecondTimeout);

        List<T> DequeueAll(out WaitHandle waitHandle);

        void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty, bool onlyOnce, bool withData);
    }

    /// <summary>
    /// Thread-safe bounded queue. Writers add under syncObj; once Count exceeds maxSize the oldest
    /// items are dropped and the overload flags are raised. Readers either poll or wait on a
    /// manual-reset event that stays set while the queue holds data.
    /// </summary>
    public abstract class DataQueueBase<T> : IQueueWriter<T>, IQueueReader<T>
    {
        #region Поля

        protected int maxSize;

        protected object syncObj = new object();                                // синхронизация - несколько потоков могут читать и писать

        // При этом здесь ручное сбросо события, а чаще в Queue авто, что тоже можно решить.
        private ManualResetEvent wh = new ManualResetEvent(false);              // событие добавление в очередь

        // Очередь информирует подписчиков об изменениях
        private SynchronizationContext notifyContext;
        private SendOrPostCallback notifyHandler;
        private bool notifyOnlyWhenEmpty;
        private bool notifyOnlyOnce;
        private bool notifyWithData;

        private volatile bool isDisposed;                                       // высталяется при вызове Dispose, если очередь закончила работу

        #endregion

        #region Свойство maxSize

        public int MaxSize
        {
            get { return maxSize; }
            set
            {
                // Shrinking under the same lock as Enqueue keeps a smaller limit from racing with
                // a concurrent add; items dropped here are not counted in shrinkedCnt and do not
                // set overload.
                lock (syncObj)
                {
                    maxSize = value;

                    // Допустимый размер изменился: проверяем overflow
                    if (this._Count > maxSize)
                    {
                        _Shrink();
                    }
                }
            }
        }

        protected int denyToEnqueueSize;

        public bool CanEnqueue
        {
            // Read without the lock, so the answer may be stale by the time Enqueue runs; Enqueue
            // rechecks it inside the lock through _FilterAllows.
            get { return this._Count < denyToEnqueueSize; }
        }

        #endregion

        #region Свойство GroupName

        protected string groupName;
        private static object groupLockObj = new object();

        /// <summary>
        /// Registering the name in the shared static dictionary lets several queues report overload
        /// under one group. The same name can be used by many queues; it is added only once.
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set
            {
                groupName = value;
                if (groupName != null)
                {
                    lock (GroupOverloadFlags)
                    {
                        if (!GroupOverloadFlags.ContainsKey(groupName))
                            GroupOverloadFlags.Add(groupName, false);
                    }
                }
            }
        }

        #endregion

        #region Свойство Overload

        protected bool overload;

        public bool Overload
        {
            get { return overload; }
        }

        /// <summary>
        /// Only this queue's flag is cleared; the group entry in GroupOverloadFlags and the static
        /// counters stay as they are.
        /// </summary>
        public void ClearOverloadFlag()
        {
            overload = false;
        }

        #endregion

        #region Enque/Dequeue count

        protected int enqueuedCnt;
        protected int dequeuedCnt;
        protected int shrinkedCnt;

        public int EnqueuedCnt
        {
            get { lock (syncObj) return enqueuedCnt; }
        }

        public int DequeuedCnt
        {
            get { lock (syncObj) return dequeuedCnt; }
        }

        public int ShrinkedCnt
        {
            get { lock (syncObj) return shrinkedCnt; }
        }

        public void ClearCounters()
        {
            lock (syncObj)
            {
                enqueuedCnt = 0;
                dequeuedCnt = 0;
                shrinkedCnt = 0;
            }
        }

        #endregion

        #region Конструкторы

        public DataQueueBase(int maxSize)
            : this(maxSize, null)
        { }                                       // Queue size, контроль переполнения

        public DataQueueBase(int maxSize, string groupName)
            : this(maxSize, int.MaxValue, groupName)
        { }                          // Что бы можно иметть кучу независимых очередей и по отдельности понимать, была ли соотвествующая переполнена и теряем ли данные

        public DataQueueBase(int maxSize, int denyToEnqueueSize, string groupName)
        {
            this.maxSize = maxSize;
            this.denyToEnqueueSize = denyToEnqueueSize;
            GroupName = groupName;
        }

        #endregion

        #region Реализация интерфейса IQueueWriter<T>

        /// <summary>
        /// Очистка очереди
        /// </summary>
        public void Clear()
        {
            if (!isDisposed)
            {
                lock (syncObj)
                {
                    _Clear();
                }
            }
        }

        protected abstract void _Clear();

        /// <summary>
        /// Укорачивает очередь вплоть до размера maxSize.
        /// </summary>
        /// <returns>
        /// True - что-то удалил
        /// False - не удалил
        /// </returns>
        protected abstract bool _Shrink();

        #region Счетчик частоты Clientserver только при переполнениие очереди

        // Что бы суммарный счетчик overflow только по ClientServerMgr очередям

        /// <summary>
        /// флаг, выставлен, если очередь создана в ClientServerMgr
        /// </summary>
        private bool isClientServerQueue = false;
        /// <summary>
        /// фдаг, выставлен, если очередь создана в ClientServerMgr
        /// </summary>
        public bool IsClientServerQueue
        {
            get { return isClientServerQueue; }
            set { isClientServerQueue = value; }
        }

        /// <summary>
        /// Счетчик переполнения очередей ClientServerMgr.
        /// </summary>
        public static int ClientServerOverloadCounter = 0;

        /// <summary>
        /// Счтечик переполнения обнулен в этой сессии, иначе при том, что стоп был, задетектил бы все равно
        /// </summary>
        private int clientServerOverloadCounterIncrementedSession = 0;

        /// <summary>
        /// 1 - Все очереди создаются в сессиях 2 и больше. В одной сессии переполнение может быть только до 1! Что бы это исключить
        /// </summary>
        private static int clientServerOverloadCounterSession = 1;

        /// <summary>
        /// Bumping the session number lets every ClientServer queue count its next overload again,
        /// one increment per queue per session. Example: session 1 counted, clear makes it 2, then
        /// 1 &lt; 2 allows one more increment.
        /// </summary>
        public static void ClearClientServerOverloadCounter()
        {
            ClientServerOverloadCounter = 0;
            Interlocked.Increment(ref clientServerOverloadCounterSession);
        }

        #endregion

        #region Счетчик частоты AnalyserMgr только при переполнениие очереди

        // Что бы суммарный счетчик overflow только по AnalyserMgr очередям

        /// <summary>
        /// флаг, выставлен, если очередь создана в AnalyserMgr
        /// </summary>
        private bool isAnalyserQueue = false;
        /// <summary>
        /// фдаг, выставлен, если очередь создана в AnalyserMgr
        /// </summary>
        public bool IsAnalyserQueue
        {
            get { return isAnalyserQueue; }
            set { isAnalyserQueue = value; }
        }

        /// <summary>
        /// Счетчик переполнения очередей AnalyserMgr.
        /// </summary>
        public static int AnalyserOverloadCounter = 0;

        /// <summary>
        /// Счтечик переполнения обнулен в этой сессии, иначе при том, что стоп был, задетектил бы все равно
        /// </summary>
        private int analyserOverloadCounterIncrementedSession = 0;

        /// <summary>
        /// 1 - Все очереди создаются в сессиях 2 и больше. В одной сессии переполнение может быть только до 1! Что бы это исключить
        /// </summary>
        private static int analyserOverloadCounterSession = 1;

        /// <summary>
        /// Same scheme as the ClientServer counter: reset the total and start a new session so each
        /// Analyser queue may add at most one to the total per session.
        /// </summary>
        public static void ClearAnalyserOverloadCounter()
        {
            AnalyserOverloadCounter = 0;
            Interlocked.Increment(ref analyserOverloadCounterSession);
        }

        #endregion

        /// <summary>
        /// Order inside the lock: add, notify, shrink, then set the event. Because the shrink
        /// happens after the add, an overflow always drops the oldest item, not the new one. The
        /// global counters are updated after the lock is released so they are not held under
        /// syncObj.
        /// </summary>
        public void Enqueue(T data)
        {
            bool doAnalyserOverload = false;
            lock (syncObj)
            {
                if (isDisposed) return;

                // Фильтр может накладывать свои правила
                if (_FilterAllows(data))
                {
                    _Enqueue(data);
                    enqueuedCnt++;

                    // Если указано о каких событиях уведомлять ДоДобавления, то шлем.
                    if (!notifyOnlyWhenEmpty || this._Count == 1)
                    {
                        if (notifyContext != null && notifyHandler != null)
                        {
                            object notifyData = notifyWithData ? (object)data : null;
                            notifyContext.Post(notifyHandler, notifyData);
                            // A one-shot subscription is cleared inside the lock, so at most one
                            // Post is made even if writers race.
                            if (notifyOnlyOnce)
                            {
                                notifyContext = null;
                                notifyHandler = null;
                                notifyOnlyOnce = false;
                            }
                        }
                    }

                    // contol overload
                    if (this._Count > maxSize)
                    {
                        int old_cnt = this._Count;
                        if (_Shrink())
                        {
                            overload = true;
                            doAnalyserOverload = true;
                            // если был вытеснен
                            if (groupName != null)
                                lock (GroupOverloadFlags)
                                    GroupOverloadFlags[groupName] = true;
                        }
                        // The number of items actually dropped. Example: maxSize 10, Count 11
                        // after add, shrink to 10, so shrinkedCnt grows by 1.
                        shrinkedCnt += old_cnt - this._Count;
                    }

                    // Указываем, что очередь не пуста
                    wh.Set();
                }
            }

            if (doAnalyserOverload)
            {
                bool countClientServer = false;
                bool countAnalyser = false;
                lock (syncObj)
                {
                    // Тем, кто перешел в overload добавляем в суммарный счетчик.
                    int session = clientServerOverloadCounterSession;
                    if (isClientServerQueue && (clientServerOverloadCounterIncrementedSession
                                                < session))
                    {
                        clientServerOverloadCounterIncrementedSession = session;
                        countClientServer = true;
                    }

                    // Тем, кто перешел в overload добавляем в суммарный счетчик.
                    session = analyserOverloadCounterSession;
                    if (isAnalyserQueue && (analyserOverloadCounterIncrementedSession
                                                < session))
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

        protected virtual void AfterEnqueue()
        {
        }

        // Фильтр, который дополнительно наклыдвается на простую емкость
        // обычно именно CanEnqueue, но, как вариант - фильтр, который видит эту очередь, смотрит только на резульат, какого-то правила работы и только затем пускает
        protected virtual bool _FilterAllows(T data)
        {
            return this.CanEnqueue;
        }

        protected abstract void _Enqueue(T data);

        #endregion

        #region Реализация IQueueReader<T>

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public T Dequeue()
        {
            return Dequeue(0);
        }

        /// <summary>
        /// Выталкивает последний объект из очереди.
        /// </summary>
        /// <param name="millisecondTimeout">
        /// Если очередь пуста, то метод засыпает,
        /// пока в очереди не появится новый объект либо
        /// не истечет тайм-аут (передается данный параметр)
        /// </param>
        /// <returns></returns>
        public T Dequeue(int millisecondTimeout)
        {
            T data = default(T);
            if (!isDisposed)
            {
                WaitHandle waitHandle;
                data = Dequeue(out waitHandle);
                // A queue disposed during the wait closes the handle; that case returns the default value.
                try
                {
                    if (waitHandle != null && waitHandle.WaitOne(millisecondTimeout))
                        data = Dequeue(out waitHandle);
                }
                catch (ObjectDisposedException)
                {
                }
            }
            return data;

        }

        /// <summary>
        /// Выталкивает последний объект из очереди
        /// </summary>
        /// <param name="waitHandle">
        /// Если очередь не пуста, то данное значение выставляется в NULL.
        /// Если очередь пуста, то это значение выставляется 
        /// с блокирующим событием, которое активизируется как
        /// только в очереди появится новый объект.
        /// </param>
        /// <returns></returns>
        public T Dequeue(out WaitHandle waitHandle)
        {
            T data = default(T);
            waitHandle = null;
            lock (syncObj)
            {
                if (isDisposed)
                    return data;

                if (this._Count > 0)
                {
                    data = _Dequeue();
                    dequeuedCnt++;
                }
                else
                {
                    waitHandle = wh;
                }

                // Указываем, что очередь пуста
                if (this._Count == 0)
                    wh.Reset();
            }

            return data;
        }

        protected abstract T _Dequeue();

        public List<T> DequeueAll()
        {
            return DequeueAll(0);
        }

        public List<T> DequeueAll(int millisecondTimeout)
        {
            List<T> dataList = null;
            WaitHandle waitHandle;
            dataList = DequeueAll(out waitHandle);
            // A queue disposed during the wait closes the handle; that case returns null.
            try
            {
                if (waitHandle != null && waitHandle.WaitOne(millisecondTimeout))
                    dataList = DequeueAll(out waitHandle);
            }
            catch (ObjectDisposedException)
            {
            }

            return dataList;
        }

        /// <summary>
        /// Drains every item in one locked pass. Returns null, not an empty list, when nothing was
        /// queued or the queue is disposed.
        /// </summary>
        public List<T> DequeueAll(out WaitHandle waitHandle)
        {
            List<T> dataList = null;
            waitHandle = null;
            lock (syncObj)
            {
                if (isDisposed)
                    return dataList;

                if (this._Count > 0)
                {
                    dataList = new List<T>();
                }
                else
                {
                    waitHandle = wh;
                }

                while (this._Count > 0)
                {
                    dataList.Add(_Dequeue());
                    dequeuedCnt++;
                }

                // Указываем, что очередь пуста
                if (this._Count == 0)
                    wh.Reset();
            }

            return dataList;
        }

        public WaitHandle GetWaitHandle()
        {
            return wh;
        }

        /// <summary>
        /// This overload leaves onlyOnce and withData at their previous values.
        /// </summary>
        public void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty)
        {
            lock (syncObj)
            {
                notifyContext = context;
                notifyHandler = handler;
                notifyOnlyWhenEmpty = onlyWhenEmpty;
            }
        }

        public void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty, bool onlyOnce, bool withData)
        {
            lock (syncObj)
            {
                notifyContext = context;
                notifyHandler = handler;
                notifyOnlyWhenEmpty = onlyWhenEmpty;
                notifyOnlyOnce = onlyOnce;
                notifyWithData = withData;
            }
        }

        /// <summary>
        /// Записи находятся в очереди
        /// </summary>
        public bool HasData
        {
            get
            {
                lock (syncObj)
                {
                    return _Count > 0;
                }
            }
        }

        /// <summary>
        /// Кол-во записей в очереди
        /// </summary>
        public int Count
        {
            get
            {
                if (isDisposed)
                    return 0;

                lock (syncObj)
                {
                    return _Count;
                }
            }
        }

        protected abstract int _Count { get; }

        public int Capacity
        {
            get
            {
                return maxSize;
            }
        }

        public bool IsFilledMoreThanHalf
        {
            get
            {
                // Compares against half of maxSize as a double. Example: maxSize 5 is true from
                // Count 3.
                return Count > 0.5 * maxSize;
            }
        }

        /// <summary>
        /// Sets isDisposed before closing the event so that methods checking the flag stop touching
        /// the handle; subclass cleanup errors are logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            lock (syncObj)
            {
                isDisposed = true;
                wh.Set();
                wh.Close();
                try
                {
                    _Dispose();
                }
                catch (Exception ex)
                {
                    AlrLogMgr.LogException(ex, "");
                }
            }
        }

        protected abstract void _Dispose();

        #endregion

        #region Коммуникация с трекером

        private volatile bool isNeedFullDecode;

        public void SettIsNeedFullDecode(bool value)
        {
            isNeedFullDecode = value;
        }

        public bool IsNeedFullDecode
        {
            get { return isNeedFullDecode; }
        }

        #endregion

        /// <summary>
        /// Общий флаг по всем видам фильтрации переполнения,
        /// чтобы можно было реагировать и дальше по месту.
        /// </summary>
        public static Dictionary<string, bool> GroupOverloadFlags = new Dictionary<string, bool>();
    }
}
