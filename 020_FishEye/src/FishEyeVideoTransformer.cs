/*
 * Dewarps fisheye video frames with one engine per visualisation mode, picking the engine at run
 * time. The constructor builds all the engines, passes the initial settings to each, and selects
 * the engine for the settings' mode. SetMode later swaps the active engine under _dewarpLocker and
 * raises SettingsChanged. TransformFrame copies the active engine and the settings, adds itself to
 * _framesInProgress, and keeps _transformCompletedEvent unsignalled while any frame is in
 * progress. Dispose clears the active engine and starts a thread-pool work item that waits for
 * in-flight frames before it releases every engine.
 */
using System.Threading;
using Gardalor;
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using FishEye;
using FishEye.Client.DewarpEngines;

/// <summary>
/// Видеотрансформер для отображения развертки FishEye внутри видеоэлемента.
/// </summary>
internal class FishEyeVideoTransformer : ICloneable, IDisposable, IVideoTransformer
{
    public FishEyeVideoTransformer()
    {
    }

    public FishEyeVideoTransformer(FishEyeVisualisatorSettings visualisatorSettings)
    {
        _visualisatorSettings = visualisatorSettings;
		_dewarps = new List<DewarpEngine>
			{
				new DoublePanoramaEngine(),
				new VirtualPtzEngine(),
				new FedQuadMode(),
				new WallPtzEngine(),
				new CircularPanoramaEngine(),
				new FedWallPanoramaMode()
			};
        foreach (var dewarp in _dewarps)
        {
            // Each engine gets the constructor's settings here; later UpdateSettings calls reach
            // the engines only through the settings passed to ProcessImages.
            dewarp.ApplyDewarpParams(_visualisatorSettings);
        }
        _activeDewarp = null;

		// The event starts signalled, so a Dispose before any frame releases the engines without
		// waiting.
		_transformCompletedEvent = new ManualResetEvent(true);
		SetMode(visualisatorSettings.Mode);
    }

    public event EventHandler SettingsChanged;

    #region Public methods

    public float Zoom
    {
        // Returns 0 when no engine is active, e.g. in Original mode.
        get { return _activeDewarp?.AspectRatio ?? 0; }
    }

    public bool IsThreadSafe
    {
        get { return true; }
    }

    public bool IsAlwaysAvailable
    {
        get { return true; }
    }

    public bool IsEnabled
    {
        get
        {
            DewarpEngine dewarp;
            lock (_dewarpLocker)
                dewarp = _activeDewarp;

            return dewarp != null;
        }
    }

    protected DewarpEngine ActiveDewarp
    {
	    get { return _activeDewarp; }
	    set { _activeDewarp = value; }
    }

    public void UpdateSettings(FishEyeVisualisatorSettings visualisatorSettings)
    {
        _visualisatorSettings = visualisatorSettings;
        SettingsChanged?.Invoke(this, new EventArgs());
    }

    public void SetMode(FishEyeVisMode mode)
    {
        lock (_dewarpLocker)
        {
            // The engine list is indexed by the enum's numeric value minus one, so the list order
            // in the constructor must match the FishEyeVisMode values.
            _activeDewarp = mode == FishEyeVisMode.Original
                                ? null
                                : _dewarps[(int) mode - 1];
        }
        SettingsChanged?.Invoke(this, new EventArgs());
    }

	public VideoTransformerResult TransformFrame(IReferencedImage originalImage, IReferencedImage transformImage)
	{
		DewarpEngine dewarp;
		lock (_dewarpLocker)
			dewarp = _activeDewarp;

		if (dewarp == null)
			return new VideoTransformerResult(false);

		// Frames with an odd width or height are rejected: halving and doubling 1921 gives 1920,
		// which is not equal to 1921.
		if ((originalImage.Size.Width / 2 * 2 != originalImage.Size.Width) ||
			(originalImage.Size.Height / 2 * 2 != originalImage.Size.Height))
		{
			return new VideoTransformerResult(false);
		}

		// The local copy keeps the whole frame on one settings object even if UpdateSettings runs
		// at the same time.
		var settings = _visualisatorSettings;

		lock (_dewarpLocker)
		{
			// The engine is checked again under the lock because Dispose may have cleared it after
			// the copy above; when frames overlap, only the first one resets the event.
			if (_activeDewarp == null)
				return new VideoTransformerResult(false);
			if (_framesInProgress++ == 0)
				_transformCompletedEvent.Reset();
		}

		var result = dewarp.ProcessImages(originalImage, transformImage, settings);

		lock (_dewarpLocker)
		{
			// The last frame to finish signals the event that TransformationComplete waits on.
			if (--_framesInProgress == 0)
				_transformCompletedEvent.Set();
		}

		return new VideoTransformerResult(result == DewarpProcessResult.Success);
	}

