/*
 * Talks to a named watchdog: start, stop, set a byte status, fetch info and ask whether it is
 * healthy, all asynchronous with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Gardalor.ClientServer.Watchdog;

public interface IWatchdogClient
{
    string ServiceName { get; }

    Task SetStatusAsync(byte status, CancellationToken cancellationToken = default);

    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    Task<WatchdogInfo> GetInfoAsync(CancellationToken cancellationToken = default);

    Task<bool> IsHealthyAsync(CancellationToken cancellationToken = default);
}
