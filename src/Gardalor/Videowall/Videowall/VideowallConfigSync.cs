/*
 * Keeps a local copy of the videowall configuration in step with the server. A long-running task
 * started by the constructor loads the config about once a second. When the loaded config is newer
 * than the stored copy, the task stores it and calls the registered handlers on its own thread.
 * Dispose only sets a flag: polling stops after the current pass, and SaveConfig and handler calls
 * become no-ops, while LoadConfig and GetCurrentConfig keep working.
 */
namespace Gardalor.Videowall.Videowall
{
	using global::System;
	using global::System.Runtime.CompilerServices;
	using global::System.Threading;
	using global::System.Threading.Tasks;
	using Gardalor.ClientServer;
	using Gardalor.ClientServer.Videowall;
	using Gardalor.Config;
	using Gardalor.ConfigProviding;
	using Gardalor.Util;

	internal class VideowallConfigSync : IDisposable, IVideowallConfigSync
	{
		private volatile bool _disposed;
		private VideowallConfig _currentConfig;
		private readonly ConfigProvider _configProvider;
		private Action<VideowallConfig> _configChanged;

		/// <summary>
		/// Lock-free subscribe: it combines the new handler with the delegate it read, publishes
		/// the result with CompareExchange, and retries with the fresh value if another thread
		/// changed the field in between, so concurrent adds are not lost.
		/// </summary>
		public void AddConfigChangedHandler(Action<VideowallConfig> b)
		{
			Action<VideowallConfig> current = _configChanged;
			Action<VideowallConfig> original;
			do
			{
				original = current;
				Action<VideowallConfig> updated = (Action<VideowallConfig>)Delegate.Combine(original, b);
				current = Interlocked.CompareExchange(ref _configChanged, updated, original);
			}
			while (current != original);
		}

		/// <summary>
		/// Uses the same retry loop as AddConfigChangedHandler, but with Delegate.Remove; removing
		/// a handler that is not present leaves the field unchanged.
		/// </summary>
		public void RemoveConfigChangedHandler(Action<VideowallConfig> b)
		{
			Action<VideowallConfig> current = _configChanged;
			Action<VideowallConfig> original;
			do
			{
				original = current;
				Action<VideowallConfig> updated = (Action<VideowallConfig>)Delegate.Remove(original, b);
				current = Interlocked.CompareExchange(ref _configChanged, updated, original);
			}
			while (current != original);
		}

		public VideowallConfigSync(AuthInfo b, string s)
		{
			if (b == null)
			{
				throw new ArgumentNullException("authInfo");
			}
			if (s == null)
			{
				throw new ArgumentNullException("connectedServerUrl");
			}
			_configProvider = new ConfigProvider(s, b, 60000);
			Task.Factory.StartNew(() => PollConfigLoop(), TaskCreationOptions.LongRunning);
		}

		public void Dispose()
		{
			_disposed = true;
		}

		/// <summary>
		/// Only ConfigProviderException is reported and turned into null; other exceptions reach
		/// the caller, and the poll loop logs them.
		/// </summary>
		public VideowallConfig LoadConfig()
		{
			try
			{
				return _configProvider.GetVideowallConfig();
			}
			catch (ConfigProviderException x)
			{
				ErrorReporter.ReportException(x, x.Message);
			}
			return null;
		}

		public VideowallConfig GetCurrentConfig()
		{
			return _currentConfig;
		}

		public void SaveConfig(VideowallConfig b)
		{
			if (!_disposed)
			{
				try
				{
					_configProvider.SaveVideowallConfig(b);
				}
				catch (ConfigProviderException x)
				{
					ErrorReporter.ReportException(x, x.Message);
				}
			}
		}

		private void PollConfigLoop()
		{
			while (!_disposed)
			{
				try
				{
					VideowallConfig videowallConfig = LoadConfig();
					if (videowallConfig == null)
					{
						continue;
					}
					VideowallConfig currentConfig = _currentConfig;
					// Replaces the copy only when ChangedTimeUtc is strictly later: a copy stamped
					// T is replaced by one stamped T plus one second, but not by another stamped
					// T.
					if (currentConfig == null || currentConfig.ChangedTimeUtc < videowallConfig.ChangedTimeUtc)
					{
						// The config is stored before the handlers run, so a handler that throws
						// is logged below and the same config is not raised again.
						_currentConfig = videowallConfig;
						RaiseConfigChanged(videowallConfig);
					}
					continue;
				}
				catch (Exception x)
				{
					Diagnostics2.Logger.LogDebugException(x, "3bfda410-06b3-4598-8deb-fcd83e75e290");
					continue;
				}
				finally
				{
					// Runs on every pass, including after continue or an exception, so failures
					// are retried at the same one-second pace.
					Thread.Sleep(1000);
				}
			}
		}

		private void RaiseConfigChanged(VideowallConfig b)
		{
			// Checked again here so that a config loaded just before Dispose is not delivered.
			if (!_disposed)
			{
				Action<VideowallConfig> handler = _configChanged;
				if (handler != null)
				{
					handler(b);
				}
			}
		}
	}
}
