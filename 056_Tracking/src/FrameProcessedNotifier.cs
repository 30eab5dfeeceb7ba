/*
 * Emits NewFrameProcessedEvent(true) when frame processing starts and
 * NewFrameProcessedEvent(false) when it ends, and _frameStarted stops the true event from
 * repeating before the matching end. If more than two seconds pass without a frame,
 * NotifyFrameProcessedIfDue opens a frame itself, so the next NotifyFrameEnded closes it.
 */
using System;

using Gardalor.Action_;
using Gardalor.Analysis.TrackerNS;

public class FrameProcessedNotifier
{
    private readonly TimeSpan _frameTimeout = TimeSpan.FromSeconds(2);
    private DateTime _lastFrameTime;
    private bool _frameStarted;

    public GenerateEventDelegate GenerateEvent;

    public FrameProcessedNotifier()
    {
      _lastFrameTime = DateTime.Now;
    }

    public void NotifyFrameProcessedIfDue()
    {
      bool frameIsEnded = DateTime.Now.Subtract(_lastFrameTime) > _frameTimeout;

      if (frameIsEnded)
      {
        _lastFrameTime = DateTime.Now;

        _frameStarted = true;
        var newEvent = new NewFrameProcessedEvent(true);
        // GenerateEvent is called without a null check, so it must be assigned before any
        // notification.
        GenerateEvent(newEvent, false);
      }
    }

    public void NotifyFrameStarted()
    {
      _lastFrameTime = DateTime.Now;
      if (!_frameStarted)
      {
        var newEvent = new NewFrameProcessedEvent(true);
        GenerateEvent(newEvent, false);

        _frameStarted = true;
      }
    }

    public void NotifyFrameEnded()
    {
      if (_frameStarted)
      {
        var newEvent = new NewFrameProcessedEvent(false);
        GenerateEvent(newEvent, false);
      }

      _frameStarted = false;
    }
  }
