/*
 * Repeats read attempts on an IFrameSource until the source closes or an attempt reports abort.
 * Each attempt waits with a doubling delay until data is available, then connects and starts
 * reading. Teardown closes and flushes the source, and the base attempt logs any exception.
 */
using System;
using System.Threading;

public class FrameStreamClient : IFrameStreamClient
{
	protected IFrameSource source;
	protected const int InitialRetryDelay = 1000;
	protected const int MaxRetryDelay = 32000;

	public void Run(IFrameSource frameSource)
	{
		source = frameSource;
		// Drawn once per Run and added to the throttle interval.
		var jitter = RandomSeedProvider.Next(500, InitialRetryDelay);
		RetryThrottle throttle = null;
		while (!source.IsClosed)
		{
			// The first pass only creates the throttle and reads at once; later passes call Wait
			// first.
			if (throttle == null) throttle = new RetryThrottle(readTimeout +  jitter);
			else throttle.Wait();
			bool aborted;
			TryReadFrame(out aborted);
			if (aborted) return;
		}
	}

	/// <summary>Возвращает True если поток получения данных прерван.</summary>
	/// <param name="aborted">Аргумент, показывающий была ли прервана сессия или нет.</param>
	public virtual void TryReadFrame(out bool aborted)
	{
		aborted = false;
		try
		{
			try
			{
				OpenSession();
			}
			finally
			{
				Teardown();
			}
		}
		catch (Exception e)
		{
			ErrorLogger.Log(e, "Ошибка при подключении или получнеии кадров");
		}
	}

	protected virtual void OpenSession()
	{
		WaitForConnection();
		source.Connect();
		source.StartReading();
	}

	protected void WaitForConnection()
	{
		while (!source.IsDataAvailable())
		{
			source.Flush();
			source.Pause(retryDelay);
			Thread.Sleep(retryDelay + RandomSeedProvider.Next(50, 500));
			// Example: 1000 grows to 2000, 4000, 8000, 16000 and 32000, then stops; available data
			// resets it to 1000.
			if (retryDelay < MaxRetryDelay) retryDelay *= 2;
		}
		retryDelay = InitialRetryDelay;
	}

	protected virtual void Teardown()
	{
		source.Close();
		source.Flush();
	}

	protected int retryDelay = InitialRetryDelay;
	protected int readTimeout = 15000;
}
