/*
 * Keeps a local copy of the videowall config in step with the server. The constructor starts a
 * polling task that loads the config about once a second. When no copy exists yet or the server
 * copy has a later change time, it stores that copy and raises ConfigChanged on the polling
 * thread. SaveConfig writes through the same provider, and Dispose only sets a flag that stops the
 * loop, further saves and further events.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.ConfigProviding;

internal class VideowallConfigWatcher : IDisposable, IServerConnection 
{
        private volatile bool _disposed;
        private VideowallConfig _currentConfig;
        private readonly ConfigProvider _configProvider;

        public event Action<VideowallConfig> ConfigChanged;

        public VideowallConfigWatcher(AuthInfo authInfo, string connectedServerUrl)
        {
            if(authInfo == null)
                throw new ArgumentNullException("authInfo");
            if(connectedServerUrl == null)
                throw new ArgumentNullException("connectedServerUrl");

            _configProvider = new ConfigProvider(connectedServerUrl, authInfo, 60000);

            // LongRunning asks the scheduler for a dedicated thread, since this loop sleeps and
            // repeats until disposal.
            Task.Factory.StartNew(PollConfigLoop, TaskCreationOptions.LongRunning);
        }

        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// Provider errors are logged and turned into null, which the poll loop treats as nothing
        /// new.
        /// </summary>
        public VideowallConfig LoadConfig()
        {
            try
            {
                return _configProvider.GetVideowallConfig();
            }
            catch (ConfigProviderException exc)
            {
                ErrorLogger.LogException(exc, exc.Message);
            }
            return null;
        }

        public VideowallConfig CurrentConfig()
        {
            return _currentConfig;
        }

        public void SaveConfig(VideowallConfig config)
        {
            if(_disposed)
                return;
            try
            {
                _configProvider.SaveVideowallConfig(config);
            }
            catch (ConfigProviderException exc)
            {
                ErrorLogger.LogException(exc, exc.Message);
            }
        }

        private void PollConfigLoop()
        {
            while(!_disposed)
            {
                try
                {
                    VideowallConfig remoteConfig = LoadConfig();

                    // continue still runs the finally block, so a failed load also waits one
                    // second before the retry.
                    if(remoteConfig == null)
                        continue;
                    VideowallConfig localConfig = _currentConfig;

                    // Only a strictly later change time replaces the copy; an equal or older
                    // remote config is ignored.
                    if(localConfig == null || localConfig.ChangedTimeUtc < remoteConfig.ChangedTimeUtc)
                    {
                        _currentConfig = remoteConfig;
                        RaiseConfigChanged(remoteConfig);
                    }
                }
                catch (Exception ex)
                {
                    DebugLogs.Default.LogDebugException(ex, "3bfda410-06b3-4598-8deb-fcd83e75e290");
                }
                finally
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        private void RaiseConfigChanged(VideowallConfig config)
        {
            // Checked again here because Dispose may have happened during the load.
            if(_disposed)
                return;
            // Copying the delegate to a local first keeps the null check valid even if the last
            // handler unsubscribes before the call.
            Action<VideowallConfig> onVideowallConfigChanged = ConfigChanged;

            if(onVideowallConfigChanged == null)
                return;
            onVideowallConfigChanged(config);
        }
    }
