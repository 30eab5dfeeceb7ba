using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;
using Gardalor.Util;

namespace Gardalor.Analysis.SearchStructures
{
    /// <summary>
    /// Queues incoming objects and turns them into index entries on a background thread; results
    /// are read back in the same order through TryGetIndexes.
    /// </summary>
    public class AsyncStructureBuilder<T> : IDisposable
    {
        #region Параметры, задающие обновление буфера

        // Время ожидания между попытками построить структуру (мс)
        private const int WaitTimeInMilliseconds = 20;

        // Время ожидания после которого обработка принудительно прерывается
        private const int WaitForProcessStopping = 100;

        // Максимальная емкость буфера
        private const int MaxBufferCapacity = 10000;

        // Граница заполнения буфера после которой включается половинная децимация добавления
        private const int HalfDecimationBufferSize = MaxBufferCapacity / 2; // 5000

        // Граница заполнения буфера после которой включается четвертная децимация
        private const int QuarterDecimationBufferSize = (MaxBufferCapacity * 3) / 4; // 7500

        /* Базовый шаг децимации. При half децимации берется каждый второй элемент,
         * при quarter - каждый четвертый. При переполнении буфера элементы не добавляются.
         */
        private const int IndexBufferBase = 4;

        // Текущий обрабатываемый индекс в буфере на входе
        private int _incomingBufferIndex;
        // текущий обрабатываемый элемент в буфере на выходе
        private int _outgoingBufferIndex;

        // Буфер на входе
        private readonly Queue<ObjectWithTime<T>> _incomingBuffer;
        
        // Буфер на выходе
        private readonly Queue<IndexesWithTime> _outgoingBuffer;
        #endregion

        #region Переменные для Read/Write Lock

        // Обертка для блокирования потоков
        private readonly LockState _blocker;

        // Флаг продолжения работы потока обработки
        private bool _continueWriting;

        #endregion


        #region Строитель, Очистка

        private readonly IIndexStructureBuilder<T> _internalBuilder;
        public AsyncStructureBuilder(LockState blocker, IIndexStructureBuilder<T> builder)
        {
            _internalBuilder = builder;
            _blocker = blocker;
            //буфер на входе
            _incomingBuffer = new Queue<ObjectWithTime<T>>(MaxBufferCapacity);
            _incomingBufferIndex = 0;
            //буфер на выходе
            _outgoingBuffer = new Queue<IndexesWithTime>(MaxBufferCapacity);
            _outgoingBufferIndex = 0;

            // чтобы писатель никогда не останавливался
            _continueWriting = true;

            StartProcessingThread();
        }

        private Thread _processingThread;

        public bool ProcessingActive
        {
            get { return _processingThread.IsAlive; }
        }

        public void StartProcessingThread()
        {
            // чтобы писатель никогда не останавливался
            _continueWriting = true;

            _processingThread = ThreadUtils.CreateThread(Processing, "IndexStructBuilderThread");
            _processingThread.Start();
        }


        #endregion

        #region Интерфейс структуры

        /// <summary>
        /// Добавление объекта в структуру (асинхронно)
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <param name="objectGuid">Идентификатор объекта</param>
        /// <param name="timeStamp">Отметка времени объекта</param>
        /// <param name="channelId">Идентификатор канала объекта</param>
        public void PushObject(T obj, Guid objectGuid, DateTime timeStamp, Guid channelId)
        {
            var structObj = new ObjectWithTime<T>
            {
                Obj = obj,
                Id = objectGuid,
                TimeStamp = timeStamp,
                ChannelId = channelId
            };

            // The counter only moves under this lock, so concurrent callers share one decimation
            // step cycling 1, 2, 3, 0.
            lock (_incomingBuffer)
            {
                _incomingBufferIndex++;
                _incomingBufferIndex %= IndexBufferBase;

                // Below 5000 queued every object is kept; from 5000 every second one is dropped,
                // from 7500 three in four, and at 10000 all.
                if (NeedDecimation(_incomingBuffer.Count, _incomingBufferIndex))
                    return;
                _incomingBuffer.Enqueue(structObj);
            }
        }

        /// <summary>
        /// Получение индекса в новой структуре данных
        /// </summary>
        public bool TryGetIndexes(ref List<int> quickIndexes, ref Guid objectGuid, ref DateTime timestamp, ref Guid channelId)
        {
            // Only the dequeue is locked; the out parameters are filled after release because the
            // entry is no longer shared.
            IndexesWithTime index;
            lock (_outgoingBuffer)
            {
                // An empty queue leaves all ref arguments unchanged.
                if (_outgoingBuffer.Count == 0)
                    return false;
                index = _outgoingBuffer.Dequeue();
            }
            
            quickIndexes = index.Indexes;
            objectGuid = index.Id;
            timestamp = index.TimeStamp;
            channelId = index.ChannelId;
            return true;
        }

