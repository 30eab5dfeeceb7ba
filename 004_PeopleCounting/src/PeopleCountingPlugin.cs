/*
 * Registers the people-counting plugin with the host: logging is initialized first, and then the
 * analyst client, a real-time visualizer and the report type are registered.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("3b4aacde-6843-37ab-9414-f7af8add3891")]
public class PeopleCountingClientPlugin : IPlugin
{
   public Guid Id => new Guid("3b4aacde-6843-37ab-9414-f7af8add3891");
   public string Name => @"PeopleCounting.Client";
   public string Vendor => @"Contoso Ltd";

   /// <summary>
   /// Initialize plugins
   /// </summary>
   /// <param name="host">IPluginHost</param>
   public void Initialize(IPluginHost host)
   {
      PluginLog.InitializeLogging(host);

      host.RegisterAnalystClient(typeof (PeopleCountingAnalystClient));

      // The visualizer is bound to the same id as the Guid attribute on
      // PeopleCountingAnalystClient.
      var visualizeIds = new System.Collections.Generic.List<Guid>() {Guid.Parse("3FD6A594-8795-44F9-B1E1-8D53112E518C")};
      host.RegisterRTVisualizer(typeof (PeopleCountingVisualizer),visualizeIds );
      host.RegisterReport(typeof (PeopleCounting.Client.GUI.Report.PeopleCountingReport));
   }
}
