using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Планировщик запросов к архивам.
/// Пассивно контролирует:
/// интервал между запросами к серверам архивов,
/// объём повторных запросов.
/// </summary>
internal class ArchiveSyncManager
{
	#region Private fields

	private readonly List<RemoteArchiveInfo> _authInfo;
	private readonly List<ArchiveFragmentGroup> _requestResult;

	private readonly IEventDescriptorProvider _remoteArchivesFragmentsReceiver;

	private Task _task;
	private DateTime? _lowDateTime;
	private DateTime? _highDateTime;
	private DateTime? _lowRetransmissionDateTime;
	private DateTime? _highRetransmissionDateTime;
	private DateTime _updateListDateTime;

	private PlaybackParams _specificArchiveConfig;

	private readonly object _syncRoot = new object();

	#endregion

	#region Constants

	/// <summary>
	/// Интервал времени опроса серверов.
	/// </summary>
	private const double WAITING_INTERVAL_MILLISECONDS = 60 * 1000;

	/// <summary>
	/// Константа Твтор (долей от периода), используемая при расчете времени назад от последнего фрагмента,
	/// к которому нужно спуститься для определения интервала ответов.
	/// </summary>
	private const double COEFFICIENT_DOWN = 0.75;

	/// <summary>
	/// Константа Тповт (долей от период Твтор), используемая при расчете времени назад от Твтор,
	/// к которой нужно спуститься для определения интервала повторных запросов.
	/// </summary>
	private const double COEFFICIENT_RETRANSMISSION_DOWN = 0.5;

	#endregion

	#region Constructors

