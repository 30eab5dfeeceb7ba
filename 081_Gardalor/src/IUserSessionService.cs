/*
 * Starts and stops a session asynchronously, reports its id, and finds watchdog clients by key.
 */
using System;
using System.Threading.Tasks;
using Gardalor;

public interface IUserSessionService : IService, IDisposable
{
  IWatchdogClient GetSession(string sessionKey);

  Task StartSessionAsync();

  Task StopSessionAsync();

  string GetSessionId();
}
