using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gardalor.Analysis;
using Gardalor.Config;

namespace Gardalor
{
    /// <summary>
    /// The server's side of the plug-in contract: it loads plug-in assemblies, initializes every IPlugin they hold
    /// with itself as host and keeps what the plug-ins register (the event types they raise, the motion detectors,
    /// analysts, event processors, actions, external systems, indexators and converters they bring), so that the
    /// server's parts can create and find them. What is registered for the client (analyst clients, visualizers, menu
    /// items, reports, settings controls, input controllers) is kept too. It is also the factory and the application
    /// info it hands out.
    /// </summary>
    public class ServerPluginHost : IPluginHost, IPluginHostFactory, IDeviceRegistry, IPluginAppInfo, IInternalActionHost
    {
        private readonly object _syncRoot = new object();
        private readonly IMcLogMgr _camerasLogManager;
        private readonly List<IPlugin> _plugins = new List<IPlugin>();
        private readonly List<Type> _externalEventTypes = new List<Type>();
        private readonly List<Type> _motionDetectorTypes = new List<Type>();
        private Gardalor.Frozen.ConfigStorage.IPluginConfigDataService _pluginConfigDataService;
        private IPluginSettings _pluginSettings;
        private readonly Dictionary<Guid, AnalystRegistration> _analysts = new Dictionary<Guid, AnalystRegistration>();
        private readonly Dictionary<Guid, Type> _eventProcessorTypes = new Dictionary<Guid, Type>();
        private readonly Dictionary<Guid, Type> _eventProcessorConfigurators = new Dictionary<Guid, Type>();
        private readonly Dictionary<Guid, Type> _externalActionTypes = new Dictionary<Guid, Type>();
        private readonly Dictionary<Guid, Type> _internalActionTypes = new Dictionary<Guid, Type>();
        private readonly Dictionary<Guid, string> _externalSystems = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory> _faceProviderFactories =
            new Dictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory>();
        private readonly List<Type> _indexatorTypes = new List<Type>();
        private readonly List<Type> _indexTypes = new List<Type>();
        private readonly Dictionary<Type, global::Gardalor.Events.Dto.IEventToDtoConverter> _convertersByType =
            new Dictionary<Type, global::Gardalor.Events.Dto.IEventToDtoConverter>();
        private readonly List<Type> _fieldOfViewPictureProviderTypes = new List<Type>();

        /// <summary>The event types the system knows (the plug-ins' among them), by the type's GUID.</summary>
        public Dictionary<Guid, Gardalor.RealTimeFrameProviding.EventDescription> EventDescriptions => EventCatalog.GetInstance().EventDescriptions;
        private readonly List<Type> _analystClientTypes = new List<Type>();
        private readonly Dictionary<Type, List<Guid>> _rtVisualizers = new Dictionary<Type, List<Guid>>();
        private readonly Dictionary<Type, List<Guid>> _menuItems = new Dictionary<Type, List<Guid>>();
        private readonly List<Type> _reportTypes = new List<Type>();
        private readonly Dictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory> _settingsControlFactories =
            new Dictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory>();
        private readonly List<Type> _inputControllerServiceTypes = new List<Type>();

        /// <summary>The device types the plug-ins registered, by device type id.</summary>
        public readonly Dictionary<Guid, global::Gardalor.IpDevices.Registration.DevType_RegInfo> Capabilities =
            new Dictionary<Guid, global::Gardalor.IpDevices.Registration.DevType_RegInfo>();

        /// <summary>The media streams the plug-ins registered, by device type id and stream format.</summary>
        public Dictionary<Guid, Dictionary<VideoStreamFormats, global::Gardalor.IpDevices.Registration.MediaStream_RegInfo>> RtfrReferences { get; } =
            new Dictionary<Guid, Dictionary<VideoStreamFormats, global::Gardalor.IpDevices.Registration.MediaStream_RegInfo>>();

        /// <summary>The device types the plug-ins registered (Capabilities), as the client's device type lookups name them.</summary>
        public Dictionary<Guid, global::Gardalor.IpDevices.Registration.DevType_RegInfo> DevTypes
        {
            get { return Capabilities; }
        }

