/*
 * Runs a decoding server that takes client commands from a shared-memory listener and routes them
 * to one command processor per client id, while also keeping a registry of decoding channels keyed
 * by stream type and channel id. Startup runs on a background task: it creates the listener,
 * retrying after a delay on failure, and then becomes a loop that evicts clients whose last ping
 * is too old. Convert handles commands under _syncRoot by getting or creating the client and
 * dispatching on the command's runtime type. The IChannelFactory methods create, look up and
 * remove channels through the concurrent dictionary without taking the lock. Dispose cancels the
 * token, takes the listener out, disposes clients and channels, then raises Disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.RealTimeFrameProviding;

namespace Macroscop.Decoders
{
    internal class DecodingServer : IDisposable, IFrameProvider,
        IFrameConverter, IChannelFactory
    {
        private readonly Gardalor.IMcLogger _logger;
        private readonly FrameProviderFinderBase _rawFramesProviderFinder;

        /// <summary>
        /// Shared by the startup retry loop, the eviction loop and Convert; Dispose cancels it,
        /// after which any Convert call throws OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource =
            new CancellationTokenSource();

        private readonly FrameDecodingService
            _frameDecodingService;

        private readonly ISharedMemoryFactory _sharedMemoryFactory;

        private readonly object _syncRoot = new object();
        /// <summary>
        /// A plain Dictionary, so every read and write of it in this class happens while _syncRoot
        /// is held.
        /// </summary>
        private readonly Dictionary<Guid, ClientCommandsProcessor> _clients = new Dictionary<Guid, ClientCommandsProcessor>();
        /// <summary>
        /// Concurrent because the channel factory methods use it without taking _syncRoot.
        /// </summary>
        private readonly ConcurrentDictionary<ChannelKey2, DecodingSubscriptionService> _channels = new ConcurrentDictionary<ChannelKey2, DecodingSubscriptionService>();
        /// <summary>
        /// Both the startup task and Dispose swap this with Interlocked.Exchange, so whichever side
        /// reads the non-null instance is the one that disposes it.
        /// </summary>
        private SharedMemoryCommandsListener _commandsListener;

        public event EventHandler Disposed;

        public DecodingServer(FrameDecodingService frameDecodingService, ISharedMemoryFactory sharedMemoryFactory, FrameProviderFinderBase rawFramesProviderFinder = null)
        {
            if (frameDecodingService == null) throw new ArgumentNullException("frameDecodingService");
            if (sharedMemoryFactory == null) throw new ArgumentNullException("sharedMemoryBuffersFactory");
            _frameDecodingService = frameDecodingService;
            _sharedMemoryFactory = sharedMemoryFactory;
            _rawFramesProviderFinder = rawFramesProviderFinder;
            _logger = ErrorLogger.GetLogger("DecodingServer");
            // When the flag disables the server, no listener is created and no eviction loop runs,
            // but the channel factory methods still work.
            if (!FeatureFlags.IsDecodingServerDisabled())
            {
                // The task is not awaited, so the constructor returns before the listener exists;
                // StartServerAsync catches its own exceptions.
                Task.Run(async () => await StartServerAsync());
            }
        }

        public void Dispose()
        {
            try
            {
                _cancellationTokenSource.Cancel();
                // Dispose clears the field atomically, and the startup task re-checks cancellation
                // after creating a listener, so a listener created after this point is still
                // disposed by that task.
                Interlocked.Exchange(ref _commandsListener, null)?.Dispose();
                lock (_syncRoot)
                {
                    foreach (var client in _clients.Values)
                    {
                        // Each client gets its own try so one failing Dispose does not stop the
                        // others; a channel that throws goes to the outer catch, which logs it and
                        // skips Clear and the Disposed event.
                        try
                        {
                            client.Dispose();
                        }
                        catch (Exception e)
                        {
                            _logger.LogInfoException(e, $"Ошибка при DecodingServer->Dispose");
                        }
                    }

                    _clients.Clear();

                    foreach (var channel in _channels.Values)
                    {
                        channel.Dispose();
                    }

                    _channels.Clear();
                }

                Disposed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                _logger.LogInfoException(e, $"Ошибка при DecodingServer->Dispose");
            }
        }

        IdentifiedItem IFrameConverter.Convert(
            SessionBase command)
        {
            // All dispatch runs under _syncRoot, so commands are serialized with each other and
            // with the eviction sweep, and a client cannot be removed while it handles a command.
            lock (_syncRoot)
            {
                // Dispose cancels before it takes the lock, so any command that gets the lock
                // after that throws here instead of re-creating a client in the cleared
                // dictionary.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                // The client is registered before the type check, so even an unknown command
                // leaves a client entry behind before the exception below.
                var client = GetOrCreateClient(command.ClientId);
                if (command is DecodingSession session)
                {
                    _logger.LogInfo("Поступила команда на добавление подписчика c идентификатором " +
                                                          $"{session.Channel.DecodingSubscriber.SubscriberId} " +
                                                          $"on the channel with id {session.Channel.ChannelId} " +
                                                          $"from client with id {session.ClientId}");
                    return client.AttachSubscriber(session);
                }

                if (command is ChannelStreamDescriptor descriptor)
                {
                    _logger.LogInfo(
                        $"Поступила команда на удаление подписчика с идентификатором {descriptor.SubscriberId} " +
                        $"с канала с идентификатором {descriptor.ChannelId} " +
                        $"от клиента с идентификатором {descriptor.ClientId}");
                    return client.DetachSubscriber(descriptor);
                }

                if (command is ClientSession clientSession)
                {
                    _logger.LogInfo(
                        $"Поступило keep-alive сообщение от клиента {clientSession.ClientId}");
                    return client.KeepAlive(clientSession);
                }

                _logger.LogInfo(
                    $"Поступила неизвестная команда на сервер декодирования {command.GetType().FullName}");
                // Unknown command types are logged and then rejected; the exception propagates out
                // of Convert to its caller.
                throw new ArgumentOutOfRangeException("command");
            }
        }


        private async Task StartServerAsync()
        {
            try
            {
                var stopwatch = Stopwatch.StartNew();
                // Repeats until one listener is created or the token is cancelled.
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    Exception ex;
                    try
                    {
                        Interlocked.Exchange(ref _commandsListener,
                            new SharedMemoryCommandsListener(this, _sharedMemoryFactory,
                                _logger));
                        // Dispose may have run just before the exchange and seen no listener, so
                        // the one created here is taken back and disposed.
                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            Interlocked.Exchange(ref _commandsListener, null)?.Dispose();
                            return;
                        }
                        // On success this call does not return until cancellation, so the startup
                        // task becomes the eviction loop.
                        await RemoveInactiveClientsAsync().ConfigureAwait(false);
                        return;
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }

                    if (ex != null)
                    {
                        // Elapsed time counts from the first attempt: for example, failures at 3 s
                        // and 9 s are silent and retried after 1 s, while a failure at 16 s is
                        // logged and retried after 5 s.
                        var fail10sOrMore = stopwatch.ElapsedMilliseconds > 15_000;
                        if (fail10sOrMore)
                        {
                            _logger.LogInfoException(ex,
                                "Не удалось запустить подсистему Сервер Декодирования: возможно запущен другой экземпляр подсистемы Сервера Декодирования.");
                        }

                        // The delay uses the token, so Dispose during the wait throws
                        // OperationCanceledException, which the outer catch swallows to end
                        // startup quietly.
                        await Task.Delay((fail10sOrMore ? 5_000 : 1_000), _cancellationTokenSource.Token)
                            .ConfigureAwait(false);
                    }
                }
                stopwatch = null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                ErrorLogger.LogUnexpectedException(e,
                    "Непредвиденная ошибка при запуске подсистемы Сервера Декодирования");
            }
        }

        private async Task RemoveInactiveClientsAsync()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // This delay has no token, so after Dispose the loop only sees cancellation
                    // once the current LongTimeout wait has ended.
                    await Task.Delay(ServerConstants.LongTimeout)
                        .ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    break;
                }

                lock (_syncRoot)
                {
                    // Ids are collected first and removed in a second pass, because removing from
                    // the dictionary while enumerating its Values would throw.
                    var inactiveClientIds = new List<Guid>();
                    foreach (var client in _clients.Values)
                    {
                        // The sweep period and the inactivity threshold are the same LongTimeout.
                        if (TickTimeout.IsTimedOut(client.LastPing,
                                ServerConstants.LongTimeout.TotalMilliseconds))
                        {
                            _logger.LogInfo(
                                $"Удаление внешнего клиента с идентификатором {client.ClientId} со всеми подписчиками " +
                                "в виду неактивности");
                            inactiveClientIds.Add(client.ClientId);
                        }
                    }

                    foreach (var clientId in inactiveClientIds)
                    {
                        if (_clients.TryGetValue(clientId, out ClientCommandsProcessor client))
                        {
                            // The entry is removed before Dispose, so a client whose Dispose
                            // throws is still unregistered.
                            _clients.Remove(clientId);
                            try
                            {
                                client.Dispose();
                            }
                            catch (Exception e)
                            {
                                _logger.LogException(e,
                                    $"Ошибка при Удаление внешнего клиента с идентификатором {client.ClientId} со всеми подписчиками " +
                                    "в виду неактивности");
                            }
                        }
                    }
                }
            }
        }

        IChannelSubscriptions IChannelFactory.CreateAndAddChannel(
            DecodingChannel subscriptionParameters, IRawFramesProvider rawFramesProvider)
        {
            var channel = new DecodingSubscriptionService(_frameDecodingService, rawFramesProvider,
                _sharedMemoryFactory, _logger);
            var key = new ChannelKey2(subscriptionParameters.StreamType,
                subscriptionParameters.ChannelId);
            // The indexer replaces any channel already stored under the same stream type and
            // channel id, and the replaced instance is not disposed here.
            _channels[key] = channel;
            return channel;
        }

        IChannelSubscriptions IChannelFactory.GetChannel(
            ChannelKey2 key)
        {
            // An unknown key returns null rather than throwing.
            if (_channels.TryGetValue(key, out DecodingSubscriptionService channel))
            {
                return channel;
            }

            return null;
        }

        void IChannelFactory.RemoveChannel2(ChannelKey2 key)
        {
            // TryRemove lets only one of two concurrent callers with the same key get the channel,
            // so it is disposed once.
            if (_channels.TryRemove(key, out var channel))
            {
                channel.Dispose();
            }
        }

        private ClientCommandsProcessor GetOrCreateClient(Guid clientId)
        {
            // Called only from Convert while _syncRoot is held; _rawFramesProviderFinder may be
            // null because the constructor parameter is optional.
            if (!_clients.TryGetValue(clientId, out ClientCommandsProcessor client))
            {
                client = new ClientCommandsProcessor(clientId, this, _sharedMemoryFactory, _logger, _rawFramesProviderFinder);
                _clients[clientId] = client;
            }

            return client;
        }
    }
}
