/*
 * Runs people counting for one analysed channel and hands the counter's events to the plugin's own
 * event output. Initialize stores the archive reader, runs the base setup, then creates a recorder
 * and, when a calibration file exists and a counter is already built, turns recording off and
 * gives the calibration to the counter. StartCounter builds a PeopleCounter with a context holding
 * the archive reader and channel id, and StopCounter disposes and detaches it. Each frame that has
 * a motion map emits an fps event and then goes to the counter. Commands go to the base class
 * first and reach the counter only if the base returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SDK.Archiving;
using Alrelin.ZalraRo;

/// <summary>
/// Модуль для подсчета людей
/// </summary>
[PluginGUILocalizedName("Tracker.Plugins.PCCountingInternalPluginName")]
[PluginHasSettings]
[Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
public class PeopleCountingAnalyst : AnalystPluginBase {

	private PeopleCounter _peopleCounter;
	private IArchiveEventsReader _archiveReader;
	private PeopleCountingRecorder _recorder;
	private CalibrationStore _calibrationStore;

	protected IArchiveEventsReader ArchiveReader
	{
		get { return _archiveReader; }
	}

	/// <summary>
	/// Forces exactly one alert. A null list, an empty list or a list of two is replaced by a
	/// single PeopleCounting alert, while a list of one is kept whatever its alert type.
	/// </summary>
	protected override PluginSettings ApplyDefaultSettings(PluginSettings settings)
	{
		var result = base.ApplyDefaultSettings(settings);
		
		ChannelSettings channel = (ChannelSettings)result.channelSpecificSettings;

		if (channel.Alerts == null || channel.Alerts.Count != 1)
		{
			channel.Alerts = new List<AlertSettings>() { new AlertSettings(AlertType.PeopleCounting) };
		}

		return result;
	}

	/// <summary>
	/// Builds the same kind of context as StartCounter, but takes the reader through the property
	/// and the channel id from the base class.
	/// </summary>
	protected override object CreateFlowCounterData()
	{
		var context = new PeopleCountingContext();
		context.SetArchiveReader(ArchiveReader);
		context.SetChannelId(base.GetChannelId());

		return context;
	}

	/// <summary>
	/// Тип трекера.
	/// </summary>
	/// <returns></returns>
	protected override TrackerType GetTrackerType() {
		return TrackerType.PeopleCounting;
	}

	/// <summary>
	/// Безопасная инициализация плагина при запуске анализа на канале.
	/// </summary>
	/// <param name="canReinitialize">Можно переинициализировать счётчик, если надо.</param>
	protected override void StartCounter(bool canReinitialize)
	{
		// A counter is built only when the settings require one and either reinitialization is
		// allowed or no counter exists yet; otherwise any existing counter is kept.
		if (ChannelSettings.NeedFlowPeopleCounter(_channelSettings) == true && (canReinitialize || IsCounterMissing() == true))
		{
			var context = new PeopleCountingContext();
			context.SetArchiveReader(_archiveReader);
			context.SetChannelId(_channelId);

			_peopleCounter = new PeopleCounter(_channelSettings, context);
			// Events raised by the counter leave through the analyst's GenerateEvent, the same
			// path the fps event takes.
			_peopleCounter.GenerateEvent += GenerateEvent;
		}
	}

	/// <summary>
	/// Безопасная проверка инициализации трекера
	/// </summary>
	protected override bool IsCounterMissing() {
		return _peopleCounter == null;
	}

	protected override void ProcessPendingUpdate()
	{
		base.ProcessPendingUpdate();

		// The recorder is updated only while its recording flag is set, and Initialize clears that
		// flag when it loads a calibration.
		if (_recorder.IsRecording)
			_recorder.Update();
	}

	/// <summary>
	/// Освободить
	/// </summary>
	protected override void StopCounter() {
		// The null check lets StopCounter run more than once; clearing the field makes
		// IsCounterMissing return true, so a later StartCounter builds a new counter.
		if (_peopleCounter != null) {
			_peopleCounter.Dispose();
			_peopleCounter.GenerateEvent -= GenerateEvent;
			_peopleCounter = null;
		}
	}

	/// <summary>
	/// Операция каждого тика
	/// </summary>
	protected override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background, double fps)
	{
		// A frame without a motion map, or one that arrives while no counter exists, produces no
		// fps event and no counting.
		if (motionMap == null || _peopleCounter == null) return;

		// The fps event carries the current event time and is emitted before the frame is counted.
		RawEvent fpsEvent = new PeopleCountingCriticalFpsEvent(base.GetEventTime(), fps);
		GenerateEvent(fpsEvent, true);

		_peopleCounter.ProcessFrame(image, motionMap, background);
	}

	[System.Runtime.CompilerServices.SpecialNameAttribute()]
	public override System.Boolean IsSupported()
	{
		return true;
	}

	/// <summary>
	/// Метод, вызываемый перед стартом аналитики на канале
	/// </summary>
	public override void Initialize(System.Guid channelId, IArchiveEventsReader archiveReader, PluginEnvironment environment)
	{
		// The reader is stored before base.Initialize runs, so it is already set if the base setup
		// calls StartCounter or CreateFlowCounterData.
		_archiveReader = archiveReader;

		base.Initialize(channelId, archiveReader, environment);

		try
		{
			_recorder = new PeopleCountingRecorder(_channelSettings, channelId);

			// Calibration is applied only when the file exists and a counter was already created
			// by this point; otherwise the recorder keeps its initial recording state.
			if (System.IO.File.Exists(CalibrationStore.FilePath) == true && _peopleCounter != null)
			{
				_recorder.IsRecording = false;
				_calibrationStore = CalibrationStore.Instance(_channelSettings);
				_peopleCounter.SetCalibration(_calibrationStore);
			}
		}
		catch (Exception ex)
		{
			// The error is logged and not rethrown, so Initialize returns normally.
			Logger.Error(ex, "Ошибка при инициализации модуля подсчета посетителей");
		}
	}

	public override object HandleCommand(object commandObject)
	{
		// An object that is not a Command returns null without reaching the base class or the
		// counter.
		var command = commandObject as Command;

		if (command == null)
			return null;

		var result = base.HandleCommand(commandObject);

		if (result != null)
			return result;

		if (_peopleCounter != null)
			return _peopleCounter.HandleCommand(commandObject);

		return null;
	}
}
