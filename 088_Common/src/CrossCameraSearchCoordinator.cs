using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.Archiving;
using InteractiveSearch.Common.CrossCameraTracking;
using Gardalor;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;


/// <summary>
/// Обработка результатов поиска при межкамерном трекинге.
/// 
/// Осуществляет следующий функционал:
/// - приём объектов с форматом <see cref="Gardalor.Archiving.FramePartWithReqId"/> в различных потоках от отдельных серверов;
/// - упорядочивание объектов и запись их в очередь;
/// - определение исчерпания объектов (которые могут прийти);
/// </summary>
public class CrossCameraSearchCoordinator
{
    private bool _processingSuspended; // признак приостановки обработки полученных объектов
    private volatile bool _isShutDown; //флаг о том, что компонент отключен или в разрушаемом состоянии - цепочка вызовов после этого флага запрещена.
    private Dictionary<Guid, List<Guid>> _serverChannels; // словарь, который определяет, какие каналы относятся к какому серверу
    private Dictionary<Guid, IServerSearch> _servers; // Guid сервера и сервер, заполняется при старте
    private Dictionary<Guid, Guid> _lastRequestIds; // Последний guid сообщения для данного сервера
    private Dictionary<Guid, bool> _searchFinished; // признак конца поиска для данного сервера, как только поиск заканчиватся - записываем в словарь
    private Dictionary<Guid, bool> _noArchive; // признак того, что сервер сообщил об отсутствии архива
    private Dictionary<Guid, Queue<FramePartWithReqId>> _channelQueues; // очереди по каналам.
    private DataQueue<DataWithReqId> _incomingQueue; // очередь изображений и кадров в состоянии готовности. вызов - recievedNewObject
    private readonly InteractiveSearchParams _searchParams; // параметры поиска
    private readonly FrameDecodingService _frameDecodingService; // сервис дешифрации кадров
    private readonly IMultiServerConfigReader _multiServerConfigReader; // читатель мульти серверной конфигурации
    private Action<FramePartWithReqId> _receivedNewObject; // событие вызывающееся для каждого полученного объекта в нужном контексте
    private CrossCameraSearchFinishedHandler _searchFinishedCallback; // событие вызывающееся при завершении поиска объектов
    private readonly FramePartLink _sampleForSearch;

    public CrossCameraSearchCoordinator(InteractiveSearchParams searchParams, FrameDecodingService frameDecodingService, IMultiServerConfigReader multiServerConfigReader, Action<FramePartWithReqId> recievedNewObject, CrossCameraSearchFinishedHandler crossCameraSearchFinished, FramePartLink sampleForSearch, Dictionary<Guid, List<Guid>> serverChannelsWithTracking )
    {
        if (multiServerConfigReader == null)
        {
            throw new ArgumentNullException("multiServerConfigReader");
        }

        _searchParams = searchParams;
        _frameDecodingService = frameDecodingService;
        _multiServerConfigReader = multiServerConfigReader;
        _receivedNewObject = recievedNewObject;
        _searchFinishedCallback = crossCameraSearchFinished;
        _sampleForSearch = sampleForSearch;

        // ResetState builds one search worker per server key and one queue per channel;
        // StartSearches relies on every server key in _serverChannels having been registered here.
        ResetState(serverChannelsWithTracking);
    }

