using System;
using System.Runtime.InteropServices;
using Gardalor;
using FaceRecognition.Events;
using FaceRecognition.Events.Converter;

namespace FaceRecognition
{
    /// <summary>
    /// This attribute value must stay equal to the Id returned below.
    /// </summary>
    [Guid("504C9D9B-259E-498C-B4D4-D3B55BCC76DD")]
    internal class PluginDefinition : IPlugin
    {
        /// <summary>
        /// This is type GUID of the plugin, each plugin must have a unique GUID.
        /// </summary>
        public Guid Id
        {
            get { return new Guid("504C9D9B-259E-498C-B4D4-D3B55BCC76DD"); }
        }

        /// <summary>
        /// This is the name of the plugin, use this to identify your plugin.
        /// </summary>
        public string Name
        {
            get { return "FaceRecognition.Common"; }
        }

        /// <summary>
        /// This property returns the Plugin's manufacturer.
        /// </summary>
        public string Manufacturer
        {
            get { return "Example Vendor Ltd"; }
        }

        /// <summary>
        /// Additional initialization code if any for this plugin.
        /// </summary>
        public void Initialize(IPluginHost host)
        {
            // Each logger is created before it is fetched. Both are assigned before the other
            // steps, so those steps can log.
            var mgr = host.GetLogManager();
            mgr.CreateLogger("FaceRecognition");
            LogManager.LogMgr = mgr.GetLogger("FaceRecognition");

            mgr.CreateLogger("FaceDbReplication");
            LogManager.ReplicationLogger = mgr.GetLogger("FaceDbReplication");

            // Until this runs, PluginHostFactoryManager.PluginHostFactory is null.
            PluginHostFactoryManager.Initialize(host);

            host.RegisterExternalEvent(typeof (FaceDetectedNotifyEvent));
            host.RegisterExternalEvent(typeof(NnEngineNotInitializedEvent));
            host.RegisterExternalEvent(typeof(FdbLoadErrorEvent));
            host.RegisterExternalEvent(typeof(FdbLoadErrorFixedEvent));
            host.RegisterExternalEvent(typeof(CacheLoadedEvent));
            host.RegisterExternalEvent(typeof(FaceHighTemperatureAlarm));

            // Only FaceDetectedNotifyEvent gets a DTO converter; the other events registered here
            // have none.
            var eventsConverter = new FaceEventsToDtoConverter();
            host.RegisterEventToDtoConverter(typeof (FaceDetectedNotifyEvent), eventsConverter);

            host.RegisterExternalEvent(typeof(FaceRectsUpdatedEvent));
        }
    }
}
