/*
 * Declares a startable, stoppable service that opens watchdog channels by endpoint and reports a
 * host name.
 */
using Gardalor;
using System;
using System.Threading.Tasks;

public interface IServerWatchdogService : IService, IDisposable
{
    IWatchdogChannel OpenChannel(string endpoint);

    Task StartAsync();

    Task StopAsync();

    string GetHostName();
}
