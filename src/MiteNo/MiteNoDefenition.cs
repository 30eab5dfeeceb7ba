/*
 * Entry point that the host calls to register this integration. Initialize registers the external
 * event type and its processor, then registers an external system under FaceSyncId. It gives that
 * system a settings control factory and a face provider factory, and both factories share the one
 * JSON converter obtained from the host. Last, it stores a named logger in the static Logger
 * property for the rest of the integration to use.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.ExternalSystemSync;

namespace MiteNo
{
    [PluginGUILocalizedName("Plugins.Integration.RusGuard.PluginName")]
    [PluginHasSettings]
    [Guid("D66FFF77-E1E8-4F3E-9B3B-7BF1489CC34D")]
    public class MiteNoDefenition : IPlugin
    {
        /// <summary>
        /// The same identifier links the external system to its settings control factory and to its
        /// face provider factory. All three registrations in Initialize must use it.
        /// </summary>
        internal static Guid FaceSyncId = Guid.Parse("5AE21D8C-980D-4E00-A71D-F844D5625F64");
        private static IMcLogger _logger;

        public Guid Id
        {
            get
            {
                // A new Guid is built on each read, parsed from the same string, so every read
                // returns an equal value.
                return new Guid("AF069107-4946-4333-92E6-80DDE1A29DB8");
            }
        }

        public string Name
        {
            get
            {
                return "Plugins.Integration.RusGuard.PluginName";
            }
        }

        public string Manufacturer
        {
            get
            {
                return "MACROSCOP SDK";
            }
        }

        /// <summary>
        /// Static and null until Initialize assigns it. It is set after all the registrations, so
        /// code run during those registrations would not see the new logger.
        /// </summary>
        public static IMcLogger Logger
        {
            get
            {
                return _logger;
            }

            set
            {
                _logger = value;
            }
        }

        public void Initialize(IPluginHost host)
        {
            host.RegisterExternalEvent(typeof(RusGuardEvent));
            host.RegisterEventProcessor(typeof(RusGuardEventProcessor));
            IJsonConverter jsonConvertor = host.GetJsonConverter();
            host.RegisterExternalSystem(FaceSyncId, "RusGuard");
            host.RegisterExternalSystemSettingsControlFactory(FaceSyncId, new FaceProviderSettingsControlFactory(jsonConvertor));
            host.RegisterExternalFaceProviderFactory(FaceSyncId, new FaceProviderFactory(jsonConvertor));
            Logger = host.GetLogManager().GetLogger("RusGuard");
        }
    }
}
