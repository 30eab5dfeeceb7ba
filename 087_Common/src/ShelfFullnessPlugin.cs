/*
 * Plugin entry point the host initializes: Initialize passes the host's log manager to
 * ShelfPluginLogger, so plugin logging stays silent until it runs, then registers the
 * visualization, alert and state event types.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Localization;
using Strings = Localization.Strings;

[Guid("109292DA-8B30-45B7-8A4E-A742D8999D5F")]
internal sealed class ShelfFullnessPlugin : IPlugin
{
  /// <summary>
  /// Builds the same Guid as the attribute on the class.
  /// </summary>
  public Guid Id => new Guid("109292DA-8B30-45B7-8A4E-A742D8999D5F");

  public string Name => Strings.Plugins.ShelfFullness.PluginName;

  public string Vendor => "Example Vendor, LLC";


  public void Initialize(IPluginHost host)
  {
    ShelfPluginLogger.SetLogManager(host.GetLogManager());
    host.RegisterExternalEvent(typeof(ShelfFullness.Common.Events.ShelfVisualizationEvent));
    host.RegisterExternalEvent(typeof(ShelfFullness.Common.Events.ShelfAlertEvent));
    host.RegisterExternalEvent(typeof(ShelfFullness.Common.Events.ShelfStateEvent));
  }
}
