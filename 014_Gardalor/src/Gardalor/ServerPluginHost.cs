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
    /// with itself as host and keeps what the plug-ins register (the event types they raise, the motion detectors
    /// they bring), so that the channels can create the registered detectors. It is also the factory it hands out.
    /// </summary>
    public class ServerPluginHost : IPluginHost, IPluginHostFactory, IDeviceRegistry
    {
        private readonly object _syncRoot = new object();
        private readonly IMcLogMgr _camerasLogManager;
        private readonly List<IPlugin> _plugins = new List<IPlugin>();
        private readonly List<Type> _externalEventTypes = new List<Type>();
        private readonly List<Type> _motionDetectorTypes = new List<Type>();
        private readonly List<Type> _inputControllerServiceTypes = new List<Type>();
        private Gardalor.Frozen.ConfigStorage.IPluginConfigDataService _pluginConfigDataService;
        private IPluginSettings _pluginSettings;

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
        /// whose fields are of WPF types, under Mono) is none.
        /// </summary>
        private static bool IsPluginClass(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && typeof(IPlugin).IsAssignableFrom(type)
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

        public IBytesMemoryManager CreateBytesMemoryManager(long maxSize, int blockSize)
        {
            return new BytesMemoryManager(maxSize, blockSize);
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

        public void RegisterDevType(global::Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo)
        {
            lock (_syncRoot)
                Capabilities[devTypeInfo.DeviceTypeGuid] = devTypeInfo;
        }

        public void RegisterMediaStreamInfo(global::Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStreamInfo)
        {
            lock (_syncRoot)
            {
                if (!RtfrReferences.TryGetValue(mediaStreamInfo.DeviceTypeGuid, out var streams))
                    RtfrReferences[mediaStreamInfo.DeviceTypeGuid] = streams = new Dictionary<VideoStreamFormats, global::Gardalor.IpDevices.Registration.MediaStream_RegInfo>();
                streams[mediaStreamInfo.StreamFormat] = mediaStreamInfo;
            }
        }

        /// <summary>The plug-ins log through the server's plug-in log manager, each under its own log name.</summary>
        public IMcLogMgr GetLogManager()
        {
            return _camerasLogManager;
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
