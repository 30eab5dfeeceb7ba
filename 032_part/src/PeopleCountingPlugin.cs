/*
 * Registers the plugin's parts with the host. Initialize hands the host the analyst client type,
 * then a real-time visualizer bound to a list of plugin kinds. That list holds one Guid, the same
 * value that Id returns and the class attribute carries.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[Guid("19E81851-F745-4F71-AE70-1D4B7BC3900B")]
internal sealed class PeopleCounting3DPerseeClientPlugin : IPlugin
{
    public Guid Id
    {
      get
      {
        return new Guid("19E81851-F745-4F71-AE70-1D4B7BC3900B");
      }
    }

    public string Name
    {
      get
      {
        return "PeopleCounting3DPersee.Client";
      }
    }

    public string Vendor
    {
      get
      {
        return "Example Vision Ltd";
      }
    }

    public void Initialize(IPluginHost host)
    {
      Type analystClientType = typeof (PerseeAnalystClient);
      host.RegisterAnalystClient(analystClientType);
      // The visualizer is tied only to this plugin's own kind, since the list holds just the Guid
      // shared with Id.
      List<Guid> pluginKinds = new List<Guid>() { Guid.Parse("19E81851-F745-4F71-AE70-1D4B7BC3900B") };
      host.RegisterRTVisualizer(typeof (PeopleCountingVisualiser), (IEnumerable<Guid>) pluginKinds);
    }
}