    /// <summary>
    /// начало обработки данных
    /// </summary>
    public void StartSearches()
    {
        foreach (KeyValuePair<Guid, IServerSearch> kv in _servers)
        {
            Guid serverGuid = kv.Key;

            var localParams = CreateLocalParamsForServer(serverGuid, _searchParams);

            if (localParams.ChannelParams.Count != 0)
            {
                // A fresh request id per start lets OnDataReceived drop results that carry an
                // older id for this server.
                _lastRequestIds[serverGuid] = Guid.NewGuid();
                _searchFinished[serverGuid] = false;

                IServerSearch server = kv.Value;
                // The last argument 10 is passed to StartSearch as given; results come back
                // through _incomingQueue, not as a return value.
                server.StartSearch(_lastRequestIds[serverGuid], localParams,10);
                server.RequestNextPart(_lastRequestIds[serverGuid]);
            }
            else
            {
                // A server with none of the requested channels counts as finished at once, so it
                // cannot hold back completion.
                _searchFinished[serverGuid] = true;
                if (AllSearchesFinished())
                {
                    NotifyFinished();
                    // Returning here matters because NotifyFinished calls Shutdown, which sets
                    // _servers to null while this loop is still enumerating it.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// вызов генерации event для отправки наружу, и освобождение ресурсов.
    /// </summary>
    public void NotifyFinished()
    {
        // Makes completion one-shot: once Shutdown has run, the callbacks are null and nothing is
        // reported twice.
        if (_isShutDown)
        {
            return;
        }

        // The result is true only if every server reported no archive; with no servers at all, All
        // over an empty set also gives true.
        bool noArchive = AllNoArchive();
        _searchFinishedCallback?.Invoke(noArchive);
        Shutdown();
    }

    /// <summary>
    /// Создаёт локальные параметры поиска для конкретного сервера
    /// </summary>
    /// <param name="serverGuid">ID сервера</param>
    /// <param name="globalParams">общие параметры поиска</param>
    /// <returns>локальные параметры поиска для сервера</returns>
    private InteractiveSearchParams CreateLocalParamsForServer(Guid serverGuid, InteractiveSearchParams globalParams)
    {
        // Throws KeyNotFoundException if the server was not in the dictionary passed to the
        // constructor.
        List<Guid> listChannelsOnServer = _serverChannels[serverGuid];
        var result = new InteractiveSearchParams(globalParams)
        {
            ChannelParams = new List<InteractiveSearchChannelParams>()
        };

        for (int i = 0; i < globalParams.ChannelParams.Count; i++)
        {
            var chParams = globalParams.ChannelParams[i];

            // Only channels listed for this server are kept, in the order of the global list; the
            // other parameters are copied from globalParams.
            if (listChannelsOnServer.Contains(chParams.Channel))
            {
                result.ChannelParams.Add(chParams);
            }
        }
        return result;
    }

    /// <summary>
    /// Проверка что все сервера закончили свои действия
    /// </summary>
    /// <returns>true - все сервера закончили свои действия</returns>
    private bool AllSearchesFinished()
    {
        // With no servers this is true, because All over an empty sequence returns true.
        return _searchFinished.Values.All(b => b);
    }

    /// <summary>
    /// проверяет, что каждый из серверов сообщил об отсутствии архива
    /// </summary>
    /// <returns>true - все сервера сообщили об отсутствии архива</returns>
    private bool AllNoArchive()
    {
        return _noArchive.Values.All(b => b);
    }

    /// <summary>
    /// обновление состояния сущностей внутри компоненнта, и освобождение прежних ресурсов
    /// </summary>
    /// <param name="serverChannelsWithTracking">обновлённый список серверов и камер с трекингом, словарь ['guid сервера']['guid камеры] </param>
    private void ResetState(Dictionary<Guid, List<Guid>> serverChannelsWithTracking)
    {
        _processingSuspended = false;

        _isShutDown = false;

        _serverChannels = serverChannelsWithTracking;
        _servers = new Dictionary<Guid, IServerSearch>();
        _lastRequestIds = new Dictionary<Guid, Guid>();
        _searchFinished = new Dictionary<Guid, bool>();
        _noArchive = new Dictionary<Guid, bool>();
        _channelQueues = new Dictionary<Guid, Queue<FramePartWithReqId>>();

        _incomingQueue = new DataQueue<DataWithReqId>(2048, false, false);
        // Handlers run in the SynchronizationContext captured here, so the coordinator must be
        // created on the thread whose context should receive objects; with no context the captured
        // value is null.
        _incomingQueue.SetNotifyData(SynchronizationContext.Current, OnDataReceived, false);

        foreach (KeyValuePair<Guid, List<Guid>> kvp in _serverChannels)
        {
            foreach (Guid channelGuid in kvp.Value)
            {
                // Add throws on a duplicate channel guid, so a camera must not appear under two
                // servers.
                _channelQueues.Add(channelGuid, new Queue<FramePartWithReqId>());
            }
        }

        foreach (KeyValuePair<Guid, List<Guid>> kp in _serverChannels)
        {
            Guid serverGuid = kp.Key;
            var channelsByServerConfig = new ServerSearchWorker(_frameDecodingService, _multiServerConfigReader, serverGuid, _incomingQueue);
            _servers.Add(serverGuid, channelsByServerConfig);

            _lastRequestIds.Add(serverGuid, Guid.Empty);
            _searchFinished.Add(serverGuid, false);
            _noArchive.Add(serverGuid, false);
        }
    }

    /// <summary>
    /// Обработчик события в очереди на получение объектов.
    /// </summary>
    /// <param name="obj">задел, не реализовывается</param>
    private void OnDataReceived(object obj)
    {
        try
        {
            // This is called once per notification and handles at most one item; a suspended or
            // empty queue leaves the call without effect.
            if (((DataQueueBase<DataWithReqId>) _incomingQueue).Count == 0 || _processingSuspended )
            {
                return;
            }

            DataWithReqId dataWithReqId = _incomingQueue.Dequeue();

            FramePartWithReqId result = null;
            Guid keyReqd = Guid.Empty;
            // Matching by request id both finds the owning server and filters out stale replies;
            // the loop does not break, so the last match wins.
            foreach (KeyValuePair<Guid, Guid> kvp in _lastRequestIds)
            {
                if (kvp.Value != dataWithReqId.reqId) continue;
                keyReqd = kvp.Key;
                result = dataWithReqId as FramePartWithReqId;
            }

            //Если сообщение не относится ни к одному из текущих запросов
            if (result == null)
            {
                return;
            }

            //кладём данные
            if (result.Link != null)
            {
                // The channel must be one of the tracked channels, or the dictionary lookup throws
                // and the catch ends the whole search.
                Guid channelPoint = result.SearchStatus.Channel;
                _channelQueues[channelPoint].Enqueue(result);
            }

            if (result.SearchStatus.SearchFinished)
            {
                _searchFinished[keyReqd] = true;
                if (result.SearchStatus.NoArchive)
                {
                    _noArchive[keyReqd] = true;
                }
            }

            // The next part is requested only after the current one is handled, so each server has
            // one outstanding part at a time.
            if (_servers != null)
            {
                _servers[keyReqd].RequestNextPart(dataWithReqId.reqId);
            }

            PublishQueuedObjects();
        }
        catch (Exception ex)
        {
            // Any failure stops the whole search and reports it as finished, rather than leaving
            // the caller waiting.
            NotifyFinished();
            ErrorLogger.LogException(ex, "");
        }
    }

    /// <summary>
    /// выборка из очередей FIFO
    /// </summary>
    /// <returns>вернёт объект или null, если объектов больше нет</returns>
    private FramePartWithReqId DequeueNext()
    {
        FramePartWithReqId result = null;
        // The channel is chosen by dictionary enumeration order; this is FIFO only within a single
        // channel.
        foreach (KeyValuePair<Guid, Queue<FramePartWithReqId>> kp in _channelQueues)
        {
            if (kp.Value.Count > 0)
            {
                result = kp.Value.Dequeue();
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Цикл выборки из очередей FIFO, который запускается только при необходимости
    /// </summary>
    private void PublishQueuedObjects()
    {
        if (_servers == null)
        {
            NotifyFinished();
            return;
        }

        while (true)
        {
            // This check runs before dequeuing, so completion is reported only once every server
            // is finished and no queued objects remain.
            if (AllSearchesFinished() && _channelQueues.Values.All(q => q.Count == 0))
            {
                NotifyFinished();
                break;
            }

            FramePartWithReqId framePartWithReqId = DequeueNext();

             
            if (framePartWithReqId == null)
            {
                if (AllSearchesFinished())
                {
                    NotifyFinished();
                }
                break;
            }

            if (_sampleForSearch != null)
            {//если объект для поиска в исходном множестве - не публикуем его.
                // The sample being searched for is skipped by id, so the caller never receives the
                // query object as a result.
                if (framePartWithReqId.Link.id.Equals(_sampleForSearch.id))
                    continue;
            }

            _receivedNewObject?.Invoke(framePartWithReqId);
        }
    }
    /// <summary>
    /// Перед завершением компонента - освобождает ресурсы компонента и отписывает обработчики событий
    /// </summary>
    public void Shutdown()
    {
        if (_servers != null)
        {
            foreach (KeyValuePair<Guid, IServerSearch> kp in _servers)
            {
                // Calling Shutdown on a worker is expected to stop further writes into
                // _incomingQueue.
                kp.Value?.Shutdown();
            }

            _servers = null;
        }

        while (((DataQueueBase<DataWithReqId>) _incomingQueue).Count != 0) _ = _incomingQueue.Dequeue();

        _receivedNewObject = null;
        _searchFinishedCallback = null;

        // The flag is set last, so a call to NotifyFinished made during teardown still sees the
        // component as live.
        _isShutDown = true;
    }
}
