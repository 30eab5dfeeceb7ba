using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Each rule keeps a detected flag, and an event is raised only when the flag goes from off to on.
/// </summary>
abstract class BuiltInAnalystBase
{
  protected List<AnalystEventDetector> AnalystRules;

  public virtual List<RawEvent> ProcessAlarm(string payloadText)
  {
    var rawEvents = new List<RawEvent>();

    // Where is lazy and does not short-circuit, so the foreach below updates every rule's flag
    // exactly once. Enumerating this query a second time would change the flags again and lose
    // events.
    var filteredAnalytics = AnalystRules.Where(a => UpdateDetectionState(a, payloadText));

    foreach (var analytic in filteredAnalytics)
    {
      RawEvent evt = analytic.GetCameraBuiltInAnalystEvent();

      rawEvents.Add(evt);
    }

    return rawEvents;
  } // ProcessAlarm

  /// <summary>
  /// Returns true only for a match that follows a non-match. Repeated "true" notifications give one
  /// event. Any payload in which the rule is not detected clears the flag.
  /// </summary>
  protected bool UpdateDetectionState(AnalystEventDetector wrapperFragment, string data)
  {
    Regex regex = wrapperFragment.GetDetectionPattern();
    var match = IsDetected(regex, data);

    if (match)
    {
      var result = !wrapperFragment._eXTDreJ8qXu8bU0g02ch8EsosyBA;
      wrapperFragment._eXTDreJ8qXu8bU0g02ch8EsosyBA = true;

      return result;
    }

    wrapperFragment._eXTDreJ8qXu8bU0g02ch8EsosyBA = false;
    return false;
  } // UpdateDetectionState

  protected bool IsDetected(Regex regex, string inputString)
  {
    var matches = regex.Match(inputString);
    if (!matches.Success)
      return false;

    const string DetectGroupName = "detect";

    // If the pattern has no "detect" group, Value is empty and the rule counts as not detected.
    var group = matches.Groups[DetectGroupName].Value;
    var result =group.Equals("true", StringComparison.InvariantCultureIgnoreCase);

    return result;
  } // IsDetected
}

/// <summary>
/// Analysts are chosen once from the settings at construction time, so changed settings need a new
/// instance.
/// </summary>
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

    // Events come out grouped in the order analysts were added in CreateAnalysts.
    foreach (var analyticsSubscriber in _analysts)
    {
      var events = analyticsSubscriber.ProcessAlarm(payloadText);
      result.AddRange(events);
    }

    return result;
  } // ProcessCommonAlarm

  private List<BuiltInAnalystBase> CreateAnalysts()
  {
    var result = new List<BuiltInAnalystBase>();

    // A handler exists only for enabled analyst types. With none enabled, every payload gives no
    // events.
    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._1Qa4mbZKpAvHDhe4hYeQku5esiB))
      result.Add(new LineCrossingAlarmHandler());

    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._0M6ChH7YR7gf97aHjaVNudfrJ0j))
      result.Add(new AreaMonitoringProvider());

    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._Ed4mGOSURQzsgVz4sk7nKcmnSvB))
      result.Add(new AudioDetectionProvider());

    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._KO4XH8RuYZIKO8NU3wk9RdhgA2h))
      result.Add(new TamperingAnalystProvider());

    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._emRidgnB84OVNzPJuBpSc57j5kp))
      result.Add(new FogDetectionProvider());

    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._G8Cc8f97602sqzhNOVd5EmeDSOT))
      result.Add(new QueueAlarmProcessor());

    if (AnalystSettings.IsCameraBuiltInAnalystEnabled(_conParams, AnalystType._ZuNizbyiZATdIESoxasRQb6i0cA))
      result.Add(new ObjectDetectionAlarmProcessor());

    return result;
  } // CreateAnalysts
} // CommonAlarmProcessor
