/*
 * Counts line crossings from tracked motion objects and publishes track events. Each frame's
 * motion objects are passed to an ObjectDetector as rectangles relative to the motion map. The
 * detector's active trajectories are then run through a LineCrossingCounter, and in and out counts
 * from its counter events are summed into the result's FlowX and FlowY. At most once per 500 ms of
 * frame time, resolved and active trajectories are thinned and raised as track events, and other
 * counter events are forwarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Algorithms.Tracking;
using Tracking.Common.Events;
using TrackResolveEvent = Tracking.Common.Events.TrackResolveEvent;

internal class TrajectoryAnalyst : IMotionAnalyzer
{
    private readonly ObjectDetector _detector;
    private readonly GenerateEventDelegate _generateEventDelegate;
    private readonly LineCrossingCounter _counter;
    /// <summary>
    /// Timestamp of the last frame that sent tracks. Its default DateTime value makes the first
    /// frame send.
    /// </summary>
    private DateTime _lastTrackEventTime;
    /// <summary>
    /// Minimum object sizes come from the plugin environment's channel settings, not from settings.
    /// Each is the smallest value over all mdZones entries, and Min throws if there are none.
    /// </summary>
    public TrajectoryAnalyst(ChannelSettings settings, GenerateEventDelegate generateEvent, IPluginAnalystToolSet analystToolSet, PluginEnvironment pluginEnv)
    {
        var alertSettings = settings.Alerts[0];
        var mdZones = pluginEnv.channelSettings.mdZones;
        var minObjWidth = mdZones.Min(zone => zone.MinObjWidth);
        var minObjHeight = mdZones.Min(zone => zone.MinObjHeight);
        _detector = new ObjectDetector(false, analystToolSet.ImageResizer, minObjWidth, minObjHeight);
        _counter = new LineCrossingCounter(alertSettings);
        _generateEventDelegate = generateEvent;
    }
    public OpticalFlowResult Analyze(ImageData image, MotionMap motionMap)
    {
        DetectObjects(image, motionMap);
        return ProcessTrajectories(image.Timestamp);
    }
    /// <summary>
    /// Only the counter picks up new settings. The detector's minimum sizes stay as set in the
    /// constructor.
    /// </summary>
    public void SetSettings(ChannelSettings channelSettings)
    {
        var alertSettings = channelSettings.Alerts[0];
        _counter.SetSettings(alertSettings);
    }
    private void DetectObjects(ImageData image, MotionMap motionMap)
    {
        // Without a motion map no objects are added for this frame, but Analyze still processes
        // trajectories.
        if (motionMap == null)
            return;

        var objects = new List<DetectedObject>();
        for (int index = 0; index < motionMap.MotionObjectsCount; index++)
        {
            var motionObject = motionMap.motionObjects[index];
            var rect = motionObject.GetRect();
            // Each rectangle is divided by the motion map size, so the detector gets coordinates
            // relative to the map. Every object gets an empty label and confidence 1.
            var left = (float)(rect.Left / motionMap.Width);
            var top = (float)(rect.Top / motionMap.Height);
            var width = (float)(rect.Width / motionMap.Width);
            var height = (float)(rect.Height / motionMap.Height);
            var detectedObject = new DetectedObject(left, top, width, height, "", 1f);
            objects.Add(detectedObject);
        }


        _detector.AddFrameObjects(image, objects, null);
    }
    private OpticalFlowResult ProcessTrajectories(DateTime timestamp)
    {
        var result = new OpticalFlowResult();
        var sendTracks = false;
        // The gap must be strictly greater than 500 ms. With frames at 0, 300, 500 and 600 ms
        // after a send, only the 600 ms frame sends again.
        if (timestamp - _lastTrackEventTime > TimeSpan.FromMilliseconds(500))
        {
            _lastTrackEventTime = timestamp;
            sendTracks = true;
        }


        if (sendTracks)
        {
            // Resolved trajectories are taken from the detector only on sending frames.
            var resolvedTrajectories = _detector.TakeResolvedTrajectories();
            foreach (var trajectory in resolvedTrajectories)
            {
                var thinned = trajectory.GetThinnedOutTrajectoryByPreviousPointRegion().GetThinnedOutTrajectory();
                var trackEvent = new TrackResolveEvent(thinned);
                _generateEventDelegate((RawEvent)trackEvent, false);
            }
        }

        var activeTrajectories = _detector.GetActiveTrajectories();
        foreach (var trajectory in activeTrajectories)
        {
            if (sendTracks)
            {
                var thinned = trajectory.GetThinnedOutTrajectoryByPreviousPointRegion().GetThinnedOutTrajectory();
                var trackEvent = new TrackResolveEvent(thinned);
                _generateEventDelegate((RawEvent)trackEvent, false);
            }

            // Every active trajectory is counted on every frame, whatever sendTracks is. Counter
            // events other than CountersUpdatedEvent are forwarded only on sending frames and are
            // otherwise dropped.
            var events = _counter.Process(trajectory);
            foreach (var @event in events)
            {
                var countersEvent = @event as CountersUpdatedEvent;
                if (countersEvent != null)
                {
                    result.FlowX += countersEvent.InCount;
                    result.FlowY += countersEvent.OutCount;
                }
                else if (sendTracks)
                    _generateEventDelegate?.Invoke(@event, false);
            }
        }
        return result;
    }
}
