using System;
using System.Threading;
using Basic.Utils.Events;
using Gardalor.IpDevices.PTZ;
using Gardalor.Tour;

/// <summary>
/// A PTZ camera's tours as the server runs them: a tour is started from a position (the index of
/// its step), and the service tells when a tour starts, moves on to a step, and stops.
/// </summary>
public interface IPtzService
{
	event EventHandler<EventArg<PtzTour>> TourStarted;

	event EventHandler<EventArg<int>> TourPositionUpdated;

	event EventHandler TourStopped;

	void StartTour(PtzTour tour, int position);
}

/// <summary>
/// Runs one tour at a time over the camera's PTZ controller: from the step given, it sends the
/// camera to each step's preset and holds it there the step's interval (seconds), round and
/// round until stopped. Starting a tour stops the one running. A position past the tour's steps
/// starts from the first; a tour with no steps is not started.
/// </summary>
public class PtzTourService : IPtzService
{
	private readonly IPtzController _ptzController;
	private readonly object _syncRoot = new object();
	private ManualResetEvent _stopEvent;
	private Thread _tourThread;

	public PtzTourService(IPtzController ptzController)
	{
		if (ptzController == null)
			throw new ArgumentNullException("ptzController");

		_ptzController = ptzController;
	}

	public event EventHandler<EventArg<PtzTour>> TourStarted;

	public event EventHandler<EventArg<int>> TourPositionUpdated;

	public event EventHandler TourStopped;

	public void StartTour(PtzTour tour, int position)
	{
		if (tour == null)
			throw new ArgumentNullException("tour");
		if (tour.States == null || tour.States.Count == 0)
			return;

		lock (_syncRoot)
		{
			StopTourThread();

			var stopEvent = new ManualResetEvent(false);
			int startPosition = position >= 0 && position < tour.States.Count ? position : 0;
			_stopEvent = stopEvent;
			_tourThread = new Thread(() => RunTour(tour, startPosition, stopEvent))
			{
				IsBackground = true,
				Name = "PTZ tour " + tour.Name
			};
			_tourThread.Start();
		}

		var started = TourStarted;
		if (started != null)
			started(this, new EventArg<PtzTour>(tour));
	}

	public void StopTour()
	{
		bool wasRunning;
		lock (_syncRoot)
			wasRunning = StopTourThread();

		var stopped = TourStopped;
		if (wasRunning && stopped != null)
			stopped(this, EventArgs.Empty);
	}

	private bool StopTourThread()
	{
		if (_tourThread == null)
			return false;

		_stopEvent.Set();
		if (_tourThread != Thread.CurrentThread)
			_tourThread.Join();
		_tourThread = null;
		_stopEvent = null;
		return true;
	}

	private void RunTour(PtzTour tour, int position, ManualResetEvent stopEvent)
	{
		while (!stopEvent.WaitOne(0))
		{
			var state = tour.States[position];
			try
			{
				_ptzController.SetPresetPosition(state.PresetNum);
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, string.Format("PTZ tour {0}: preset {1} failed", tour.Name, state.PresetNum));
			}

			var positionUpdated = TourPositionUpdated;
			if (positionUpdated != null)
				positionUpdated(this, new EventArg<int>(position));

			if (stopEvent.WaitOne(TimeSpan.FromSeconds(state.StayingInterval)))
				return;

			position = (position + 1) % tour.States.Count;
		}
	}
}
