/*
 * Turns text from the camera's event stream into built-in analytics events. CommonAlarmProcessor
 * creates one analyst for each analytic enabled in the connection parameters and passes every
 * payload to all of them. Each analyst checks its detectors' regex against the payload. It emits
 * an event only when a detector switches from inactive to active, so a condition that is reported
 * repeatedly gives one event until it clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

abstract class BuiltInAnalystBase
{
  /// <summary>
  /// Must be set before ProcessAlarm runs, because it is enumerated without a null check.
  /// </summary>
  protected List<AnalystEventDetector> AnalystRules;

  public virtual List<RawEvent> ProcessAlarm(string payloadText)
  {
    var rawEvents = new List<RawEvent>();

    // Where is lazy, so UpdateDetectionState runs while the foreach enumerates. Every detector's
    // state is updated on each call, not only the detectors that fire.
    var filteredAnalytics = AnalystRules.Where(a => UpdateDetectionState(a, payloadText));

    foreach (var analytic in filteredAnalytics)
    {
      RawEvent evt = analytic.GetCameraBuiltInAnalystEvent();

      rawEvents.Add(evt);
    }

    return rawEvents;
  } // ProcessAlarm

  protected bool UpdateDetectionState(AnalystEventDetector wrapperFragment, string data)
  {
    Regex regex = wrapperFragment.GetDetectionPattern();
    var match = IsDetected(regex, data);

    // Returns true only on the inactive-to-active transition. A payload that keeps reporting true
    // gives true on the first call and false on later calls.
    if (match)
    {
      var result = !wrapperFragment.IsActive;
      wrapperFragment.IsActive = true;

      return result;
    }

    // A payload without a true detect value resets the detector, including one where the pattern
    // does not match at all, so the next detection fires again.
    wrapperFragment.IsActive = false;
    return false;
  } // UpdateDetectionState

  protected bool IsDetected(Regex regex, string inputString)
  {
    var matches = regex.Match(inputString);
    if (!matches.Success)
      return false;

    const string DetectGroupName = "detect";

    // If the pattern has no group named "detect", Value is empty and the result is false.
    var group = matches.Groups[DetectGroupName].Value;
    var result =group.Equals("true", StringComparison.InvariantCultureIgnoreCase);

    return result;
  } // IsDetected
}

class CommonAlarmProcessor
{
  private readonly ConnectionParameters _conParams;
  private readonly List<BuiltInAnalystBase> _analysts;

  public CommonAlarmProcessor(ConnectionParameters conParams)
  {
    _conParams = conParams;

    _analysts = CreateAnalysts();
  } // ctor

  public List<RawEvent> ProcessCommonAlarm(string payloadText)
  {
    var result = new List<RawEvent>();

    // Events are appended in analyst order, and within each analyst in detector order.
    foreach (var analyticsSubscriber in _analysts)
    {
      var events = analyticsSubscriber.ProcessAlarm(payloadText);
      result.AddRange(events);
    }

    return result;
  } // ProcessCommonAlarm

  /// <summary>
  /// Analysts exist only for analytics enabled for this connection. The order of these checks sets
  /// the order of events in ProcessCommonAlarm's result.
  /// </summary>
  private List<BuiltInAnalystBase> CreateAnalysts()
  {
    var result = new List<BuiltInAnalystBase>();

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.AnalystId1))
      result.Add(new LineCrossingAlarmHandler());

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.AnalystId3))
      result.Add(new AreaMonitoringProvider());

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.AnalystId4))
      result.Add(new AudioDetectionProvider());

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.TamperingAnalystId))
      result.Add(new TamperingAnalystProvider());

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.AnalystId5))
      result.Add(new FogDetectionProvider());

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.QueueManagerAnalystGuid))
      result.Add(new QueueAlarmProcessor());

    if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(_conParams, AnalystGuids.ObjectDetectionAnalystGuid))
      result.Add(new ObjectDetectionAlarmProcessor());

    return result;
  } // CreateAnalysts
} // CommonAlarmProcessor
