/*
 * Plugin entry point. Initialize registers RayEvent and RayEventProcessor with the host and stores
 * a logger for the "Ray" category in a static property that the view model and event processor
 * use. Logger is null until Initialize runs.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

namespace RayPlugin
{
    [Guid("7FA61B45-8EA6-46DB-8008-1B4D33FDD819")]
    [PluginGUILocalizedName("Plugins.Integration.Ray.PluginName")]
    [PluginHasSettings]
    public class RayPluginDefinition : IPlugin
    {
        private const string Category = "Ray";
        private static IMcLogger _mLog;

        /// <summary>
        /// This matches the class's Guid attribute.
        /// </summary>
        public Guid Id => new Guid(@"7FA61B45-8EA6-46DB-8008-1B4D33FDD819");
        public string Name => "Plugins.Integration.Ray.PluginName";
        public string Vendor => "MACROSCOP SDK";
            
        public static IMcLogger Logger
        {
            get { return _mLog; }
            private set { _mLog = value; }
        }

        public void Initialize(IPluginHost host)
        {
            host.RegisterExternalEvent(typeof(RayEvent));
            host.RegisterEventProcessor(typeof(RayEventProcessor));
            Logger = host.GetLogManager().GetLogger(Category);
        }
    }
}