        /// <summary>The registered device types' ids by their brand (DevTypeBrandName).</summary>
        public Dictionary<string, List<Guid>> DeviceIdsByManufacturer
        {
            get
            {
                lock (_syncRoot)
                    return Capabilities.GroupBy(c => c.Value.DevTypeBrandName ?? string.Empty)
                        .ToDictionary(g => g.Key, g => g.Select(c => c.Key).ToList());
            }
        }

        /// <summary>The registered device types' model names (DevTypeModelName) by id.</summary>
        public Dictionary<Guid, string> DeviceNames
        {
            get { lock (_syncRoot) return Capabilities.ToDictionary(c => c.Key, c => c.Value.DevTypeModelName); }
        }

        public ServerPluginHost(IMcLogMgr camerasLogManager)
        {
            _camerasLogManager = camerasLogManager;
        }

        /// <summary>
        /// The camera service of a channel, built by its registered device type from the channel's connection and
        /// stream parameters; a device type no plug-in registered has none.
        /// </summary>
        public global::Gardalor.IpDevices.ICameraServiceProvider ConstructCameraService(SecChannel chDef)
        {
            global::Gardalor.IpDevices.Registration.DevType_RegInfo devType;
            lock (_syncRoot)
            {
                if (!Capabilities.TryGetValue(chDef.DevTypeId, out devType))
                    throw new GardalorException(string.Format("Device type {0} of channel {1} is not registered", chDef.DevTypeId, chDef.Id));
            }

            return devType.GetCameraService(chDef.ExtractConnectionParameters(), chDef.ExtractSubStreamParameters());
        }

        public IList<IPlugin> Plugins
        {
            get { lock (_syncRoot) return _plugins.ToList(); }
        }

        public IList<Type> ExternalEventTypes
        {
            get { lock (_syncRoot) return _externalEventTypes.ToList(); }
        }

        public IList<Type> MotionDetectorTypes
        {
            get { lock (_syncRoot) return _motionDetectorTypes.ToList(); }
        }

        /// <summary>
        /// Loads every assembly in the folder and its subfolders. A file that is no .NET assembly or fails to load is
        /// logged and skipped; a missing folder means no plug-ins.
        /// </summary>
        public void LoadPlugins(string pluginsDirectory)
        {
            if (!Directory.Exists(pluginsDirectory))
                return;

            foreach (var filePath in Directory.GetFiles(pluginsDirectory, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    LoadPlugins(Assembly.LoadFrom(filePath));
                }
                catch (BadImageFormatException)
                {
                    // a native library lying beside its plug-in
                }
                catch (Exception e)
                {
                    LoggerFactory.LogException(e, "Plug-in assembly not loaded: " + filePath);
                }
            }
        }

        /// <summary>
        /// Initializes each plug-in class of the assembly (a class implementing IPlugin with a constructor without
        /// arguments) once: a plug-in whose Id is already loaded is skipped. A plug-in failing in Initialize is logged
        /// and the others go on.
        /// </summary>
        public void LoadPlugins(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            foreach (var type in types)
            {
                if (!IsPluginClass(type))
                    continue;

                try
                {
                    var plugin = (IPlugin)Activator.CreateInstance(type, true);
                    lock (_syncRoot)
                    {
                        if (_plugins.Any(p => p.Id == plugin.Id))
                            continue;
                        _plugins.Add(plugin);
                    }
                    plugin.Initialize(this);
                    LoggerFactory.GetLogger().LogInfo("Plug-in loaded: " + plugin.Name + " (" + assembly.GetName().Name + ")");
                }
                catch (Exception e)
                {
                    LoggerFactory.LogException(e, "Plug-in not initialized: " + type.FullName);
                }
            }
        }

