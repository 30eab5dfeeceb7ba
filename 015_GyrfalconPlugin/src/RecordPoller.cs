using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using GyrfalconPlugin;

/// <summary>
/// Сервис слежения за БД
/// </summary>
internal class RecordPoller : IDisposable
{
	private const int TimerInterval = 10000;

	/// <summary>
	/// id последнего полученного события на определенный момент
	/// </summary>
	private long lastId;

	/// <summary>
	/// Unix-таймстемп последнего полученного события на определенный момент
	/// </summary>
	private int lastTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

	private readonly RecordClient client;

	/// <summary>
	/// Таймер, который через определенное время начинает попытки подключения к серверу БД.
	/// </summary>
	private readonly Timer timer;

	/// <summary>
	/// Обработчик события, возникающего после того, как сервис получит список последних записей
	/// </summary>
	public EventHandler<NewRecordsEventArgs> NewRecords;

	/// <summary>
	/// Лок для синхронизации доступа к полям
	/// </summary>
	private readonly object syncRoot = new object();

	public RecordPoller(ConnectionSettings connectionSettings)
	{
		// Запускаем периодические соединения
		client = new RecordClient(connectionSettings);
		// Reads once immediately when the first connect succeeds, rather than waiting for the
		// first timer tick.
		if (client.Open() == RecordClient.OpenResult.Success)
		{
			ReadNewRecords();
		}
		
		// Обработчик для переподключения в случае проблем с сетью
		timer = new Timer(TimerInterval);
		timer.Elapsed += OnTimerElapsed;
		timer.Start();
	}

	/// <summary>
	/// Обработчик таймера. Если нет подключения к базе, то подключаемся
	/// </summary>
	private void OnTimerElapsed(object sender, ElapsedEventArgs e)
	{
		// While disconnected a tick only reconnects; records are read on the next tick after that.
		if (!client.IsConnected)
		{
			System.Threading.Thread.Sleep(2000);
			client.Open();
			return;
		}
		ReadNewRecords();
	}

	/// <summary>
	/// Читает новые записи из БД
	/// </summary>
	private void ReadNewRecords()
	{
		try
		{
			// Only exceptions thrown synchronously by starting the query are caught here; failures
			// inside the task surface in OnRecordsReceived.
			client.GetRecordsAsync().ContinueWith(OnRecordsReceived);
		}
		catch (InvalidOperationException e)
		{
			GyrfalconPluginDefinition.Logger.LogInfoException(e, "Исключение при получении записей");
			if (!client.IsConnected)
			{
				client.Open();
			}
		}
	}

	/// <summary>
	/// Обрабатывает результат, который возвращает запрос БД
	/// </summary>
	private void OnRecordsReceived(System.Threading.Tasks.Task<List<PlateRecord>> task)
	{
		if (task.IsFaulted)
		{
			GyrfalconPluginDefinition.Logger.LogInfoException(task.Exception, "Исключение при получении записей");
			if (!client.IsConnected)
			{
				client.Open();
			}
			return;
		}
		var entities = task.Result;
		if (!entities.Any())
			return;

		// Only the first record's time is checked, so the batch is assumed to be ordered newest
		// first.
		var t = entities.First().Time;
		lock (syncRoot)
		{
			if (lastTime > t)
			{
				return;
			}
		}

		ProcessRecords(entities);
	}

	private void ProcessRecords(IEnumerable<PlateRecord> records)
	{
		// Filtering and updating the watermarks happen under one lock so two overlapping polls
		// cannot report the same records twice.
		lock (syncRoot)
		{
			// Выбираем только записи с id больше от уже известного и с unix таймстемпом 
			// больше или равным уже известному
			var eventEntities = records
				.Where(IsNewRecord).ToList();
			if (!eventEntities.Any())
				return;

			// Takes the first filtered record as the newest, e.g. records with ids 42, 41 after
			// lastId 40 set lastId to 42.
			lastTime = eventEntities.First().Time;
			lastId = eventEntities.First().Id;

			// Handlers run while the lock is held, so a slow handler delays the next poll's
			// processing.
			RaiseNewRecords(eventEntities);
		}
	}

	private void RaiseNewRecords(List<PlateRecord> records)
	{
		var handler = NewRecords;
		handler?.Invoke(this, new NewRecordsEventArgs(records));
	}

	public void Dispose()
	{
		timer.Stop();
		timer.Elapsed -= OnTimerElapsed;
		timer.Dispose();
		client.Dispose();
	}

	private bool IsNewRecord(PlateRecord e)
	{
		// Needs both a later-or-equal time and a larger id.
		return e.Time >= lastTime && e.Id > lastId;
	}
}
