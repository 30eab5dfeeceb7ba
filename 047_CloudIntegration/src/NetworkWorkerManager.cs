using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

/// <summary>A request served apart from the server's HTTP listener (a peer's): it raises CompleteAsync once answered.</summary>
internal interface INetworkWorker
{
    event EventHandler CompleteAsync;
}

/// <summary>
/// What answers the network workers' requests: the server's request manager (<c>ClientServerMgr</c>), which answers a
/// binary request (a <c>ServerRequest</c> read from the input) as it answers one POSTed to its root path.
/// </summary>
internal interface IWorkerObserver
{
    void AnswerServerRequest(Stream input, Stream output, IPEndPoint remoteEndPoint, IReadOnlyDictionary<string, string> query,
        Action<int> setStatusCode, Action<string> setContentType);
}

/// <summary>The workers of one service that are running (a peer service's).</summary>
internal class PeerWorkerRegistry
{
    private readonly HashSet<INetworkWorker> _workers = new HashSet<INetworkWorker>();

    public void Add(INetworkWorker worker)
    {
        lock (_workers)
            _workers.Add(worker);
    }

    public void Remove(INetworkWorker worker)
    {
        lock (_workers)
            _workers.Remove(worker);
    }

    public int Count
    {
        get
        {
            lock (_workers)
                return _workers.Count;
        }
    }
}

/// <summary>The checker of an outside proxy's connection parameters that a network worker is handed (the peer service's).</summary>
internal class ProxyConnectionChecker : IService
{
}

/// <summary>A network worker's two ends and the network its client is on.</summary>
internal class NetworkWorkerSetup
{
    public NetworkWorkerSetup(PeerRequestReader input, PeerFrameAdapter output, NetworkType networkType)
    {
        Input = input;
        Output = output;
        NetworkType = networkType;
    }

    public PeerRequestReader Input { get; }

    public PeerFrameAdapter Output { get; }

    public NetworkType NetworkType { get; }
}

/// <summary>
/// Starts the network workers (each request on the thread pool, answered by the observer) and stops them
/// (PushInWorker: its input is closed, so a read that waits ends). One for the process.
/// </summary>
internal class NetworkWorkerManager
{
    private static readonly NetworkWorkerManager Instance = new NetworkWorkerManager();

    public static NetworkWorkerManager GetInstance()
    {
        return Instance;
    }

    public INetworkWorker StartNetworkWorker(string tag, NetworkWorkerSetup setup, IWorkerObserver observer,
        PeerWorkerRegistry registry, IAuthorizator authorizator, ConcurrencyLimiter concurrencyLimiter,
        ProxyConnectionChecker proxyConnectionChecker, DisabledFeaturesProvider disabledFeaturesProvider, string name)
    {
        var worker = new NetworkWorker(tag, setup, observer, registry);
        registry.Add(worker);
        ThreadPool.QueueUserWorkItem(state => worker.Run());
        return worker;
    }

    public void PushInWorker(INetworkWorker worker)
    {
        ((NetworkWorker)worker).Stop();
    }

    private class NetworkWorker : INetworkWorker
    {
        private readonly IMcLogger _logger = LoggerFactory.GetLogger("NetworkWorker");
        private readonly string _tag;
        private readonly NetworkWorkerSetup _setup;
        private readonly IWorkerObserver _observer;
        private readonly PeerWorkerRegistry _registry;

        public NetworkWorker(string tag, NetworkWorkerSetup setup, IWorkerObserver observer, PeerWorkerRegistry registry)
        {
            _tag = tag;
            _setup = setup;
            _observer = observer;
            _registry = registry;
        }

        public event EventHandler CompleteAsync;

        public void Run()
        {
            var output = _setup.Output;
            try
            {
                var request = _setup.Input.RequestData;
                var url = new Uri(new Uri("http://peer/"), request.Url ?? "/");
                // Only the binary requests (to the root path) are answered apart from the HTTP listener: a raw request's
                // processor answers an HTTP listener's context.
                if (_observer == null)
                    output.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
                else if (url.AbsolutePath.Trim('/').Length != 0)
                    output.StatusCode = (int)HttpStatusCode.NotFound;
                else
                {
                    var query = System.Web.HttpUtility.ParseQueryString(url.Query);
                    _observer.AnswerServerRequest(_setup.Input.InputStream, output, request.RemoteEndPoint,
                        query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]),
                        status => output.StatusCode = status, contentType => { });
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, _tag + ": error answering a request");
                output.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                try
                {
                    output.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, _tag + ": the answer's end was not sent");
                }
                _setup.Input.InputStream.Dispose();
                _registry.Remove(this);
                CompleteAsync?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Stop()
        {
            _setup.Input.InputStream.Dispose();
        }
    }
}
