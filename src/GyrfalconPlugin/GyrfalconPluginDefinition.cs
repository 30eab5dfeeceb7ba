/*
 * Plugin entry point: Initialize registers the event type and the event processor with the host
 * and fetches the shared static Logger.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

namespace GyrfalconPlugin
{
	[PluginGUILocalizedName("Plugins.Integration.Gyrfalcon.PluginName")]
	[Guid("3405FDAB-C6F7-484C-92EA-353055442ED5")]
	[PluginHasSettings]
	public class GyrfalconPluginDefinition : IPlugin
	{
		/// <summary>
		/// Built from the same value as the class's Guid attribute.
		/// </summary>
		public Guid Id => new Guid("3405FDAB-C6F7-484C-92EA-353055442ED5");

		public string Name => "Plugins.Integration.Gyrfalcon.PluginName";

		public string SdkName => "MACROSCOP SDK";

		#region LogHelper

		private const string LogTarget = "GyrfaIcon";

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static IMcLogger mLogger;
		/// <summary>
		/// Null until Initialize has run, and the other classes call it directly.
		/// </summary>
		public static IMcLogger Logger
		{
			get { return mLogger; }
			private set { mLogger = value; }
		}

		#endregion
		
		public void Initialize(IPluginHost host)
		{
			host.RegisterExternalEvent(typeof(GyrfalconEvent));
			host.RegisterEventProcessor(typeof(GyrfalconEventProcessor));
			Logger = host.GetLogManager().GetLogger(LogTarget);
		}
	}
}
