/*
 * Plugin entry point: Initialize sets up the shared logger, registers the plugin's event types
 * with the host and adds a converter that turns CountersUpdatedEvent into its DTO.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor;
using Gardalor.Analysis.TrackerNS;

using PeopleCounting.Common;

using Tracking.Common.Events;

[Guid("BD4BA924-5CDA-4214-AEE2-DE73C303A69C")]
public class PeopleCountingCommonPlugin : IPlugin
{
  /// <summary>
  /// Same value as the Guid attribute above.
  /// </summary>
  public Guid Id => new Guid("BD4BA924-5CDA-4214-AEE2-DE73C303A69C");

  public string Name => "PeopleCounting.Common";

  public string Vendor => "Example Vendor Ltd";

  public void Initialize(IPluginHost host)
  {
    // Runs first so that PluginLog.LogManager is set before anything, such as
    // PeopleCountingFileManager, asks it for a logger.
    PluginLog.InitializeLogging(host);

    host.RegisterExternalEvent(typeof(PcSelectionResultEvent));
    host.RegisterExternalEvent(typeof(PeopleCountingEvent));
    host.RegisterExternalEvent(typeof(CountersUpdatedEvent));
    host.RegisterExternalEvent(typeof(PeopleCountingCriticalFpsEvent));
    host.RegisterExternalEvent(typeof(PeopleCountingZoneAlertEvent));
    host.RegisterExternalEvent(typeof(PeopleCountingZoneAlertPassedEvent));
    host.RegisterExternalEvent(typeof(ZoneCountUpdatedEvent));

    var peopleCountedConverter = new CountersUpdatedEventDtoConverter();
    host.RegisterEventToDtoConverter(typeof(CountersUpdatedEvent), peopleCountedConverter);
  }
}
