  /*
   * Builds the alert processors for one channel: GetProcessors walks the channel's alert list, and
   * CreateProcessor picks a processor class from each alert's type, falling back to
   * DefaultAlertProcessor for any type not matched.
   */
  using System;
  using System.Collections.Generic;
  using Gardalor.Analysis.TrackerNS;

  internal static class AlertProcessorFactory
  {
    static AlertProcessorBase CreateProcessor(AlertSettings settings, Guid channelGuid, ArchiveReaderContext pcData, ChannelSettings channelSettings)
    {
      // An empty channel GUID yields no processor, so GetProcessors then returns an empty list.
      if (channelGuid == Guid.Empty)
        return null;

      AlertProcessorBase processor;
      switch (settings.AlertType)
      {
        case AlertType.AlertOnEnterForZone:
          processor = new ZoneEnterAlertProcessor(settings, channelGuid);
          break;
        case AlertType.PeopleCounting:
          processor = new PeopleCountingTracker(settings, channelGuid, pcData);
          break;
        case AlertType.LongStayInAlertZone:
          processor = new DwellAlertProcessor(settings, channelGuid);
          break;
        default:
          processor = new DefaultAlertProcessor(settings, channelGuid);
          break;
      }

      return processor;
    }

    public static List<AlertProcessorBase> GetProcessors(ChannelSettings settings, Guid channelGuid, ArchiveReaderContext pcData)
    {
      List<AlertProcessorBase> list = new List<AlertProcessorBase>();
      foreach (AlertSettings alert in settings.Alerts)
      {
        // Constructor exceptions, such as the one for fewer than three zone points, are not caught
        // here and abort the whole list.
        var processor = CreateProcessor(alert, channelGuid, pcData, settings);

        if (processor != null)
          list.Add(processor);
      }

      return list;
    }
  }
