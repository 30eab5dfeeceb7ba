using System;
using Alrelin.ZalraRo;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis.Anti_Camouflage_DLL;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using System.Windows;
using Tracking.Server;
using Gardalor.Analysis;

/// <summary>
/// Упраляющий класс плагина подсчета людей.
/// </summary>
public class PeopleCounter : IDisposable
{
	/// <summary>
	/// Счетчик входящих объектов.
	/// </summary>
	private long _inCount;
	/// <summary>
	/// Счетчик исходящих объектов.
	/// </summary>
	private long _outCount;
	/// <summary>
	/// Истина - если параметры записи событий в архив уже загружены.
	/// </summary>
	private bool _recordingParametersLoaded;
	/// <summary>
	/// Начало текущего периода отчета.
	/// </summary>
	private DateTime _periodStart;
	/// <summary>
	/// Настройки плагина.
	/// </summary>
	private readonly ChannelCounterData _pcData;

	/// <summary>
	/// Алгоритм отслеживания опорных точек.
	/// </summary>
	private readonly FrameProcessor _frameProcessor;

	/// <summary>
	/// Идентификатор канала.
	/// </summary>
	private readonly Guid _channelId;

	private readonly ChannelSettings _settings;

	/// <summary>
	/// Вспомогательый класс, упраляющий выгрузкой результатов подсчета в файл.
	/// </summary>
	private CsvArchive _archiveWriter;

	/// <summary>
	/// Настройки алерта.
	/// </summary>
	private AlertSettings _alert;

	/// <summary>
	/// Плагин вызывается при разводке каналов
	/// </summary>
	private readonly bool _initForChannelSetup;

	/// <summary>
	/// Класс для хранения конфигурации
	/// </summary>
	private AnalystSource _analystSource;

	/// <summary>
	/// Наступление события придет Action_Biulder'у.
	/// </summary>
	public event GenerateEventDelegate GenerateEvent;

	/// <summary>
	/// Событие на изменение состояния генератора событий "people counting"
	/// </summary>
	public event CountChangedHandler CountChanged
	{
		// Subscribing here attaches the handler to the frame processor, so it is also passed on to
		// any counter the processor rebuilds after a tracker change.
		add { this._frameProcessor.CountChanged += value; }
		remove { this._frameProcessor.CountChanged -= value; }
	}

    public event RealTimeCountHandler RealTimeCountChanged;

    public FlowTrackerSettings Tracker
	{
		get { return this._frameProcessor.Tracker; }
		set { this._frameProcessor.Tracker = value; }
	}

	/// <summary>
	/// Конструктор.
	/// </summary>
	/// <param name="settings"></param>
	/// <param name="pcData"></param>
	/// <param name="initForChannelSetup">Дождаться ли подтверждения об успешной обработке первого кадра перед выгрузкой плагина</param>
	public PeopleCounter(ChannelSettings settings, ChannelCounterData pcData, bool initForChannelSetup)
	{
		// Only the first alert is used, so the settings must contain at least one alert or
		// construction fails.
		_alert = settings.Alerts[0];
		_settings = settings;

		_frameProcessor = new FrameProcessor(_alert);

	    _pcData = pcData;

		_periodStart = DateTime.UtcNow;
		_recordingParametersLoaded = false;
		_inCount = _outCount = 0;

		// The channel id is read once here, and the archive writer, the periodic report and the
		// analyst source all use this value.
		_channelId = pcData._Xi6cRnsRBIVVud9VPNWbzDpplMF();

		_initForChannelSetup = initForChannelSetup;

		_analystSource = new AnalystSource("PC ANALYST", "PeopleCountingDeep", _channelId);

	}

	/// <summary>
	/// Обработка очередного кадра.
	/// </summary>
	/// <param name="ADataFrame">Поступающий кадр.</param>
	/// <param name="ABackgroundFrame">Фоновый кадр.</param>
	public void ProcessFrame(ImageData ADataFrame, BackgroundImage ABackgroundFrame)
	{

		var now = ADataFrame.Timestamp;
		// The analyst source is stamped with the frame's own timestamp, not wall-clock time.
		_analystSource._E8n9tysGsdr13kdDNwE70fAgzDh(now);

		var countResults = _frameProcessor.ProcessFrame(ADataFrame,
			ABackgroundFrame, now);

		// In and out counts are read from the X and Y of the returned cell. A first frame only
		// primes the processor and yields an empty cell.
		MakeReport(countResults.X, countResults.Y);

		if (_archiveWriter != null)
			_archiveWriter.RecordCounts(countResults.X,
				countResults.Y,
				_channelId, ADataFrame.Timestamp);
	}