        #endregion

        #region Обновление буфера
        /// <summary>
        /// Takes one frame at a time and holds it until no search or save has raised IsReady, then
        /// indexes it under SyncRoot.
        /// </summary>
        private void Processing()
        {
            try
            {
                bool locked = false;
                var started = true;
                ObjectWithTime<T> frame = new ObjectWithTime<T>();
                //Основной цикл работы
                while (_continueWriting)
                {
                    // Если буфер не солдержит элементов, то необходимо ждать
                    if (locked)
                    {
                        // Ожидание
                        Thread.Sleep(WaitTimeInMilliseconds);
                    }
                    else
                    {
                        // The first pass after a frame is handled does not sleep; later passes
                        // sleep 20 ms while the queue is empty or a search or save is pending.
                        locked = true;
                    }
                    if (started)
                    {
                        // извлечь фрэйм из буфера под блокировкой
                        lock (_incomingBuffer)
                        {
                            // The continue re-checks _continueWriting, so Dispose can stop the
                            // loop even when the queue stays empty.
                            if (_incomingBuffer.Count == 0)
                                continue;

                            frame = _incomingBuffer.Dequeue();
                            // Until a frame is indexed, no new frame is dequeued, so a waiting
                            // frame is kept rather than replaced.
                            started = false;
                        }
                    }
                    // While a search or save has set IsReady, the held frame waits and is retried
                    // after the next sleep.
                    if (_blocker.IsReady == false)
                    {
                        // пытаемся вставить фрэйм в обработанные
                        bool decimation;
                        lock (_outgoingBuffer)
                        {
                            // Output decimation uses the same thresholds as input, so if readers
                            // stop calling TryGetIndexes, indexed frames start being dropped from
                            // 5000 queued entries.
                            _outgoingBufferIndex++;
                            _outgoingBufferIndex %= IndexBufferBase;
                            decimation = NeedDecimation(_outgoingBuffer.Count, _outgoingBufferIndex);
                        }
                        if (!decimation)
                        {
                            List<int> indexes;
                            // Adding to the structure shares SyncRoot with searches and saves, so
                            // none of them sees a half-updated structure.
                            lock (_blocker.SyncRoot)
                            {
                                // добавление в структуру (под блокировкой)
                                indexes = _internalBuilder.AddObjectAndReturnIndexes(frame.Obj);
                            }
                            var indexFrame = new IndexesWithTime
                            {
                                Indexes = indexes,
                                Id = frame.Id,
                                TimeStamp = frame.TimeStamp,
                                ChannelId = frame.ChannelId
                            };
                            lock (_outgoingBuffer)
                            {
                                _outgoingBuffer.Enqueue(indexFrame);
                            }
                        }
                        // Reset even when the frame was dropped, so the next frame is fetched at
                        // once.
                        locked = false;
                        started = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the thread after logging; ProcessingActive then reports false
                // and GetAsyncBuilder restarts it.
                ex.ErrorLog("Ошибка при построении индексирующей структуры");
            }
        }

        /// <summary>
        /// Проверка на децимацию текущего элемента децимируемого буфера
        /// </summary>
        /// <param name="bufferLength">Текушая длина буфера, в который планируется добавить элемент</param>
        /// <param name="bufferIndex">Индекс для добавления элемента</param>
        private static bool NeedDecimation(int bufferLength, int bufferIndex)
        {
            // Example at 6000 queued: odd indexes 1 and 3 are dropped, 0 and 2 kept. At 8000 only
            // index 0 is kept.
            if (bufferLength < HalfDecimationBufferSize)
                return false;
            if (bufferLength < QuarterDecimationBufferSize)
                return bufferIndex % 2 != 0;
            return bufferLength >= MaxBufferCapacity || bufferIndex % 4 != 0;
        }
        #endregion

        #region Высвобождение ресурсов

        /// <summary>
        /// Gives the loop 100 ms to see the cleared flag and exit before the thread is aborted.
        /// </summary>
        public void Dispose()
        {
            _continueWriting = false;
            Thread.Sleep(WaitForProcessStopping);
            if (_processingThread.IsAlive)
                _processingThread.Abort();
        }

        #endregion
    }
}
