/*
 * Holds one accepted connection together with the shared services needed to serve it, checks the
 * required ones at construction and exposes all of them through read-only properties. RtspServer
 * creates one per accepted TCP client, registers it next to its RtspRequest2, and on finish or
 * shutdown disposes its BytesMemoryManager and compacts its NetClient. RtspClientHandler's
 * constructor reads every property into its own fields.
 */
using System;
using System.Threading;

using Gardalor;


internal class RtspClientSession
{
    // fields

    private readonly IReferencedBytesPool _netClient;
    private readonly IFrameReader _mediaSourcesStorage;
    private readonly IVideoFragmentProvider _mediaSourceInfoProvider;
    private readonly _l0hEhutTBhugvy9vAMAKYYvLUbL _textMessagesProvider;
    private readonly IBytesMemoryManager _bytesMemoryManager;
    private readonly AntiFlooder _antiFlooder;
    /// <summary>
    /// The server passes its sending timeout here, the same value it sets as the TCP send and
    /// receive timeouts; the handler uses it for frame reads.
    /// </summary>
    private readonly int _timeout;

    /// <summary>
    /// Parameter and field names differ: textMessagersProvider is stored as _rtspHandlerProvider
    /// and stateAccessor as _clientAuthorizer, and the properties follow the field names.
    /// </summary>
    private readonly RtspAuthorizer _rtspHandlerProvider;
    private readonly IChannelRepository _clientAuthorizer;


    // ctors

    public RtspClientSession(

        // Клиентское соединение.
        IReferencedBytesPool netClient,

        RtspAuthorizer textMessagersProvider,

        IChannelRepository stateAccessor,

        // Отвечает за получение списка физических серверов, видеокамер и проч.
        IFrameReader mediaSourcesStorage,

        // Отвечает за получение сообщения для ответов сервера клиентам в ответ на
        // различные запросы.
        _l0hEhutTBhugvy9vAMAKYYvLUbL textMessagesProvider,

        // Отвечает за получение информации о сетевом объекте Компьютер.
        IVideoFragmentProvider mediaSourceInfoProvider,

        // IBytesMemoryManager
        IBytesMemoryManager bytesMemoryManager,

        // Предохранитель от флуда.
        AntiFlooder antiFlooder,

        // Таймаут отправки сообщений.
        int sendingTimeout
        )
    {
        // Only these five arguments are checked; stateAccessor, textMessagersProvider and
        // mediaSourceInfoProvider are stored even when null.
        if(netClient         == null) throw new ArgumentNullException("netClient");
        if(mediaSourcesStorage      == null) throw new ArgumentNullException("mediaSourcesStorage");
        if(textMessagesProvider      == null) throw new ArgumentNullException("textMessagersProvider");
        if(bytesMemoryManager      == null) throw new ArgumentNullException("bytesMemoryManager");
        if(antiFlooder      == null) throw new ArgumentNullException("antiFlooder");

        _netClient        = netClient;
        _mediaSourcesStorage     = mediaSourcesStorage;
        _mediaSourceInfoProvider  = mediaSourceInfoProvider;
        _textMessagesProvider = textMessagesProvider;
        _bytesMemoryManager = bytesMemoryManager;
        _antiFlooder = antiFlooder;
        // Stored as Timeout without a range check.
        _timeout = sendingTimeout;

        _rtspHandlerProvider = textMessagersProvider;
        _clientAuthorizer = stateAccessor;
    }


    // properties

    public IReferencedBytesPool NetClient
    {
        get { return _netClient; }
    }

    public IFrameReader MediaSourcesStorage
    {
        get { return _mediaSourcesStorage; }
    }

    public IVideoFragmentProvider MediaSourceInfoProvider
    {
        get { return _mediaSourceInfoProvider; }
    }

    public _l0hEhutTBhugvy9vAMAKYYvLUbL TextMessagersProvider
    {
        get { return _textMessagesProvider; }
    }

    public IBytesMemoryManager BytesMemoryManager
    {
        get { return _bytesMemoryManager; }
    }

    public AntiFlooder AntiFlooder
    {
        get { return _antiFlooder; }
    }

    public int Timeout
    {
        get { return _timeout; }
    }

    public RtspAuthorizer RtspHandlerProvider
    {
        get { return _rtspHandlerProvider; }
    }

    public IChannelRepository ClientAuthorizer
    {
        get { return _clientAuthorizer; }
    }

}
