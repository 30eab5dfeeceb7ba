/*
 * Handles the WPF application lifecycle events. Startup builds a ClientConstructor and an
 * AppKernel for GardalorClientModule from the command-line arguments, starts the kernel, and only
 * then sets _started. Unhandled dispatcher exceptions are logged and swallowed. Session ending is
 * always cancelled; only a shutdown reason asks the constructor to exit. Exit clears the flag,
 * asks the kernel to exit and ends the process.
 */
using System;
using System.Threading;
using System.Windows;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using GUISDK.GuiEngine;

namespace Gardalor.GardalorClient
{
	public partial class App
	{
		/// <summary>
		/// Becomes true only after _app.Start() returns without throwing, and false again on exit;
		/// the activation handlers use it to stay silent before start.
		/// </summary>
		private volatile bool _started;
		private IMcLogger _logger;
		private AppKernel _app;
		private ClientConstructor _clientConstructor;

		private void ApplicationStartup(object sender, StartupEventArgs e)
		{
			SensorScreenHelper.FixWpfTabletSupportProblems();
			_logger = DebugEx.CreateLogger();
			try
			{
				TimeManager.DebugPrintWithTime("StartClient");
				if (!_started)
				{
					//Это применяется для создания шаблонов всем компонентам. не надо перезапускать после входа в профиль
					Gardalor.GUI.Themes.GuiSdkStyleDictionary.ApplyTemplates(Current);
					
				}
				WhireUpGUIManager.IsApp = true;
				Dispatcher.Thread.Name = "Main";
				_clientConstructor = new ClientConstructor();
				_app = AppKernel.CreateAppKernel<GardalorClientModule>(_clientConstructor, new AppKernelParameters(e.Args, true));
				_app.Start();
				_started = true;
			}
			catch (Exception exception)
			{
				_logger.LogException(exception, "Ошибка инициализации.");
				// Any startup failure ends the process with exit code 0.
				ExitProcessHandler.ExitProcess(0);
			}
		}

		private void ApplicationDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			DebugEx.LogError(string.Format("Необработанное исключение.\n{0}", e.Exception));
			// Marking the exception handled keeps the application running after the error is
			// logged.
			e.Handled = true;
		}

		private void ApplicationSessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			// Windows' session end is always refused here; for a shutdown, the client's own exit
			// path runs instead.
			e.Cancel = true;
			if (e.ReasonSessionEnding == ReasonSessionEnding.Shutdown)
			{
				_logger.LogInfo("Попытка закрытия сессии Windows. Разрешена.");
				try
				{
					_clientConstructor.ExitByUser();
				}
				catch (NullReferenceException exception)
				{
					// If startup failed, _clientConstructor may be null; the resulting exception
					// is only logged.
					DebugEx.TimeLog("уведомляем  основной контрол о закрытии " + exception);
				}
			}
			else
			{
				_logger.LogInfo("Попытка закрытия сессии Windows. Отказано.");
			}
		}
		
		private void ApplicationExit(object sender, ExitEventArgs e)
		{
			_started = false;
			_app.TryToExitWithMessage("");
			ExitProcessHandler.ExitProcess(0);
		}

		private void ApplicationActivated(object sender, EventArgs e)
		{
			if (!_started)
			{
				return;
			}
			_logger?.LogInfo("Application activated.");
		}

		private void ApplicationDeactivated(object sender, EventArgs e)
		{
			if (!_started)
			{
				return;
			}
			_logger?.LogInfo("Application deactivated.");
		}
	}
}
