/*
 * Contract for a named watchdog client that is started and stopped, sends one-byte status codes,
 * answers liveness checks and returns WatchdogInfo. Each method takes an optional
 * CancellationToken that defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;
using Gardalor.ClientServer.Watchdog;

public interface IWatchdogClient
{
    string Name { get; }

    Task SendStatusCode(byte statusCode, CancellationToken cancellationToken = default(CancellationToken));

    Task Start(CancellationToken cancellationToken = default(CancellationToken));

    Task Stop(CancellationToken cancellationToken = default(CancellationToken));

    Task<WatchdogInfo> GetWatchdogInfo(CancellationToken cancellationToken = default(CancellationToken));

    Task<bool> IsAlive(CancellationToken cancellationToken = default(CancellationToken));
}