	/// <summary>
	/// Формирует отчет о проешедших объектах.
	/// </summary>
	/// <param name="ANumObjectsIn">Количество объектов, прошедших в одну сторону.</param>
	/// <param name="ANumObjectsOut">Количество объектов прошедших в другую сторону.</param>
	private void MakeReport(long ANumObjectsIn, long ANumObjectsOut)
	{
		// During channel setup only the raw per-frame counts are forwarded. The totals are not
		// touched, and no archive or report events are raised.
		if (_initForChannelSetup)
		{
			// The counts are narrowed to int here. This is harmless for per-frame counts.
			RealTimeCountChanged?.Invoke((int)ANumObjectsIn,(int)ANumObjectsOut);
		}
		else
		{
			if (ANumObjectsIn != 0 || ANumObjectsOut != 0)
			{
				var review = new PeopleCountingEventRealTimeEvent();

				review.InCount = 0;
				// InCount stays 0 unless the frame has inbound passages, while OutCount is always
				// copied, so 0 is valid for it as well.
				if (ANumObjectsIn != 0)
				{
					_inCount += ANumObjectsIn;
					review.InCount = ANumObjectsIn;
				}

				_outCount += ANumObjectsOut;
				review.OutCount = ANumObjectsOut;
				GenerateEvent?.Invoke(review, false);
			}

			// The true and false processed-frame events are raised on every frame, even when no
			// passages were counted.
			var finishEvent = new NewFrameProcessedEvent(true);
			GenerateEvent?.Invoke(finishEvent, false);

			var newFrameProcessedEvent = new NewFrameProcessedEvent(false);
			GenerateEvent?.Invoke(newFrameProcessedEvent, false);

			// Totals are restored from the archive before they are first written back. Without
			// this, the in-memory counts would overwrite the stored running totals.
			LoadRecordingParameters(); // загрузка доп параметров записи события в архив

			// Without archive parameters the periodic report is skipped as well, not only the
			// archive write.
			if (_pcData == null || _pcData._oWV1sbG7OiYZ1kuuPwgOkulPF1d() == null)
			{
				return;
			}

			_Fw0QoOVWMf2Kg2o2mosx23dXp7._GJz1I43mfxgpbSFdEnYQhDVZbEE._E8n9tysGsdr13kdDNwE70fAgzDh(new CounterNode
			{
				Channel = _pcData._Xi6cRnsRBIVVud9VPNWbzDpplMF(),
				In = _inCount,
				Out = _outCount
			});
			_Fw0QoOVWMf2Kg2o2mosx23dXp7._GJz1I43mfxgpbSFdEnYQhDVZbEE._kuWYj6IxSlb58ji4pkICAes4XcK(false);

			CreateReportEvent();
		}
	}

	/// <summary>
	/// Метод, формирующий периодический отчет о подсчете.
	/// </summary>
	private void CreateReportEvent()
	{
		DateTime dateTimeNow = DateTime.UtcNow;
		// Until the recording parameters are loaded a report is always produced. After that, one
		// is produced at most once per configured period.
		if (_recordingParametersLoaded && dateTimeNow < _periodStart + _UG7CZy2CBuVWs3yE5kbb2bt4f1CA._nVvCknMhkRaAGzfmhHdEvBf1MNDB)
			return;

		// загрузка доп параметров записи события в архив
		LoadRecordingParameters();

		PeopleCountingEvent ev = new PeopleCountingEvent
		{
			AlertID = _channelId,
			FirstTime = _periodStart,
			EndTime = dateTimeNow,
			InCount = _inCount,
			OutCount = _outCount
		};
		GenerateEvent?.Invoke(ev, false);

		// The period restarts at the report time, so consecutive reports cover adjacent intervals
		// with no gap between them.
		_periodStart = dateTimeNow;
	}

	/// <summary>
	/// Метод для иницализации параметров записи события в архив
	/// </summary>
	private void LoadRecordingParameters()
	{
		// This loads only once. A failed load is also marked as done, so it is not retried for
		// this instance.
		if (_recordingParametersLoaded)
			return;

		_recordingParametersLoaded = true;
		if (_pcData == null || _pcData._oWV1sbG7OiYZ1kuuPwgOkulPF1d() == null)
		{
			if (!_initForChannelSetup)
				_k2HZLNJbtAMUD1e26BS8Ee0gyoS._BwgBxTLLnAGAvSmbVcOO7dFbK6bA("People Counter: параметры записи событий в архив не проинициализированы");

			return;
		}

		CountArchiveReader ai = new CountArchiveReader(_pcData);
		// The archived totals replace the counts gathered so far. Any passages counted before this
		// load are lost.
		_inCount = ai._LqiAJ8ZJaSgXt0KeJ1PXJVlnkJk();
		_outCount = ai._lZFdj02uPp6EdKQWJE23IGCn9Uk();
	}

	public void Dispose()
	{
		_Fw0QoOVWMf2Kg2o2mosx23dXp7._GJz1I43mfxgpbSFdEnYQhDVZbEE._kuWYj6IxSlb58ji4pkICAes4XcK(true);
	}

	/// <summary>
	/// Обработка команды: по запросу алертов возвращает настройки канала
	/// </summary>
	/// <param name="aParam"></param>
	/// <returns></returns>
	public object ExecuteCommand(object aParam)
	{
	    // Only Get_Alerts commands get an answer. Any other input, including null, returns null.
	    if (!(aParam is Command command))
	        return null;

	    switch (command.Type)
	    {
	        case CommandType.Get_Alerts:
	            break;
	        default:
	            return null;
	    }

	    return _settings;
	}

	public void SetArchiveWriter(CsvArchive a)
	{
	    _archiveWriter = a;
	}

	public bool IsSupportedMethod()
	{
	    // This returns true for every method except the deep one.
	    return _alert.PCMethod != PeopleCountingMethod.GardalorPeopleCountingDeep;
	}

	public bool HasNoListeners()
	{
	    // This is true when no one subscribes to GenerateEvent. Subscribers to
	    // RealTimeCountChanged are not considered.
	    return GenerateEvent == null;
	}
}
