/*
 * Polls the server for the face recognition database size and reports it through
 * LicenseCountChanged: once an hour after a success, or again after five seconds after a failure.
 * StartMonitoring runs the loop until Dispose sets the stop flag. The flag is checked only at the
 * top of each iteration, so stopping can wait out the current delay. Each request runs the
 * ServerExecutor call on a LongRunning task so the polling loop does not hold the caller's thread
 * while it waits.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.FaceRecognitionLicense;
using FaceRecognition;

internal class LicenseMonitor : IDisposable
{
	private readonly Guid _serverId;

	private const int RetryDelay = 5000;

	private const int PollInterval = 3600000;

	private bool _stopUpdateRecordsCount;

	public event Action<int> LicenseCountChanged;

	public LicenseMonitor(Guid serverId)
	{
		_serverId = serverId;
	}

	public void Dispose()
	{
		this._stopUpdateRecordsCount = true;
	}

	public async Task StartMonitoring()
	{
		await PollLicenseCount();
	}

	private async Task PollLicenseCount()
	{
		try
		{
			while (!_stopUpdateRecordsCount)
			{
				try
				{
					// The cast throws InvalidCastException if the result is not a boxed int; the
					// inner catch then treats it like any request failure.
					int count = (int)(await RequestDatabaseSize(_serverId));
					this.LicenseCountChanged?.Invoke(count);
				}
				catch (Exception ex)
				{
					LogManager.LogException(ex, "Ошибка в итерации получения параметров лицензий модуля распознования лиц.");
					await Task.Delay(RetryDelay);
					// Skips the hourly delay, so a failing server is retried every RetryDelay
					// milliseconds.
					continue;
				}
				await Task.Delay(PollInterval);
			}
		}
		catch (TaskCanceledException)
		{
		}
		catch (Exception ex2)
		{
			LogManager.LogException(ex2, "!Фатальная ошибка в потоке получения параметров лицензий модуля распознования лиц.");
		}
	}

	private async Task<object> RequestDatabaseSize(Guid serverId)
	{
		return await Task.Factory.StartNew<object>(delegate
		{
			try
			{
				// Connection failures and all other errors are both rethrown as GardalorException,
				// only with different messages, so the loop retries either way.
				return ServerExecutor.Execute(new FaceRecognDatabaseSizeRequest(new ServerUrls(NetworkProtocolProvider.GetClientInitArgs().GetServerUrl()), serverId, AuthInfo.GetCurrent()));
			}
			catch (ServerConnectionException ex)
			{
				throw new GardalorException("Попытка получить информацию с сервера о кол-ве лицензий модуля расползнования лиц закончилась неудачей. Сервер еще не доступен.", ex);
			}
			catch (Exception ex2)
			{
				throw new GardalorException("Попытка получить информацию с сервера о кол-ве лицензий модуля расползнования лиц закончилась неудачей. Причина неизвестна.", ex2);
			}
		}, TaskCreationOptions.LongRunning);
	}
}
