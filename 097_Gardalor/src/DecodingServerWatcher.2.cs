using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Util;

/// <summary>
/// Внешний тонкий клиент подключается к главному OCX
/// </summary>
class DecodingServerWatcher : IDisposable, IService, _8Fmcb7dKgF7Genjz2Q1lBheUVpT
{
    /// <summary>
    /// Interval shared by the server presence poll and by the retry wait for the client mutex.
    /// </summary>
    private const int PollIntervalMs = 5000;

	/// <summary>
	/// Провайдер системных услуг
	/// </summary>
	private readonly IPlatformServicesProvider _platformServicesProvider;
	/// <summary>
	/// Система декодирования.
	/// </summary>
	private readonly VideoDistributorFactory _decodingSystem;

	/// <summary>
	/// Мутекс для отслеживания загрузки клиента,
	/// который использует сервер декодирования
	/// </summary>
	private Mutex _clientMutex;

	/// <summary>
	/// Cancelled in Dispose; stops both the watchdog thread and the mutex retry loop.
	/// </summary>
	private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

	/// <summary>
	/// Внешний тонкий клиент подключается к главному OCX
	/// </summary>
	/// <param name="platformServicesProvider"></param>
	/// <param name="videoRenderParams"></param>
	/// <param name="decodersFactory"></param>
	public DecodingServerWatcher(IPlatformServicesProvider platformServicesProvider, _FzdKYickGAxaleY5Mv9eh9YcH25 videoRenderParams, IDecoderService decodersFactory)
	{
		// параметры
		_platformServicesProvider =
			platformServicesProvider ??
				throw new ArgumentNullException(nameof(platformServicesProvider));
		// Checked here only so a null fails at construction rather than inside
		// VideoDistributorFactory.
		if (videoRenderParams == null)
			throw new ArgumentNullException(nameof(videoRenderParams));
		if (decodersFactory == null)
			throw new ArgumentNullException(nameof(decodersFactory));

		// система декодирования
		_decodingSystem = new VideoDistributorFactory(videoRenderParams, decodersFactory);

		// мютекс
		Task.Run(OpenClientMutex);
		// запускаем в отдельном потоке watch dog
		// Если сервер декодирования не был запущен
		// или был прерван по непонятным причинам
		new Thread(WatchForPresenceDecodingServerLoop)
		{
			// Background thread, so the endless poll never keeps the process alive on exit.
			IsBackground = true,
			Name = "WatchForPresenceDecodingServerLoop",
			Priority = ThreadPriority.BelowNormal
		}.Start();
	}

	/// <see cref="IDisposable.Dispose"/>
	public void Dispose()
	{
		// Cancellation comes after the decoding system is disposed, so the watchdog may still
		// start the server once during that window.
		_decodingSystem.Dispose();
		_cancellation.Cancel();
		try
		{
			// Null when the open loop has not yet succeeded; a mutex assigned after this point by
			// the task started in the constructor is disposed by that task.
			_clientMutex?.Dispose();
		}
		catch (Exception ex)
		{
			AppLogger._zcYBXfvTxBHp06rEPJjX7hVN3IS(ex,
				"Ошибка при закрытии мютекса клиентского приложения, которое использует сервер декодирования");
		}
	}

	#region IService

	public IDecodingSystemAccess GetDecodingSystemAccess() => _decodingSystem;

	#endregion

	/// <summary>
	/// Мониторинг состояния сервера декодирования
	/// Данный метод отслеживает, пока сервер декодирования
	/// и, если нет, то запускает его
	/// </summary>
	private void WatchForPresenceDecodingServerLoop()
	{
		try
		{
			// The check runs only once per pass, so after cancellation the loop can still sleep up
			// to one full interval before ending.
			while (!_cancellation.Token.IsCancellationRequested)
			{
				try
				{
					// The server counts as running if either its application mutex or its global
					// embedded mutex exists; it is started only when neither is present.
					if (!AppMutexChecker.IsAppRunning("DecodingServerAppMutex")
						&& !AppMutexChecker.IsAppRunning(@"Global\DecodingServerEmbeddedMutex"))
					{
						// Не дожидаемся запуска
						StartDecodingServer();
					}
				}
				catch (Exception ex)
				{
					AppLogger._zcYBXfvTxBHp06rEPJjX7hVN3IS(ex, "Ошибка в отслеживании присутствия Сервера Декодирования.");
				}

				// Thread.Sleep ignores cancellation; the full interval always elapses.
				Thread.Sleep(PollIntervalMs);
			}

		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			AppLogger._zcYBXfvTxBHp06rEPJjX7hVN3IS(ex, "Ошибка в отслеживании присутствия Сервера Декодирования.");
		}
	}

	/// <summary>
	/// Запустить сервер декодирования вне процесса клиентского Gardalor.ocx
	/// </summary>
	private void StartDecodingServer()
	{
		// Формируем строку запуска
		var communicatorPath = Path.Combine(AppPaths._IRBoZEzc80bBR7lLH8wyOvEfTyL(),
            DecodingServerFiles._ewExmrx0QXLn2aaxcfeAHnnzidh);
		// Запускаем процесс
		var startInfo = new ProcessStartInfo(communicatorPath, " -c")
		{
			WindowStyle = ProcessWindowStyle.Hidden,
			CreateNoWindow = true,
			UseShellExecute = true
		};
		// Started without waiting; the next poll sees the server's mutex once it is up, and a slow
		// start can trigger another launch.
		_platformServicesProvider._mD5B2EJKcelfP8bMUothikyoYAj() // Службы провайдера
			.StartProcess(startInfo);
	}

    /// <summary>
    /// Открыть мютекс
    /// </summary>
    private void WaitForClientMutex()
    {
        try
        {
            // Retries every interval until a mutex is obtained or cancellation is requested.
            while (!_cancellation.Token.IsCancellationRequested)
            {
                if (TryOpenClientMutex(out var mutex))
                {
                    _clientMutex = mutex;
                    if (_cancellation.Token.IsCancellationRequested)
                        mutex.Dispose();
                    break;
                }

                // Waiting on the token's handle lets Dispose end the wait at once instead of after
                // the full interval.
                _cancellation.Token.WaitHandle.WaitOne(PollIntervalMs);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            AppLogger._zcYBXfvTxBHp06rEPJjX7hVN3IS(ex, "Ошибка при ожидании открытия клиентского мютекса.");
        }
    }

    /// <summary>
    /// Открыть мютекс
    /// </summary>
    private static bool TryOpenClientMutex(out Mutex mutex)
    {
        mutex = null;

        try
        {
            // initiallyOwned is false: the named mutex only marks the client as present for other
            // processes and is never acquired here.
            mutex = new Mutex(false, "DecodingClientAppMutex");
            return true;
        }
        catch (Exception ex)
        {
            AppLogger._zcYBXfvTxBHp06rEPJjX7hVN3IS(ex, "Ошибка при открытии мютекса клиентского приложения, которое использует сервер декодирования.");
        }

        // Failures are logged on every attempt, so a persistent error logs once per interval.
        return false;
    }

    /// <summary>
    /// Мютекс для отслеживания загрузки клиента, который использует сервер декодирования
    /// </summary>
    private void OpenClientMutex()
    {
        WaitForClientMutex();
    }
}
