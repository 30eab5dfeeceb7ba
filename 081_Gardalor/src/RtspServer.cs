/*
 * Accepts TCP connections on one port in a background thread and tracks each live connection. For
 * every accepted socket it sets both timeouts, creates a new bytes memory manager, wraps
 * everything in an RtspClientSession, registers an RtspRequest2 for it under _connectionsLock,
 * subscribes to its Finished event and starts it. Finished removes the entry and releases that
 * connection's resources, while Dispose does the same for all entries still registered and stops
 * the accept loop. Nothing listens until Start is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

using Gardalor;
using Gardalor.Util;


internal class RtspServer : IDisposable
{
    // fields

    // Порт, на котором будет запущен сервер.
    private readonly int _listenPort;

    // Таймаут отправки сообщений из этого сервера
    private readonly int _sendingTimeout;

    // Флаг диспоуза.
    volatile bool _disposed = false;

    // Отвечает за получение списка физических серверов, видеокамер и проч.
    private readonly IFrameReader _mediaSourcesStorage;

    // Отвечает за получение информации о сетевом объекте Компьютер.
    private readonly IVideoFragmentProvider _mediaSourceInfoProvider;

    // Отвечает за получение сообщения для ответов сервера клиентам в ответ на
    // различные запросы.
    private readonly _l0hEhutTBhugvy9vAMAKYYvLUbL _textMessagesProvider;

    /// <summary>
    /// Handed to every session as its RtspHandlerProvider; the constructor checks only
    /// mediaSourcesStorage, so this and the other dependencies may be null.
    /// </summary>
    private readonly RtspAuthorizer _rtspHandlerProvider;

    private readonly IChannelRepository _clientAuthorizer;

    // Словарь для хранения активных соединений
    private readonly Dictionary<RtspRequest2, RtspClientSession> _connections
        = new Dictionary<RtspRequest2, RtspClientSession>();

    // Объект для синхронизации на коллекцией соединений.
    private readonly object _connectionsLock
        = new object();


    public RtspServer(

        // Отвечает за получение списка физических серверов, видеокамер и проч.
        IFrameReader mediaSourcesStorage,

        // Отвечает за получение информации о сетевом объекте Компьютер.
        IVideoFragmentProvider mediaSourceInfoProvider,

        RtspAuthorizer textMessagersProvider,

        IChannelRepository stateAccessor,

        // Порт на котором будет запущен rtps сервер.
        int listePort,

        int sendingTimeout
        )
    {

        if(mediaSourcesStorage == null) throw new ArgumentNullException("mediaSourcesStorage");

        _mediaSourcesStorage = mediaSourcesStorage;
        _mediaSourceInfoProvider = mediaSourceInfoProvider;
        _rtspHandlerProvider = textMessagersProvider;
        _clientAuthorizer = stateAccessor;

        _listenPort              = listePort;
        _sendingTimeout = sendingTimeout;

        // A single provider built from the sending timeout is shared by every connection this
        // server accepts.
        _textMessagesProvider = new _5ilWcS8ilsLAntg0BnkQI51OXnp(sendingTimeout);
    }


    public void Dispose()
    {
        try
        {
            // The flag is set before the snapshot; the accept loop tests it only after each
            // accepted or failed connection.
            if(_disposed) return;
            _disposed = true;

            List<KeyValuePair<RtspRequest2, RtspClientSession>> items;

            lock(_connectionsLock)
            {
                // Copies and clears under the lock, then releases outside it; a Finished handler
                // that runs later finds no entry and skips the release, so each connection's
                // memory manager is disposed by only one of the two paths.
                items = _connections.ToList();
                _connections.Clear();
            }

            foreach(var item in items)
            {
                item.Key.Dispose();
                ((IDisposable)item.Value.BytesMemoryManager).Dispose();
                item.Value.NetClient.Compact();
            }
        }
        catch(Exception ex)
        {
            Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "RtspServer->Dispose");
        }
    }

    public void Start()
    {
        ThreadWrapper.Run(RtspServerThread, "RtspServer");
    }


    void RtspServerThread(ThreadArgs threadArgs)
    {
        try
        {
            Logger._Qz2bV0yH1RKAHhAuM93KEqedssr(
                string.Format("Starting TcpListener, port={0}", _listenPort)
            );

            // TcpListener.Create listens on the port on all local addresses, in IPv6 dual mode
            // where the platform supports it.
            var tcpListener = TcpListener.Create(_listenPort);

            // One AntiFlooder per listening thread is shared by all its sessions, so failed-auth
            // records for a client key carry across that client's connections.
            var antiFlooder = new AntiFlooder();

            try
            {
                tcpListener.Start();
                Logger._Qz2bV0yH1RKAHhAuM93KEqedssr("Started TcpListener");
                while(threadArgs.IsNotCanceled && !_disposed)
                {
                    try
                    {
                        var tcpClient = tcpListener.AcceptTcpClient();
                        // The same value becomes the session Timeout used for frame reads.
                        tcpClient.ReceiveTimeout = _sendingTimeout;
                        tcpClient.SendTimeout = _sendingTimeout;
                        // Each connection gets its own bytes memory manager, disposed through
                        // IDisposable when the connection finishes or the server is disposed.
                        var bytesMemoryManager =  _O40UDqvmYoE33AK1M6rY2cEcntD._UGu78bgplJfBqCoyBKjWuPB5Qck(0x01000000, 0x00080000);
                        var netClient = new RtspClientSession(
                            new TcpNetClient(tcpClient,       51200), _rtspHandlerProvider, _clientAuthorizer, _mediaSourcesStorage, _textMessagesProvider, _mediaSourceInfoProvider, bytesMemoryManager, antiFlooder, _sendingTimeout);

                        // Создаём клиент.
                        var client = new RtspRequest2(netClient);

                        // Subscribed before Start, so a connection that finishes quickly still
                        // reaches the handler.
                        client.Finished += TcpClient_OnDisconnected;

                        // Добавляем клиент в список активных соединений.
                        lock(_connectionsLock)
                        {
                            _connections.Add(client, netClient);
                        }

                        // Запускаем клиент
                        client.Start();
                    }
                    catch(Exception ex)
                    {
                        Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "Rtsp Server (3)");
                        // A failed accept or setup is logged and retried after a short pause
                        // instead of ending the listener.
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "Rtsp Server (0)");
            }
            finally
            {
                // Stops listening on any exit from the loop; errors thrown from here are caught by
                // the outer handler.
                tcpListener.Stop();
                Logger._Qz2bV0yH1RKAHhAuM93KEqedssr("Stopped TcpListener");
            }
        }
        catch(Exception ex)
        {
            Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "Rtsp Server (1)");
        }
    }

    /// <summary>
    /// Raised by a finished RtspRequest2: it removes the entry, unsubscribes and disposes the item,
    /// and releases the session's memory manager and compacts its NetClient only if the entry was
    /// still registered.
    /// </summary>
    void TcpClient_OnDisconnected(RtspRequest2 item)
    {
        RtspClientSession netClient;
        lock(_connectionsLock)
        {
            if(_connections.TryGetValue(item, out netClient))
            {
                _connections.Remove(item);
            }
        }

        item.Finished -= TcpClient_OnDisconnected;
        using(item)
        {
            // A missing entry means Dispose already removed it and released its resources.
            if(netClient == null)  return;

            ((IDisposable)netClient.BytesMemoryManager).Dispose();
            netClient.NetClient.Compact();
        }
    }
}
