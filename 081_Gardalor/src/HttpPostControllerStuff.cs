/*
 * Carries RTSP text messages over several kinds of channel and checks RTSP credentials and channel
 * access. For a tunnelled session, HttpPostMessagerManager first registers the GET side of a
 * session cookie. That registration creates a one-slot SessionMessageChannel queue and a
 * DualChannelTextTransport around it. A later POST with the same cookie is accepted only while
 * that entry exists, and its ExternalSenderTextChannel is given the same queue. Disposing either
 * side removes and disposes every entry kept for that cookie. TcpNetClient puts a TcpClient behind
 * the byte-pool interface, and RtspAuthorizer validates a request before channel access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Exceptions;
using CommonTools.DataQueue;

/// <summary>
/// Base for text channels that raise Disposed at most once; subclasses supply receive, send and
/// connection state and guard them with ThrowIfDisposed.
/// </summary>
internal abstract class MessageChannelBase : IDisposable, ITextMessager
{
    protected readonly IBytesMemoryManager _bmm;
    private volatile bool _disposed;

    protected MessageChannelBase(IBytesMemoryManager bmm)
    {
        _bmm = bmm;
    }

    public void Dispose()
    {
        try
        {
            if (_disposed)
                return;

            // The handler list is copied and cleared before it is invoked, so handlers are dropped
            // even if one throws; in that case the error is logged and _disposed is not set.
            var disposed = Disposed;
            Disposed = null;
            disposed?.Invoke(this);

            _disposed = true;
        }
        catch (Exception e)
        {
            Logger.LogErrorWithMessage(e, "TextMessager->Dispose");
        }
    }

    protected void ThrowIfDisposed()
    {
        if (_disposed)
            throw new RtspDisposedException("TextMessager already Disposed.");
    }

    public abstract string ReceiveMessage();

    public abstract void SendMessage(string text);

    public abstract bool IsConnected { get; }

    public event Action<ITextMessager> Disposed;
}

/// <summary>
/// Holds one session's messages in memory instead of a socket: SendMessage enqueues, and
/// ReceiveMessage blocks for up to the timeout to dequeue.
/// </summary>
internal class SessionMessageChannel : IDisposable, ITextMessager
{
    public readonly string SessionCookie;
    private readonly int _timeout;
    private volatile bool _disposed;
    private readonly DataQueue<String> _messagesGetRequest = new DataQueue<string>(1, false, false);

    public SessionMessageChannel(String id, int timeout)
    {
        SessionCookie = id;
        _timeout = timeout;
    }

    public void Dispose()
    {
        try
        {
            if (_disposed)
                return;
            // The flag is set before the queue is disposed, so Send and Receive calls that check
            // it afterwards throw RtspDisposedException instead of using the disposed queue.
            _disposed = true;
            _messagesGetRequest.Dispose();
        }
        catch (Exception e)
        {
            Logger.LogErrorWithMessage(e, "Rtsp(534)");
        }
    }

    public bool IsConnected
    {
        // Counts as connected only while at least one message is waiting, so an empty queue reads
        // as disconnected.
        get { return _messagesGetRequest.Count > 0; }
    }

    public string ReceiveMessage()
    {
        if (_disposed)
        {
            throw new RtspDisposedException();
        }

        // A null result means the wait timed out, which is why SendMessage rejects null text: a
        // queued null would look like a timeout.
        var req = _messagesGetRequest.Dequeue(_timeout);
        if (req == null)
        {
            throw new RtspTimeoutException("Rtsp(30)");
        }

        return req;
    }

    public void SendMessage(String text)
    {
        if (text == null) throw new ArgumentNullException("text");

        if (_disposed)
        {
            throw new RtspDisposedException();
        }

        _messagesGetRequest.Enqueue(text);
    }
}

/// <summary>
/// Maps the byte-pool calls onto a TCP socket: AcquireBytes reads, ReleaseBytes writes the given
/// bytes, GetReferenceCount returns the bytes waiting unread, and Compact closes the client.
/// </summary>
internal class TcpNetClient : IReferencedBytesPool
{
    private readonly TcpClient _tcpClient;
    private readonly int _bufferSize;
    private readonly IPEndPoint _ipEndPoint;

    public string RemoteEndpointText
    {
        get
        {
            // An IPv4 peer seen through a dual-stack socket is unmapped, so the text shows plain
            // IPv4 with the port.
            if (IsMappedIPv4)
            {
                var addr = _ipEndPoint.Address.MapToIPv4();
                int port = _ipEndPoint.Port;
                return string.Format("{0}:{1}", addr, port);
            }
            return _tcpClient.Client.RemoteEndPoint.ToString();
        }
    }

    public bool IsMappedIPv4
    {
        get { return _ipEndPoint.Address.IsIPv4MappedToIPv6; }
    }

    public TcpNetClient(TcpClient tcpClient, int bufferSize=51200)
    {
        _tcpClient = tcpClient;
        _bufferSize = bufferSize;
        _ipEndPoint = (IPEndPoint) tcpClient.Client.RemoteEndPoint;
    }

    public IReferencedBytes AcquireBytes(IBytesMemoryManager memoryManager)
    {
        using (var rb = memoryManager.CreateReferencedBytes(_bufferSize))
        {
            int receivedSumm = 0;
            // Example with the default 51200: if the first Read returns 1000 bytes and nothing
            // more is available, a 1000-byte slice is returned; if Read returns 0, an IOException
            // is thrown.
            while (receivedSumm < rb.Length)
            {
                var receivedBytes = _tcpClient.GetStream().Read(rb.Buffer, rb.Offset + receivedSumm, rb.Length - receivedSumm);
                if (receivedBytes <= 0)
                    throw new IOException("NetClient: Couldn't read from network (timeout).");

                receivedSumm += receivedBytes;
                // Reading stops as soon as the socket has nothing buffered, so data that arrives
                // later is left for the next call.
                if (_tcpClient.Available <= 0)
                    return rb.CreateSubReferencedBytes(0, receivedSumm); // все уже получили
            }
            // Reached only when the whole buffer filled while the socket still held more data.
            throw new IOException("NetClient: Couldn't read from network (too much packet).");
        }
    }

    public void ReleaseBytes(IReferencedBytes data)
    {
        _tcpClient.GetStream().Write(data.Buffer, data.Offset, data.Length);
    }

    public int GetReferenceCount()
    {
        return _tcpClient.Available;
    }

    public void Compact()
    {
        _tcpClient.Close();
    }
}

internal class HttpPostMessagerManager : MessagerManager
{
    private readonly int _timeout;
    private readonly Dictionary<string, SessionMessageChannel> dictionaryHttpGets;
    private readonly object _lock;

    public HttpPostMessagerManager(int timeout)
    {
        dictionaryHttpGets = new Dictionary<string, SessionMessageChannel>();
        _messagers = new Dictionary<string, ExternalSenderTextChannel>();
        dictionaryHttpPosts = new Dictionary<string, DualChannelTextTransport>();
        _lock = new object();
        _timeout = timeout;
    }

    public ITextMessager CreateMessager(IReferencedBytesPool socket, IBytesMemoryManager bmm)
    {
        lock (_lock)
        {
            return new NetClientTextChannel(socket, bmm);
        }
    }

    /// <summary>
    /// Registers the GET side; the cookie must be new, so one session never gets two queues.
    /// </summary>
    public ITextMessager BuildEventWithMessage(IReferencedBytesPool socket, IBytesMemoryManager bmm, string xsessioncookie)
    {
        lock (_lock)
        {
            if (dictionaryHttpGets.ContainsKey(xsessioncookie))
            {
                throw new RtspException(string.Format("Can't process HttpGet command: dublicate xsessioncookie ({0}).", xsessioncookie));
            }

            var getAnsworrer = new SessionMessageChannel(xsessioncookie, _timeout);
            var answer = new DualChannelTextTransport(socket, bmm, getAnsworrer, xsessioncookie);
            // Disposing the transport runs cleanup of every dictionary entry for this cookie.
            answer.Disposed += OnDisposedMessagerPoster;
            dictionaryHttpGets.Add(xsessioncookie, getAnsworrer);
            dictionaryHttpPosts.Add(xsessioncookie, answer);
            return answer;
        }
    }

    public ITextMessager BuildEventWithSource(IReferencedBytesPool socket, IBytesMemoryManager bmm, string xsessioncookie)
    {
        lock (_lock)
        {
            SessionMessageChannel getAnswore;
            // A POST is accepted only after its GET registered the cookie, and only once per
            // cookie.
            if (!dictionaryHttpGets.TryGetValue(xsessioncookie, out getAnswore))
            {
                throw new RtspException(string.Format("Can't process HttpPost command: not found xsessioncookie ({0}).", xsessioncookie));
            }

            if (_messagers.ContainsKey(xsessioncookie))
            {
                throw new RtspException(string.Format("Can't process HttpPost command: dublicate xsessioncookie ({0}).", xsessioncookie));
            }

            var messageReciver = new ExternalSenderTextChannel(socket, bmm, getAnswore, xsessioncookie);
            messageReciver.Disposed += OnDisposedMessagerReciver;
            _messagers.Add(xsessioncookie, messageReciver);
            return messageReciver;
        }
    }

    private void OnDisposedMessagerReciver(ITextMessager messager)
    {
        lock (_lock)
        {
            ExternalSenderTextChannel httpPostMessageReciever = messager as ExternalSenderTextChannel;
            if (httpPostMessageReciever == null)
                return;
            var xcookie = httpPostMessageReciever.SessionCookie;
            OnDispotedLocked(xcookie);
        }
    }

    private void OnDisposedMessagerPoster(ITextMessager messager)
    {
        lock (_lock)
        {
            DualChannelTextTransport answer = messager as DualChannelTextTransport;
            if (answer == null)
                return;

            var xcookie = answer.SessionCookie;
            OnDispotedLocked(xcookie);
        }
    }

    /// <summary>
    /// Callers must hold _lock. Each entry is removed before it is disposed, so a nested call for
    /// the same cookie finds nothing. Absent entries are skipped, which covers either side
    /// disposing first and a GET whose POST never arrived.
    /// </summary>
    private void OnDispotedLocked(string xcookie)
    {
        SessionMessageChannel msgGetter;
        if (dictionaryHttpGets.TryGetValue(xcookie, out msgGetter))
        {
            dictionaryHttpGets.Remove(xcookie);
            msgGetter.Dispose();
        }
        ExternalSenderTextChannel msgReciever;
        if (_messagers.TryGetValue(xcookie, out msgReciever))
        {
            _messagers.Remove(xcookie);
            msgReciever.Dispose();
        }

        DualChannelTextTransport msgSender;
        if (dictionaryHttpPosts.TryGetValue(xcookie, out msgSender))
        {
            dictionaryHttpPosts.Remove(xcookie);
            msgSender.Dispose();
        }
    }
}

internal sealed class RtspAuthorizer
{
    private readonly IChannelRepository _configLocker;

    public RtspAuthorizer(IChannelRepository configLocker)
    {
        _configLocker = configLocker;
    }

    /// <summary>
    /// Tries the request's own login and password first; only if no user matches and authInfo is
    /// given does it retry with authInfo's name and the MD5 of its password.
    /// </summary>
    public void Authorize(RtspRequestParams req, AuthInfo authInfo)
    {
        var user = _configLocker.TryGetAuthorizedUser(req.Login, req.Password);
        if (user == null && authInfo != null)
        {
            var validatableLogin = authInfo.UserName;
            var validatablePassword = MD5Helper.MD5HashWithCheckEmpty(authInfo.Password);

            user = _configLocker.TryGetAuthorizedUser(validatableLogin, validatablePassword);
            // The request keeps these fallback credentials, hashed password included, even when
            // this lookup also found no user.
            req.Login = validatableLogin;
            req.Password = validatablePassword;
        }
        if (user == null)
        {
            throw new RtspAuthorizationException(string.Empty);
        }

        // A channel number, when present, takes priority over ChannelId and is resolved through
        // the channel description.
        var cid = req.ChannelNum.HasValue
                ? GetChannelIdFromNum(req.ChannelNum.Value)
                : req.ChannelId
                ;

        if (_configLocker.IsChannelForbidden(user, cid, req.IsArchiveMode))
        {
            throw new RtspException();
        }
    }

    private Guid GetChannelIdFromNum(int intChannelNum)
    {
        var channelConfig = _configLocker.FindChannelDescription(intChannelNum);
        return channelConfig.Id;
    }
}