    public PolarCoordinate MapPoint(float x, float y)
    {
        DewarpEngine dewarp;
        lock (_dewarpLocker)
            dewarp = _activeDewarp;

        // With no active engine the result is the default PolarCoordinate.
        if (dewarp == null)
            return default(PolarCoordinate);

        return dewarp.GetImageCoordsFromCartesianForWall(x, y);
    }

    #endregion

    #region Implement IDisposable

	public void Dispose()
	{
		if (_isDisposed)
			return;

		lock (_dewarpLocker)
			_activeDewarp = null;
		// The wait for in-flight frames runs on the thread pool, so Dispose returns at once; that
		// wait can last up to 15 seconds.
		ThreadPool.QueueUserWorkItem(TransformationComplete);
		_isDisposed = true;
	}

	#endregion

	#region Implement ICloneable

	public object Clone()
    {
        // The new instance starts in the mode from the settings, and the engine matching this
        // instance's active engine type is selected afterwards; with no active engine the new
        // instance has none either.
        var newMrw = new FishEyeVideoTransformer(_visualisatorSettings);
        var activeDewarpIndex = 0;
        for (var i = 0; i < _dewarps.Count; i++)
        {
            // If several engines share a type, the last match is used; if none matches, index 0 is
            // used.
            if (ActiveDewarp != null && ActiveDewarp.GetType() == _dewarps[i].GetType())
                activeDewarpIndex = i;
        }
        newMrw.ActiveDewarp = ActiveDewarp == null ? null : newMrw._dewarps[activeDewarpIndex];
        return newMrw;
    }

    #endregion

    private void TransformationComplete(object obj)
    {
		try
		{
			// On timeout the engines stay unreleased; the thrown TimeoutException, like any error
			// during release, is caught and logged.
			if (_transformCompletedEvent.WaitOne(TransformationCompliteWaitMilliseconds))
			{
				foreach (var dewarp in _dewarps)
				{
					dewarp.ReleaseEngine();
				}
			}
			else
			{
			    throw new TimeoutException("Не удалось дождаться завершения развертки FishEye. Ресурсы не освобождены.");
			}
		}
		catch (Exception ex)
		{
			GUISDK.SdkGui.SdkGuiFabric.GetAlrMgrLogger().LogException(ex, "Ошибка при освобождении ресурсов развертки FishEye.");
		}
	}

	#region private fields

	private const int TransformationCompliteWaitMilliseconds = 15000;

	/// <summary>
	/// ManualResetEvent используется для безопасного закрытия отображения
	/// </summary>
	private readonly ManualResetEvent _transformCompletedEvent;

    /// <summary>
    /// Набор алгоритмов развертки (для организации переключения алгоритмов)
    /// </summary>
    private readonly List<DewarpEngine> _dewarps;

    /// <summary>
    /// Набор параметров, возможно меняющихся динамически в исходных координатах
    /// </summary>
    private FishEyeVisualisatorSettings _visualisatorSettings;

    /// <summary>
    /// Текущий алгоритм развертки
    /// </summary>
    private DewarpEngine _activeDewarp;

	private readonly object _dewarpLocker = new object();

	/// <summary>
	/// Counts TransformFrame calls between their two locked blocks; it is read and changed only
	/// under _dewarpLocker.
	/// </summary>
	private int _framesInProgress;


	private bool _isDisposed;

	#endregion
}
