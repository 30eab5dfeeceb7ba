/*
 * Drives the zoom and focus of a camera through its HTTP CGI interface, sending every move as a
 * set_setup.video.af request. Initialize declares the supported capabilities and reads the
 * camera's current zoom and focus into _zoom and _focus. Every later step or continuous move is
 * computed from those two fields. Step moves send one request at once. Continuous moves hand a
 * one-query array to a command-queue thread that starts on first use, then only swap that queue's
 * queries under SyncRoot. Stop and CleanUp end the thread and clear the field, so the next
 * continuous move starts a new queue.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public class CgiPtzController : PtzControllerBase
{
	/// <summary>
	/// Null whenever no continuous move is running; the continuous-move methods test it to choose
	/// between starting a queue and updating the running one.
	/// </summary>
	private Thread _commandThread;
	/// <summary>
	/// Shared with the queue thread once started, so its Queries are only replaced while holding
	/// its SyncRoot.
	/// </summary>
	private CommandQueue _commandQueue;

	/// <summary>
	/// Last zoom value sent or read back; each relative move is computed from it rather than from a
	/// fresh reading.
	/// </summary>
	private int _zoom = 1; // zoom
	private int _focus = 1; // focus

    #region LifeCycle
    public CgiPtzController(string a_Address, string a_Login, string a_Password) : base(a_Address, a_Login, a_Password)
    {
    }

    public override void Initialize()
    {
        PtzCapabilities.AutoFocusSupports = 
		PtzCapabilities.ZoomSupports = 
		PtzCapabilities.AbsoluteZoomSupports =
		PtzCapabilities.MaxMinZoomSupports =
        PtzCapabilities.ManualFocusSupports = true;
        PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.ContiniousFocusSupports = true;
		// Read after the flags so the first relative move starts from the camera's real position;
		// if a value does not parse, TryParse leaves that field at 0.
		ReadZoomAndFocus();
    }

    public override void CleanUp()
    {
        if (_commandThread != null)
        {
            ThreadHelper.StopThread(_commandThread);
            _commandThread = null;
        }
    }
    #endregion

    /// <summary> Опрашивает камеру и получает текущие значения фокуса и зума камеры. </summary>
    private void ReadZoomAndFocus()
	{
		var zz = HttpHelper3.GetKeyValues(GetCredentials(),
			String.Format("{0}cgi-bin/action.fcgi?api=get_setup.video.af", GetBaseUrl()));
		int.TryParse(zz["zoom"], out _zoom);
		int.TryParse(zz["focus"], out _focus);
	}


	public override string[] GetPresetsNames()
	{
		// Presets are not supported; callers get null, not an empty array.
		return null;
	}

	#region Управление
	public override void Stop()
	{
		if (_commandThread != null)
		{
			ThreadHelper.StopThread(_commandThread);
			// Cleared so a later continuous move starts a fresh queue instead of updating a
			// stopped one.
			_commandThread = null;
		}
	}

	public override void StepZoomIn(int quickness)
	{
		// Moves toward the 600 limit by a share set by quickness: from _zoom 1, quickness 50 gives
		// (59400 - 50*599)/99 = 297.
		_zoom = ScaleValue(quickness, 600, _zoom);
		string[] queries = BuildZoomQueries(_zoom);
		// Only the array's single query is sent here; the array form is what CommandQueue takes in
		// the continuous moves.
		HttpHelper3.SendRequest(GetCredentials(), queries[0]);
	}

	public override void StepZoomOut(int quickness)
	{
		// Subtracts a step scaled between 1 and the current zoom, so quickness 100 would reach 0
		// and Math.Max holds it at 1; from 300, quickness 50 subtracts 148 and leaves 152.
		_zoom = Math.Max(1, _zoom - ScaleValue(quickness, _zoom, 1));
		string[] queries = BuildZoomQueries(_zoom);
		HttpHelper3.SendRequest(GetCredentials(), queries[0]);
	}
	#endregion

	protected override void IncreaseZoom(int quickness)
	{
		// Quickness 100 targets 600, and quickness 1 leaves the zoom where it is, since
		// ScaleValue(1, 600, z) is z.
		int q = ScaleValue(quickness, 600, _zoom);
		_zoom = q;
		string[] queries = BuildZoomQueries(q);
		// The first call of a continuous move starts the queue thread; later calls only retarget
		// it.
		if (_commandThread == null)
		{
			_commandQueue = new CommandQueue(GetCredentials(), queries);
			_commandThread = HttpHelper3.StartCommandQueue(_commandQueue);
		}
		else
		{
			lock (_commandQueue.SyncRoot)
			{
				_commandQueue.Queries = queries;
			}
		}
	}

	protected override void DecreaseZoom(int quickness)
	{
		// Same decrement as StepZoomOut, clamped to at least 1.
		int q = ScaleValue(quickness, _zoom, 1);
		_zoom = Math.Max(1, _zoom - q);
		string[] queries = BuildZoomQueries(_zoom);
		if (_commandThread == null)
		{
			_commandQueue = new CommandQueue(GetCredentials(), queries);
			_commandThread = HttpHelper3.StartCommandQueue(_commandQueue);
		}
		else
		{
			lock (_commandQueue.SyncRoot)
			{
				_commandQueue.Queries = queries;
			}
		}
	}

	public override void SetZoomFactor(double percent)
	{
		// percent is written straight into af_value, and _zoom is left as it was.
		HttpHelper3.SendRequest(GetCredentials(),
			String.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}", GetBaseUrl(), percent));
	}
	public override void ZoomTele()
	{
		HttpHelper3.SendRequest(GetCredentials(),
			String.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=600", GetBaseUrl()));
	}
    public override void ZoomWide()
    {
		HttpHelper3.SendRequest(GetCredentials(),
			String.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=1", GetBaseUrl()));
	}

	public override void SetAutoFocus()
	{
		HttpHelper3.SendRequest(GetCredentials(),
			String.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=oneshot", GetBaseUrl()));
	}

	protected override void DecreaseFocus(int quickness)
	{
		// Step down scaled between 1 and the current focus; with quickness 100 it subtracts the
		// whole value, giving 0.
		int q = ScaleValue(quickness, _focus, 1);
		_focus -= q;
		string[] queries = BuildFocusQueries(_focus);
		if (_commandThread == null)
		{
			_commandQueue = new CommandQueue(GetCredentials(), queries);
			_commandThread = HttpHelper3.StartCommandQueue(_commandQueue);
		}
		else
		{
			lock (_commandQueue.SyncRoot)
			{
				_commandQueue.Queries = queries;
			}
		}
	}

	protected override void IncreaseFocus(int quickness)
	{
		// Targets a value between the current focus and 600, in the same way as IncreaseZoom.
		int q = ScaleValue(quickness, 600, _focus);
		_focus = q;
		string[] queries = BuildFocusQueries(_focus);
		if (_commandThread == null)
		{
			_commandQueue = new CommandQueue(GetCredentials(), queries);
			_commandThread = HttpHelper3.StartCommandQueue(_commandQueue);
		}
		else
		{
			lock (_commandQueue.SyncRoot)
			{
				_commandQueue.Queries = queries;
			}
		}
	}

	/// <param name="value">Параметр метода, для которого получается значение вычисленного экстремума.</param>
	/// <param name="upper">Верхняя граница преобразуемого диапазона значений.</param>
	/// <param name="lower">Нижняя граница преобразуемого диапазона значений.</param>
	/// <returns> Значение, вычисленное из текущей позиции ползунка фокуса или зума, или скорости смещения. </returns>
	private int ScaleValue(int value, int upper, int lower)
	{
		// Maps value 1..100 linearly onto lower..upper: 100 gives upper, 1 gives lower, and
		// integer division truncates the rest, e.g. (50, 600, 1) gives 297.
		return (99 * upper - (100 - value) * (upper - lower)) / 99;
	}

	private string[] BuildZoomQueries(int zoom)
	{
		return new string[] { String.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}", GetBaseUrl(), zoom) };
	}

	private string[] BuildFocusQueries(int focus)
	{
		return new string[] { String.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=focus&af_value={1}", GetBaseUrl(), focus) };
	}
}