        /// <summary>
        /// A class implementing IPlugin with a constructor without arguments. A type that cannot be loaded here (one
        /// whose fields are of WPF types, under Mono) is none. Its interfaces are read first, without loading its fields
        /// (Mono's IsClass and IsAssignableFrom load them: a visualizer that failed so before its plug-in's Initialize
        /// fails that Initialize).
        /// </summary>
        private static bool IsPluginClass(Type type)
        {
            try
            {
                return type.GetInterfaces().Contains(typeof(IPlugin)) && type.IsClass && !type.IsAbstract
                    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>A detector of the first motion detector type registered; null while no plug-in has brought one.</summary>
        public ZoneDetectorBase CreateMotionDetector()
        {
            Type detectorType;
            lock (_syncRoot)
                detectorType = _motionDetectorTypes.FirstOrDefault();
            return detectorType == null ? null : (ZoneDetectorBase)Activator.CreateInstance(detectorType, true);
        }

        public IMcLogMgr GetCamerasLogManager()
        {
            return _camerasLogManager;
        }

        public void RegisterExternalEvent(Type eventType)
        {
            lock (_syncRoot)
            {
                if (!_externalEventTypes.Contains(eventType))
                    _externalEventTypes.Add(eventType);
            }
        }

        public IPluginHostFactory CreatePluginHostFabric()
        {
            return this;
        }

        /// <summary>The configuration data the server was given for its plug-ins; null until then.</summary>
        public Gardalor.Frozen.ConfigStorage.IPluginConfigDataService CreatePluginConfigDataService()
        {
            lock (_syncRoot)
                return _pluginConfigDataService;
        }

        public void SetPluginConfigDataService(Gardalor.Frozen.ConfigStorage.IPluginConfigDataService dataService)
        {
            lock (_syncRoot)
                _pluginConfigDataService = dataService;
        }

        public void SetPluginSettings(IPluginSettings settings)
        {
            lock (_syncRoot)
                _pluginSettings = settings;
        }

        /// <summary>The push subsystem the plug-ins were given (SetPluginSettings): where pushed streams arrive.</summary>
        public IPluginSettings PushSubsystem
        {
            get
            {
                lock (_syncRoot)
                    return _pluginSettings;
            }
        }

        public IFileTransactionManager CreateFileTransactionManager()
        {
            return new TransactionalFileManager();
        }

        public IBytesMemoryManager CreateBytesMemoryManager(long maxSize, int blockSize)
        {
            return new BytesMemoryManager(maxSize, blockSize);
        }

        /// <summary>The store the web socket's clients put their cameras' frames in (one store for the process).</summary>
        public global::Gardalor.CloudProviding.IExternalBinaryFramesProvider GetExternalBinaryFramesProvider()
        {
            return new ExternalBinaryFramesProvider();
        }

        public global::Localization.ILocalizationManager GetLocalizationManager()
        {
            return global::Localization.LocalizationManager.Instance;
        }

        public void RegisterMotionDetector(Type detectorType)
        {
            lock (_syncRoot)
            {
                if (!_motionDetectorTypes.Contains(detectorType))
                    _motionDetectorTypes.Add(detectorType);
            }
        }

        /// <summary>
        /// A device type id is kept with its first registration, as a plug-in id is with its first plug-in: 006's older
        /// GeoVision plug-in (GeoVisionPlugin.cs, loaded after GeoVisionPlugin.2.cs) registers two of .2's type ids again.
        /// </summary>
        public void RegisterDevType(global::Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo)
        {
            lock (_syncRoot)
                if (!Capabilities.ContainsKey(devTypeInfo.DeviceTypeGuid))
                    Capabilities[devTypeInfo.DeviceTypeGuid] = devTypeInfo;
        }

        public void RegisterMediaStreamInfo(global::Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStreamInfo)
        {
            lock (_syncRoot)
            {
                if (!RtfrReferences.TryGetValue(mediaStreamInfo.DeviceTypeGuid, out var streams))
                    RtfrReferences[mediaStreamInfo.DeviceTypeGuid] = streams = new Dictionary<VideoStreamFormats, global::Gardalor.IpDevices.Registration.MediaStream_RegInfo>();
                if (!streams.ContainsKey(mediaStreamInfo.StreamFormat))
                    streams[mediaStreamInfo.StreamFormat] = mediaStreamInfo;
            }
        }

        /// <summary>The plug-ins log through the server's plug-in log manager, each under its own log name.</summary>
        public IMcLogMgr GetLogManager()
        {
            return _camerasLogManager;
        }

        public IPluginAppInfo GetAppInfo()
        {
            return this;
        }

        /// <summary>The server's data folder.</summary>
        public string CommonApplicationConfigPath
        {
            get { return AppDataLocator.GetAppDataPath(); }
        }

        /// <summary>The server's folder.</summary>
        public string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public IJsonConverter GetJsonConverter()
        {
            return new NewtonsoftJsonConverter();
        }

        /// <summary>The video analysts the plug-ins registered, by the analyst type's GUID (the id a channel attaches one by).</summary>
        public IDictionary<Guid, AnalystRegistration> Analysts
        {
            get { lock (_syncRoot) return new Dictionary<Guid, AnalystRegistration>(_analysts); }
        }

        public void RegisterAnalyst(Type analystType)
        {
            lock (_syncRoot)
                _analysts[analystType.GUID] = new AnalystRegistration(analystType);
        }

        /// <summary>A new analyst of the registered type of the given id; null when no plug-in registered one.</summary>
        public VideoAnalyst CreateAnalyst(Guid analystId)
        {
            AnalystRegistration registration;
            lock (_syncRoot)
            {
                if (!_analysts.TryGetValue(analystId, out registration))
                    return null;
            }
            return (VideoAnalyst)Activator.CreateInstance(registration.AnalystType, true);
        }

        /// <summary>The event processor types the plug-ins registered, by type GUID (the id a channel attaches one by).</summary>
        public IDictionary<Guid, Type> EventProcessorTypes
        {
            get { lock (_syncRoot) return new Dictionary<Guid, Type>(_eventProcessorTypes); }
        }

        public void RegisterEventProcessor(Type eventProcessorType)
        {
            lock (_syncRoot)
                _eventProcessorTypes[eventProcessorType.GUID] = eventProcessorType;
        }

        /// <summary>A new event processor of the registered type of the given id; null when no plug-in registered one.</summary>
        public global::Gardalor.RealTimeFrameProviding.EventProcessor CreateEventProcessor(Guid eventProcessorId)
        {
            Type processorType;
            lock (_syncRoot)
            {
                if (!_eventProcessorTypes.TryGetValue(eventProcessorId, out processorType))
                    return null;
            }
            return (global::Gardalor.RealTimeFrameProviding.EventProcessor)Activator.CreateInstance(processorType, true);
        }

        public IDictionary<Guid, Type> EventProcessorConfigurators
        {
            get { lock (_syncRoot) return new Dictionary<Guid, Type>(_eventProcessorConfigurators); }
        }

        public void RegisterEventProcessorConfigurator(Guid eventProcessorId, Type configuratorType)
        {
            lock (_syncRoot)
                _eventProcessorConfigurators[eventProcessorId] = configuratorType;
        }

        /// <summary>The scenario action types the plug-ins registered, by type GUID.</summary>
        public IDictionary<Guid, Type> ExternalActionTypes
        {
            get { lock (_syncRoot) return new Dictionary<Guid, Type>(_externalActionTypes); }
        }

        public void RegisterExternalAction(Type externalActionType)
        {
            lock (_syncRoot)
                _externalActionTypes[externalActionType.GUID] = externalActionType;
        }

        /// <summary>The server's internal scenario action types (InternalAction) the plug-ins registered, by type GUID.</summary>
        public IDictionary<Guid, Type> InternalActionTypes
        {
            get { lock (_syncRoot) return new Dictionary<Guid, Type>(_internalActionTypes); }
        }

        void IInternalActionHost.RegisterInternalActionType(Type internalActionType)
        {
            lock (_syncRoot)
                _internalActionTypes[internalActionType.GUID] = internalActionType;
        }

        /// <summary>The external systems' names, by id.</summary>
        public IDictionary<Guid, string> ExternalSystems
        {
            get { lock (_syncRoot) return new Dictionary<Guid, string>(_externalSystems); }
        }

        public void RegisterExternalSystem(Guid externalSystemId, string name)
        {
            lock (_syncRoot)
                _externalSystems[externalSystemId] = name;
        }

        /// <summary>The face provider factories of the external systems, by system id.</summary>
        public IDictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory> FaceProviderFactories
        {
            get { lock (_syncRoot) return new Dictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory>(_faceProviderFactories); }
        }

        public void RegisterExternalFaceProviderFactory(Guid externalSystemId, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory factory)
        {
            lock (_syncRoot)
                _faceProviderFactories[externalSystemId] = factory;
        }

        public IList<Type> IndexatorTypes
        {
            get { lock (_syncRoot) return _indexatorTypes.ToList(); }
        }

        public void RegisterIndexator(Type indexatorType)
        {
            lock (_syncRoot)
            {
                if (!_indexatorTypes.Contains(indexatorType))
                    _indexatorTypes.Add(indexatorType);
            }
        }

        public IList<Type> IndexTypes
        {
            get { lock (_syncRoot) return _indexTypes.ToList(); }
        }

        /// <summary>Stored index bytes of the type's format are read back as that type (IndexSerializer).</summary>
        public void RegisterIndex(Type indexType)
        {
            lock (_syncRoot)
            {
                if (!_indexTypes.Contains(indexType))
                    _indexTypes.Add(indexType);
            }
            IndexSerializer.GetInstance().Register(indexType);
        }

        /// <summary>The converters of the events to their transfer objects, by event type.</summary>
        public IDictionary<Type, global::Gardalor.Events.Dto.IEventToDtoConverter> ConvertersByType
        {
            get { lock (_syncRoot) return new Dictionary<Type, global::Gardalor.Events.Dto.IEventToDtoConverter>(_convertersByType); }
        }

        public void RegisterEventToDtoConverter(Type eventType, global::Gardalor.Events.Dto.IEventToDtoConverter converter)
        {
            lock (_syncRoot)
                _convertersByType[eventType] = converter;
        }

        public IList<Type> FieldOfViewPictureProviderTypes
        {
            get { lock (_syncRoot) return _fieldOfViewPictureProviderTypes.ToList(); }
        }

        public void RegisterCameraFieldOfViewPictureProvider(Type providerType)
        {
            lock (_syncRoot)
            {
                if (!_fieldOfViewPictureProviderTypes.Contains(providerType))
                    _fieldOfViewPictureProviderTypes.Add(providerType);
            }
        }

        public IList<Type> AnalystClientTypes
        {
            get { lock (_syncRoot) return _analystClientTypes.ToList(); }
        }

        public void RegisterAnalystClient(Type analystClientType)
        {
            lock (_syncRoot)
            {
                if (!_analystClientTypes.Contains(analystClientType))
                    _analystClientTypes.Add(analystClientType);
            }
        }

        /// <summary>The visualizers, each with the ids of what it shows.</summary>
        public IDictionary<Type, List<Guid>> RTVisualizers
        {
            get { lock (_syncRoot) return _rtVisualizers.ToDictionary(p => p.Key, p => p.Value.ToList()); }
        }

        public void RegisterRTVisualizer(Type visualizerType, IEnumerable<Guid> analystIds)
        {
            lock (_syncRoot)
                _rtVisualizers[visualizerType] = analystIds.ToList();
        }

        public IDictionary<Type, List<Guid>> MenuItems
        {
            get { lock (_syncRoot) return _menuItems.ToDictionary(p => p.Key, p => p.Value.ToList()); }
        }

        public void RegisterMenuItem(Type menuItemType, IEnumerable<Guid> analystIds)
        {
            lock (_syncRoot)
                _menuItems[menuItemType] = analystIds.ToList();
        }

        public IList<Type> ReportTypes
        {
            get { lock (_syncRoot) return _reportTypes.ToList(); }
        }

        public void RegisterReport(Type reportType)
        {
            lock (_syncRoot)
            {
                if (!_reportTypes.Contains(reportType))
                    _reportTypes.Add(reportType);
            }
        }

        public IDictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory> SettingsControlFactories
        {
            get { lock (_syncRoot) return new Dictionary<Guid, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory>(_settingsControlFactories); }
        }

        public void RegisterExternalSystemSettingsControlFactory(Guid externalSystemId, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory factory)
        {
            lock (_syncRoot)
                _settingsControlFactories[externalSystemId] = factory;
        }

        public IList<Type> InputControllerServiceTypes
        {
            get { lock (_syncRoot) return _inputControllerServiceTypes.ToList(); }
        }

        public void RegisterInputControllerService(Type serviceType)
        {
            lock (_syncRoot)
            {
                if (!_inputControllerServiceTypes.Contains(serviceType))
                    _inputControllerServiceTypes.Add(serviceType);
            }
        }
    }
}
