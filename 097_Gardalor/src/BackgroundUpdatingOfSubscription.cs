/*
 * Keeps a client's subscriptions on a decoding server alive and lets callers add or remove
 * subscribers by sending commands through short-lived command executors. All instances share one
 * static subscriber id and one background keep-alive loop. The first instance constructed starts
 * that loop, and it is cancelled when Dispose brings the count of live instances back to zero.
 * TryAddSubscribers sends a session command per channel, opens a reader queue for each
 * subscriber's decoded frames and keeps one writer for the parent resource the server reports,
 * while TryRemoveSubscribers sends a stream descriptor per channel and checks the id echoed back.
 * Every executor, reader and writer is built over a shared memory factory that is chosen anew,
 * each time, by whether a named mutex is held.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.CommandExecuting;
using Gardalor.Util;

/// <summary>
/// Класс обновляющий подписчиков на сервере декодирования.
/// </summary>
class BackgroundUpdatingOfSubscription : IDisposable
{
    /// <summary>
    /// Created once per process, so every command sent by every instance, keep-alives included,
    /// carries this same id.
    /// </summary>
    static readonly Guid SubscriberId = Guid.NewGuid();
    /// <summary>
    /// Фоновая задача.
    /// </summary>
    static CancellationTokenSource _updatingTaskCancellationToken;
    /// <summary>
    /// Счетчик активных задач
    /// </summary>
    static int _activeTaskCount;
    /// <summary>
    /// Синхронизирующий объект для доступа к запуску/останову фоновой задачи.
    /// </summary>
    static readonly object _updatingTaskSync = new object();

    /// <summary>
    /// Логгер соединения с сервером декодирования. 
    /// </summary>
    readonly IMcLogger _connectionLogger;
    /// <summary>
    /// Был ли освобожден ресурс(Dispose)?
    /// </summary>
    bool _isDisposed;
    /// <summary>
    /// Свежий декодер централизованного видеоресурса.
    /// </summary>
    RawFrameWriter _link;
    /// <summary>
    /// Идентификатор централизованного видеоресурса свежего декодера.
    /// </summary>
    Guid _linkId = Guid.Empty;

    public BackgroundUpdatingOfSubscription(IMcLogger connectionLogger)
    {
        // The logger is checked before the shared counter is touched, so a failed construction
        // neither counts nor starts a background task.
        if(connectionLogger == null)
            throw new ArgumentNullException("connectionLogger");

        _connectionLogger = connectionLogger;
        // The lock makes the increment and the zero test one step: with two instances created at
        // once, only the one that moves the count from 0 to 1 starts the loop.
        lock(_updatingTaskSync)
        {
            //Нет фоновой задачи?
            if(_activeTaskCount++ == 0)
            {
                // A new source is made each time the count rises from zero, so a loop cancelled
                // earlier is never resumed and a fresh one takes its place.
                _updatingTaskCancellationToken = new CancellationTokenSource();
                // The token is read while the lock is held, so the task keeps the source it was
                // started with even if a later instance replaces this field.
                var token = _updatingTaskCancellationToken.Token;
                // The task is not stored anywhere, so the token is its only stop path.
                Task.Run(() => DoUpdatingSubscription(token));
            }
        }
    }

    /// <summary>
    /// Добавление подписчика.
    /// </summary>
    /// <param name="subscriptionSettings">Настройки подписки.</param>
    /// 
    /// <param name="resultDecoders">Декодеры для результатов добавления подписчиков на видеоресурсы.</param>
    /// <returns>Результат добавления подписчиков.</returns>
    public bool TryAddSubscribers(IEnumerable<DecodingChannel> subscriptionSettings, out AddSubscribersResult resultDecoders)
    {
        // Set first so that every false return leaves the out value null.
        resultDecoders = null;
        
        try
        {
            // A new executor is made for each call and disposed when the using block ends, even
            // when an exception escapes.
            using(var commandExecutor = CreateCommandExecutor())
            {
                var dictionary = new Dictionary<IFrameSubscriber, DecodedFrameReader>();

                // This inner block closes the queues already opened for earlier channels when a
                // later step throws, before the outer handlers turn the exception into false.
                try
                {
                    foreach(var videoResourceSetting in subscriptionSettings)
                    {
                        _connectionLogger.LogInfo(String.Format("Добавление подписчика с идентификатором {0} ", videoResourceSetting.DecodingSubscriber.SubscriberId) +
                                            String.Format("на канал с идентификатором {0}", videoResourceSetting.ChannelId));

                        var command = new DecodingSession(Guid.NewGuid(), SubscriberId, videoResourceSetting);
                        var result = (ParentedItem)commandExecutor.Execute(command);

                        // An empty ParentId means the server named no shared parent, so any writer
                        // still held is closed and cleared, and the result then carries a null
                        // Connection.
                        if(result.ParentId == Guid.Empty)
                        {
                            if(_link != null)
                            {
                                _link.Close();
                                _link = null;
                                _linkId = Guid.Empty;
                            }
                        }
                        else if(_linkId != result.ParentId)
                        {
                            // When the parent changes, say from A to B, the writer for A is closed
                            // and one for B replaces it. A repeated id keeps the current writer
                            // across channels and across calls.
                            if (_link != null)
                                _link.Close();

                            _link = CreateCentralizedVideoResourceDecoder(result.ParentId);
                            _linkId = result.ParentId;
                        }

                        // The per-image buffer count comes from the subscriber's post-decoding
                        // parameters and becomes the third argument of the queue.
                        int decodingBuffersCount = videoResourceSetting.DecodingSubscriber.SubscriberParams.PostDecodingParameters.DecodingBuffersCount;

                        // The server's LinkedId names the shared buffers and its Order is passed
                        // as the number of result buffers.
                        DecodedFrameReader queueOfDecodingResults = CreateVideoSourceDecodingResultQueue(result.LinkedId,
                                                                                                         result.Order,
                                                                                                         decodingBuffersCount);
                        try
                        {
                            // Add throws when two channels carry the same subscriber object. The
                            // queue just made is not in the dictionary yet, so it is closed here,
                            // and the outer catch closes the rest.
                            dictionary.Add(videoResourceSetting.DecodingSubscriber, queueOfDecodingResults);
                        }
                        catch
                        {
                            queueOfDecodingResults.Close();
                            throw;
                        }
                    }
                }
                catch
                {
                    // Only the reader queues are closed; the shared writer stays open and stays
                    // held by this instance even though the call fails.
                    foreach(var videoSourceDecodingResultQueue in dictionary.Values)
                    {
                        videoSourceDecodingResultQueue.Close();
                    }

                    throw;
                }

                // The same writer object goes into the result and stays in _link, so a later
                // parent change or Dispose closes the one the caller holds.
                resultDecoders = new AddSubscribersResult(dictionary, _link);
            }
        }
        catch(CommandExecutorException exception) when(!ExceptionFilters.CheckTypeIn(exception, typeof(OperationCanceledException)))
        {
            // When the filter finds an OperationCanceledException inside, this clause is skipped
            // and the general clause below catches it, so both paths return false and differ only
            // in the log message.
            _connectionLogger.LogInfoException(exception, "Ошибка при добавлении подписчика");
            return false;
        }
        catch(Exception exception)
        {
            _connectionLogger.LogInfoException(exception, "Непредвиденная ошибка при добавлении подписчика");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Удаление подписчика.
    /// </summary>
    /// <param name="videoResourceSubscriptionSettings">Настройки подписки на видеоресурсы.</param>
    /// <returns><c>true</c> Удаление подписчика завершилось успехом? Иначе — <c>false</c>.</returns>
    public bool TryRemoveSubscribers(IEnumerable<DecodingChannel> videoResourceSubscriptionSettings)
    {
        try
        {
            using(var commandExecutor = CreateCommandExecutor())
            {
                // Starts true and turns false on any mismatch, while the loop goes on so every
                // channel still gets its removal command.
                var successfulRemovingSubscriber = true;

                foreach(var videoReousrceSetting in videoResourceSubscriptionSettings)
                {
                    _connectionLogger.LogInfo(String.Format("Удаление подписчика с идентификатором {0} ", videoReousrceSetting.DecodingSubscriber.SubscriberId) +
                                              String.Format("с канала с идентификатором {0}", videoReousrceSetting.ChannelId));

                    var command = new ChannelStreamDescriptor(Guid.NewGuid(), SubscriberId, videoReousrceSetting.StreamType, videoReousrceSetting.ChannelId, videoReousrceSetting.DecodingSubscriber.SubscriberId);
                    var removeSubscriberResult = (GroupedItem)commandExecutor.Execute(command);

                    // A channel counts as removed only when the server echoes the subscriber id as
                    // GroupId. With three channels and one mismatch, all three commands are sent
                    // and false is returned, while an exception stops the remaining channels.
                    if(removeSubscriberResult.GroupId != videoReousrceSetting.DecodingSubscriber.SubscriberId)
                    {
                        successfulRemovingSubscriber = false;
                    }
                }

                return successfulRemovingSubscriber;
            }
        }
        catch(CommandExecutorException exception) when(!ExceptionFilters.CheckTypeIn(exception, typeof(OperationCanceledException)))
        {
            _connectionLogger.LogInfoException(exception, "Ошибка при удалении подписчика");
            return false;
        }
        catch(Exception exception)
        {
            _connectionLogger.LogInfoException(exception, "Непредвиденная ошибка при удалении подписчика");
            return false;
        }
    }

    public void Dispose()
    {
        // The early return keeps the shared counter to one decrement per instance.
        if(_isDisposed)
            return;

        _isDisposed = true;
        // The writer is closed but the field keeps its reference.
        if (_link != null)
        {
            _link.Close();
        }

        lock(_updatingTaskSync)
        {
            // Only the last instance to dispose cancels the shared loop; earlier ones leave it
            // running for the rest.
            _activeTaskCount--;
            if(_activeTaskCount == 0)
            {
                // Abort Task
                _updatingTaskCancellationToken.Cancel();
            }
        }
    }

    /// <summary>
    /// Фоновое обновление подписчика на сервере декодирования.
    /// </summary>
    /// <param name="cancellationToken">Токен отмены.</param>

    async Task DoUpdatingSubscription(CancellationToken cancellationToken)
    {
        // The token is checked between rounds, and a cancellation during the delay ends the loop
        // through the exception below.
        while(!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Holds the response timeout in milliseconds, used as the upper bound, so a 10000
                // ms timeout gives a delay drawn from 5000 to 10000.
                var random = (int)ServerConstants.ResponseTimeout.TotalMilliseconds;
                //Задержка от половины до полного интервала обновления
                await Task.Delay(TimeSpan.FromMilliseconds(RandomHelper.GetRandomNumber(random / 2, random)),
                                     cancellationToken).ConfigureAwait(false);
                // The blocking Execute runs on its own long-running thread. No token is passed, so
                // a keep-alive that has started finishes even after cancellation.
                await Task.Factory.StartNew(() =>
                {
                    using(var commandExecutor = CreateCommandExecutor())
                    {
                        //Отправка сообщения Keep-Alive
                        commandExecutor.Execute(new ClientSession(Guid.NewGuid(), SubscriberId));
                    }
                }, TaskCreationOptions.LongRunning);
            }
            catch(TaskCanceledException)
            {
                // A cancelled delay throws here and ends the loop, while the other errors below
                // are logged and the loop waits for its next round.
                return;
            }
            catch(CommandExecutorException exception)
            {
                _connectionLogger.LogInfoException(exception, "Ошибка при отправке keep-alive сообщения на сервер декодирования");
            }
            catch(Exception exception)
            {
                _connectionLogger.LogInfoException(exception, "Непредвиденная ошибка при отправке keep-alive сообщения на сервер декодирования");
            }
        }
    }

    /// <summary>
    /// Создание фабрики разделяемой памяти.
    /// </summary>
    /// <returns>Фабрика разделяемой памяти.</returns>
    static ISharedMemoryFactory CreateSharedMemoryFactory()
    {
        ISharedMemoryFactory factory;

        // Checked on every call, so each executor, reader and writer picks its factory from
        // whether the mutex is held at that moment.
        if(AppMutexChecker.IsAppRunning("DecodingServerAppMutex"))
        {
            factory = new SharedMemoryClientPlatform();
        }
        else
        {
            factory = new GlobalSharedMemoryProvider();
        }
        return factory;
    }

    /// <summary>
    /// Создание декодера для приема данных декодирования видеоисточника,
    /// полученных в рамках совместного использования одного подключения к
    /// базе данных видеоархива несколькими подписчиками.
    /// </summary>
    /// <param name="centralizedVideoResourceId">Идентификатор централизованного видеоисточника.</param>
    /// <returns>Декодер для приема данных декодирования видеоисточника.</returns>
    static RawFrameWriter CreateCentralizedVideoResourceDecoder(Guid centralizedVideoResourceId)
    {
        var factory = CreateSharedMemoryFactory();
        // Only the resource id varies between writers; the size, count and MediumTimeout arguments
        // are the same for every one.
        return new RawFrameWriter(centralizedVideoResourceId,
                                  262144,
                                  5,
                                  ServerConstants.MediumTimeout,
                                  factory);
    }

    /// <summary>
    /// Создание очереди для приема результатов декодирования видеоисточника.
    /// </summary>
    /// <param name="decodingResultBufferId">Идентификатор буферов для результатов декодирования.</param>
    /// <param name="numberOfDecodingResultBuffers">Количество буферов для результтов декодирования.</param>
    /// <param name="decodingBuffersCount">Количество буферов для одного изображения.</param>
    /// <returns>Очередь для приема результатов декодирования видеоисточника.</returns>
    static DecodedFrameReader CreateVideoSourceDecodingResultQueue(Guid decodingResultBufferId, int numberOfDecodingResultBuffers, int decodingBuffersCount)
    {
        var factory = CreateSharedMemoryFactory();
        // The queue's buffer count is the Order value taken from the server's reply.
        return new DecodedFrameReader(decodingResultBufferId,
                                      numberOfDecodingResultBuffers,
                                      decodingBuffersCount,
                                      factory);
    }

    /// <summary>
    /// Создание исполнителя команд.
    /// </summary>
    /// <returns>Исполнитель команд.</returns>
    static CommandExecutor CreateCommandExecutor()
    {
        var factory = CreateSharedMemoryFactory();
        // Every command, keep-alive, add and remove alike, runs with ShortTimeout.
        return new CommandExecutor(ServerConstants.ProtocolId,
                                   ServerConstants.ShortTimeout,
                                   factory);
    }
}
