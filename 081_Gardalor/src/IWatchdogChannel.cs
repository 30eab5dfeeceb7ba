/*
 * Declares a watchdog channel bound to an endpoint, with asynchronous start, stop, single-byte
 * signal sending, info retrieval and a boolean health check; every call takes an optional token
 * that defaults to none.
 */
using Gardalor.ClientServer.Watchdog;
using System.Threading;
using System.Threading.Tasks;

public interface IWatchdogChannel
{
    string Endpoint { get; }

    Task SendSignalAsync(byte signal, CancellationToken cancellationToken = default);

    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    Task<WatchdogInfo> GetInfoAsync(CancellationToken cancellationToken = default);

    Task<bool> CheckHealthAsync(CancellationToken cancellationToken = default);
}
