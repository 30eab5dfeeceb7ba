/*
 * Keeps a cached videowall configuration in step with the server by polling once a second on a
 * long-running task started in the constructor. A fetched config replaces the cache only when it
 * is the first one or has a later change time, and then the change event fires on the polling
 * thread. SaveConfig writes straight through to the server. Dispose sets a flag that stops the
 * loop, saving and event raising.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;

internal class VideowallConfigWatcher : IDisposable, IConfigProvider
{
    /// <summary>
    /// Volatile so the polling task sees the flag that Dispose sets from another thread.
    /// </summary>
    private volatile bool _isDisposed;
    private VideowallConfig _videowallConfig;
    private readonly Gardalor.ConfigProviding.ConfigProvider _configProvider;
    public event Action<VideowallConfig> VideowallConfigChanged;

    public VideowallConfigWatcher(AuthInfo authInfo, ServerUrls connectedServerUrls)
    {
        if (authInfo == null)
        {
            throw new ArgumentNullException("authInfo");
        }
        if (connectedServerUrls == null)
        {
            throw new ArgumentNullException("connectedServerUrls");
        }
        this._configProvider = new Gardalor.ConfigProviding.ConfigProvider(connectedServerUrls, authInfo);
        Task.Factory.StartNew(new Action(this.PeriodicallyCheckConfigUpdates), TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Does not wait for the polling task, which exits at its next loop check, after at most the
    /// current fetch and one-second sleep.
    /// </summary>
    public void Dispose()
    {
        this._isDisposed = true;
    }

    /// <summary>
    /// Only ConfigProviderException is reported and turned into null; other exceptions reach the
    /// caller, which in the polling loop ends up in the debug log. Still works after Dispose.
    /// </summary>
    public VideowallConfig FetchVideowallConfig()
    {
        try
        {
            return this._configProvider.GetVideowallConfig();
        }
        catch (ConfigProviderException exception)
        {
            ErrorLogger.ReportException(exception, exception.Message);
        }
        return null;
    }

    public VideowallConfig GetCurrentConfig()
    {
        // Null until the first successful fetch.
        return this._videowallConfig;
    }

    public void SaveConfig(VideowallConfig videowallConfig)
    {
        // After Dispose, saving is skipped without any error.
        if (!this._isDisposed)
        {
            try
            {
                this._configProvider.SaveVideowallConfig(videowallConfig);
            }
            catch (ConfigProviderException exception)
            {
                ErrorLogger.ReportException(exception, exception.Message);
            }
        }
    }

    private void PeriodicallyCheckConfigUpdates()
    {
        while (!this._isDisposed)
        {
            try
            {
                VideowallConfig videowallConfig = this.FetchVideowallConfig();
                if (videowallConfig != null)
                {
                    VideowallConfig config2 = this._videowallConfig;
                    // Example: a fetched config with the same change time as the cached one keeps
                    // the cache and raises no event; only a strictly later time counts.
                    if ((config2 == null) || (config2.ChangedTimeUtc < videowallConfig.ChangedTimeUtc))
                    {
                        this._videowallConfig = videowallConfig;
                        this.OnVideowallConfigChanged(videowallConfig);
                    }
                }
            }
            catch (Exception exception)
            {
                Diagnostics2.Logger.LogDebugException(exception, "3bfda410-06b3-4598-8deb-fcd83e75e290");
            }
            finally
            {
                // Sleeping in finally keeps the 1000 ms pause after an exception too, so repeated
                // failures do not spin the loop.
                Thread.Sleep(0x3e8);
            }
        }
    }

    private void OnVideowallConfigChanged(VideowallConfig c)
    {
        if (this._isDisposed)
        {
            return;
        }
        // Copying the delegate first means an unsubscription between the null check and the call
        // cannot lead to invoking null.
        Action<VideowallConfig> handler = this.VideowallConfigChanged;
        if (handler != null)
        {
            handler(c);
        }
    }
}