	public ArchiveSyncManager(IEventDescriptorProvider remoteArchivesFragmentsReceiver)
	{
		if(remoteArchivesFragmentsReceiver == null)
			throw new ArgumentNullException("remoteArchivesFragmentsReceiver");

		_remoteArchivesFragmentsReceiver = remoteArchivesFragmentsReceiver;

		_authInfo = new List<RemoteArchiveInfo>();
		_requestResult = new List<ArchiveFragmentGroup>();
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Метод для получения текущих кэшированных ответов
	/// </summary>
	/// <returns>кэшированные ответы</returns>
	public List<ArchiveFragmentGroup> GetCachedResponses()
	{
		lock(_syncRoot)
			return new List<ArchiveFragmentGroup>(_requestResult);
	}

	/// <summary>
	/// Метод для очистки кэшированных ответов
	/// </summary>
	public void ClearCachedResponses()
	{
		lock(_syncRoot)
			_requestResult.Clear();
	}

	/// <summary>
	/// Метод для запуска процесса получения и обработки архивных данных
	/// </summary>
	/// <param name="specificArchiveConfig">параметры запроса (канал и время начала)</param>
	/// <param name="requests">список серверов архивов и с кем работать</param>
	public void ReplaceSources(PlaybackParams specificArchiveConfig, List<RemoteArchiveInfo> requests)
	{
		bool isStarted;

		lock(_syncRoot)
		{
			_authInfo.Clear();
			_authInfo.AddRange(requests);

			// A new PlaybackParams is stored rather than the caller's object, so later changes by
			// the caller do not reach the scheduler.
			_specificArchiveConfig =
				new PlaybackParams(specificArchiveConfig.ChannelId, specificArchiveConfig.StartTime, specificArchiveConfig.IsOpenEnded);
			isStarted = _task == null;
			UpdateRequestParameters(_specificArchiveConfig.StartTime);
		}

		// Called outside the lock because the task itself takes _syncRoot when it finishes;
		// waiting inside would block it for the full timeout.
		StopExistingTaskAndWaitCompleted();

		// A fetch still running for the previous request kept this one from starting, so it is
		// started once that fetch is done and waited for in the same way.
		if(!isStarted)
		{
			lock(_syncRoot)
				UpdateRequestParameters(_specificArchiveConfig.StartTime);

			StopExistingTaskAndWaitCompleted();
		}
	}

	/// <summary>
	/// Обновляет актуальное время запроса за записями из архивов (время в необходимых архивах соответствую центральному, а не клиента)
	/// </summary>
	/// <param name="correctLocalTime"></param>
	public void TryRefresh(DateTime correctLocalTime)
	{
		bool isBounds;

		lock(_syncRoot)
		{
			//Интервал опроса вычисляется в соответствии последнему фрагменту, пришедшему с сервера.
			//Проверяем, вышло ли время за границы интервала, и если вышло, то нужно вызывать опрос принудительно.

			if(CanUpdateResponseInterval(correctLocalTime, out isBounds) &&
			   TimeoutHelper.IsTimeoutExpired(DateTime.Now, ref _updateListDateTime, WAITING_INTERVAL_MILLISECONDS))
				UpdateRequestParameters(correctLocalTime);
		}

		// Waiting happens outside the lock for the same reason as in ReplaceSources.
		if(isBounds)
			StopExistingTaskAndWaitCompleted();
	}
	#endregion

	#region Private methods

	/// <summary>
	/// Метод создает и запускает процесс(а)  получения данных с серверов архивов
	/// </summary>
	private void UpdateRequestParameters(DateTime startTime)
	{
		//Объекты Task нельзя прекращать принудительно - они могут "залипнуть" в ожидании ответа на запрос. Повторный запуск неверен.
		//Поэтому проверяем состояние запущенного процесса:
		//создаём и запускаем таск, только если запущенного таска нет или он отработал.

		if(_task != null)
			return;

		var request = new PlaybackParams(_specificArchiveConfig.ChannelId, startTime, _specificArchiveConfig.IsOpenEnded);
		// The task works on a copy of the source list, so ReplaceSources clearing _authInfo under
		// the lock does not alter a fetch already in flight.
		var info = _authInfo.ToList();
		_task = new Task(() => ReceiveMain(request, info), TaskCreationOptions.LongRunning);
		_task.Start();
	}

	/// <summary>
	/// Ожидает завершения запущенного процесса получения данных, но не дольше интервала опроса.
	/// </summary>
	private void StopExistingTaskAndWaitCompleted()
	{
		Task task;

		lock(_syncRoot)
			task = _task;

		if(task != null && !task.IsCompleted)
			task.Wait((int) WAITING_INTERVAL_MILLISECONDS);
	}

	private void ReceiveMain(PlaybackParams request, List<RemoteArchiveInfo> info)
	{
		List<ArchiveFragmentGroup> responses;
		try
		{
			responses = _remoteArchivesFragmentsReceiver.LoadFragments(request, info);
		}
		catch
		{
			lock(_syncRoot)
				_task = null;
			throw;
		}

		lock(_syncRoot)
		{
			// Bounds are reset before recomputing, so a response with no usable fragments leaves
			// all four null and CanUpdateResponseInterval then returns false until the next start.
			ResetRequestParameters();
			ExtendResponseIntervalMainWindow(responses, request.StartTime);

			_requestResult.Clear();
			_requestResult.AddRange(responses);

			// Clearing _task only after results and bounds are stored lets the next
			// UpdateRequestParameters start a new fetch; if LoadFragments throws, _task is cleared
			// as well so a later fetch can still start.
			_task = null;
		}
	}

	/// <summary>
	/// Проверяет, вышло ли время за границы интервалов ответов
	/// </summary>
	/// <param name="param">текущее локальное время клиента</param>
	/// <param name="isBounds">время вышло за внешние границы интервала</param>
	/// <returns>true, если время вышло за внутренние границы интервала</returns>
	private bool CanUpdateResponseInterval(DateTime param, out bool isBounds)
	{
		isBounds = false;

		if(!_lowDateTime.HasValue || !_highDateTime.HasValue || !_lowRetransmissionDateTime.HasValue ||
		   !_highRetransmissionDateTime.HasValue)
			return false;
		// Refresh is wanted only when the time falls below the lower retransmission bound or above
		// the lower main bound; inside that range nothing is requested.
		if(!(param < _lowRetransmissionDateTime || param > _lowDateTime))
			return false;
		// The outer bounds mark a larger jump: the caller then waits for the running fetch instead
		// of only scheduling one.
		if(param < _highRetransmissionDateTime || param > _highDateTime)
			isBounds = true;

		return true;
	}

	/// <summary>
	/// Определяет границы интервалов ответов
	/// </summary>
	/// <param name="responses">Группы фрагментов записей из архивов</param>
	/// <param name="periodBegin"> Время на которое отправлять запросы из архива</param>
	private void ExtendResponseIntervalMainWindow(IEnumerable<ArchiveFragmentGroup> responses, DateTime periodBegin)
	{
		// Only incomplete groups that carry fragments define the window; complete groups need no
		// repeat query.
		var fragmentsTypeTimeNormalized =
			responses.Where(response => !response.IsComplete && response.Fragments.Any())
				.ToList();

		if(!fragmentsTypeTimeNormalized.Any())
			return;

		var lastTimeUtc = fragmentsTypeTimeNormalized.Max(response => response.Fragments.Max(fragment => fragment.ToTimeUtc));
		//время последнего пришедшего фрагмента, взять максим фрагментов
		var firstTimeUtc = fragmentsTypeTimeNormalized.Min(response => response.Fragments.Min(fragment => fragment.FromTimeUtc));
		//время первого пришедшего фрагмента, взять минимум фрагментов

		var timePeriod = (lastTimeUtc - periodBegin).Duration();
		var timeSecondPeriod = (firstTimeUtc - periodBegin).Duration();

		// Example: start 10:00, last fragment ends 10:40, so the period is 40 min; low bound is
		// 10:20 (0.5) and high bound 10:30 (0.75).
		var timeCoefficient = TimeSpan.FromTicks((long)(timePeriod.Ticks * COEFFICIENT_RETRANSMISSION_DOWN));
		var timeCoefficientEnd = TimeSpan.FromTicks((long)(timePeriod.Ticks * COEFFICIENT_DOWN));

		_lowDateTime = TimeCalculator.SafeAdd(periodBegin, timeCoefficient);
		_highDateTime = TimeCalculator.SafeAdd(periodBegin, timeCoefficientEnd);

		// Same factors applied backwards from the start: first fragment at 09:20 gives 80 min, so
		// the retransmission bounds are 09:20 (0.5 back) and 09:00 (0.75 back).
		var timeSecondCoefficient = TimeSpan.FromTicks((long)(timeSecondPeriod.Ticks * COEFFICIENT_RETRANSMISSION_DOWN));
		var timeSecondCoefficientEnd = TimeSpan.FromTicks((long)(timeSecondPeriod.Ticks * COEFFICIENT_DOWN));

		_lowRetransmissionDateTime = TimeCalculator.SafeAdd(periodBegin, -timeSecondCoefficient);
		_highRetransmissionDateTime = TimeCalculator.SafeAdd(periodBegin, -timeSecondCoefficientEnd);
	}

	/// <summary>
	/// Очищает параметры двух этапного расширения интервала времени для запросов
	/// </summary>
	private void ResetRequestParameters()
	{
		_lowDateTime = null;
		_highDateTime = null;
		_lowRetransmissionDateTime = null;
		_highRetransmissionDateTime = null;
	}
	#endregion
}
