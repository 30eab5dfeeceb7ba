/*
 * Draws coral rectangles for detected faces on a channel's drawing panel. Each FaceDetectedEvent
 * adds a rectangle scaled to panel pixels and keyed by its UTC add time in a concurrent
 * dictionary. Entries older than FaceLifetimeMs are dropped on every event and when a one-shot
 * timer fires one second after the latest event. The timer fires on a thread pool thread, so it
 * posts Redraw to the visual's dispatcher. Initialize must run before ProcessEvent because it
 * creates the dictionary, the timer and the panel reference.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;

internal sealed class FaceDetectorVisualiser : PluginVisualiser
{
	private readonly DrawingVisual _visual;
	private readonly Pen _pen;

	public FaceDetectorVisualiser(global::System.Guid guid) : base(guid)
	{
		_visual = new DrawingVisual();
		SolidColorBrush brush = new SolidColorBrush(Colors.Coral);
		_pen = new Pen(brush, 2);
	}

	public override DrawingVisual RenderVisual => _visual;

	public override void Initialize(global::System.Guid guid, IPluginClientToolSet clientToolSet, IPluginVisualizerSet set)
	{
		base.Initialize(guid, clientToolSet, set);
		_faceRects = new ConcurrentDictionary<System.DateTime, Rect>();
		_timer = new Timer(FaceLifetimeMs) { AutoReset = false };
		_timer.Elapsed += OnTimerElapsed;

		_drawingPanel = set.DrawingPanel;
		_drawingPanel.AddVisual(_visual);
	}

	public override void ProcessEvent(global::System.Guid channelId, RawEvent chEv, bool isAlarm)
	{
		var fdEvt = chEv as FaceDetectedEvent;
		if (fdEvt != null)
		{
			// Building the Rect from two corner points normalises it, so swapped edges still give
			// a positive width and height.
			AddFaceRect(new Rect(new Point(fdEvt.L, fdEvt.T), new Point(fdEvt.R, fdEvt.B)));
		}

		RemoveExpiredRects();
		Redraw();

		// Stopping then starting restarts the countdown, so the timer fires only after a full
		// FaceLifetimeMs with no events.
		_timer.Stop();
		_timer.Start();
	}

	public override void Clear()
	{
		using (DrawingContext ctx = _visual.RenderOpen())
		{
			// A zero-length line replaces the previous content with nothing visible.
			ctx.DrawLine(_pen, new Point(), new Point());
		}
	}

	public override void Release()
	{
		base.Release();

		_timer.Stop();
		_timer.Elapsed -= OnTimerElapsed;
		_timer.Dispose();
	}

	private void OnTimerElapsed(object sender, ElapsedEventArgs e)
	{
		// Drop expired entries and redraw on the visual's dispatcher thread.
		RemoveExpiredRects();
		_visual.Dispatcher.BeginInvoke(new System.Action(Redraw));
	}

	private void RemoveExpiredRects()
	{
		List<System.DateTime> list = new List<System.DateTime>();
		System.DateTime utcNow = System.DateTime.UtcNow;
		foreach (var kvp in _faceRects)
		{
			// Only entries strictly older than 1000 ms expire; one exactly 1000 ms old stays until
			// the next pass.
			if ((utcNow - kvp.Key).TotalMilliseconds > FaceLifetimeMs)
				list.Add(kvp.Key);
		}

		// Keys are removed in a second pass, after the dictionary enumeration has finished.
		foreach (var item in list)
		{
            _faceRects.TryRemove(item, out Rect res);
		}
	}

	private void Redraw()
	{
		if (_faceRects.IsEmpty)
		{
			Clear();
			return;
		}

		using (DrawingContext ctx = _visual.RenderOpen())
		{
			foreach (var ti in _faceRects)
			{
				ctx.DrawRectangle(null, _pen, ti.Value);
			}
		}
	}

	private void AddFaceRect(Rect faceRect)
	{
		Size panelSize = new Size(_drawingPanel.PanelWidth, _drawingPanel.PanelHeight);
		// Coordinates are fractions of the panel size; for example, X 0.25, Y 0.1, width 0.2 and
		// height 0.3 on an 800x600 panel give 200, 60, 160, 180.
		Rect rect = new Rect(faceRect.X * panelSize.Width,
			faceRect.Y * panelSize.Height, faceRect.Width * panelSize.Width,
			faceRect.Height * panelSize.Height);

		// The key is the time the face was added. A second face added in the same clock tick is
		// keyed one tick later.
		System.DateTime key = System.DateTime.UtcNow;
		// Each failed add moves the key one tick later until it finds a free one.
		while (!_faceRects.TryAdd(key, rect))
			key = key.AddTicks(1);
	}

	private const double FaceLifetimeMs = 1000;
	private IDrawingPanel _drawingPanel;
	private ConcurrentDictionary<System.DateTime, Rect> _faceRects;
	private Timer _timer;
}
