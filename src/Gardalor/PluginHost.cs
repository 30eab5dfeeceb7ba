using System;

namespace Gardalor
{
    /// <summary>A plug-in the host loads: it names itself and registers what it brings when initialized.</summary>
    public interface IPlugin
    {
        Guid Id { get; }

        string Name { get; }

        void Initialize(IPluginHost host);
    }

    /// <summary>What the host offers a plug-in while it initializes.</summary>
    public interface IPluginHost
    {
        /// <summary>The log manager of the camera plug-ins.</summary>
        IMcLogMgr GetCamerasLogManager();

        /// <summary>Makes an event type the plug-in raises known to the server (scenarios, archive, HTTP API).</summary>
        void RegisterExternalEvent(Type eventType);

        IPluginHostFactory CreatePluginHostFabric();

        global::Localization.ILocalizationManager GetLocalizationManager();

        /// <summary>Makes a motion detector type (a ZoneDetectorBase) the plug-in brings known to the server.</summary>
        void RegisterMotionDetector(Type detectorType);

        /// <summary>Makes a device type the plug-in brings known to the server (channels of that type get their camera service from it).</summary>
        void RegisterDevType(global::Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo);

        /// <summary>Makes a video format a registered device type streams known to the server.</summary>
        void RegisterMediaStreamInfo(global::Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStreamInfo);

        /// <summary>The log manager of the plug-ins (each plug-in's log by its name).</summary>
        IMcLogMgr GetLogManager();

        /// <summary>Where the program runs from (the plug-ins find their resources under it).</summary>
        IPluginAppInfo GetAppInfo();

        IJsonConverter GetJsonConverter();

        /// <summary>Makes a video analyst type (a VideoAnalyst, known by its type's GUID) the plug-in brings known to the server: the channels it is attached to run it.</summary>
        void RegisterAnalyst(Type analystType);

        /// <summary>Makes an event processor type (an EventProcessor, known by its type's GUID) known to the server: the channels it is attached to run it.</summary>
        void RegisterEventProcessor(Type eventProcessorType);

        /// <summary>The type that configures the event processor of the given id.</summary>
        void RegisterEventProcessorConfigurator(Guid eventProcessorId, Type configuratorType);

        /// <summary>Makes a scenario action type (an ExternalAction, known by its type's GUID) known to the server.</summary>
        void RegisterExternalAction(Type externalActionType);

        /// <summary>Makes an external system (access control and the like) known by its id and name.</summary>
        void RegisterExternalSystem(Guid externalSystemId, string name);

        /// <summary>The factory of the face providers of the external system of the given id.</summary>
        void RegisterExternalFaceProviderFactory(Guid externalSystemId, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory factory);

        /// <summary>Makes an indexator type (the search index's analysis of a channel's frames) known to the server.</summary>
        void RegisterIndexator(Type indexatorType);

        /// <summary>Makes an index type known: stored index bytes of its format are read back as that type.</summary>
        void RegisterIndex(Type indexType);

        /// <summary>The converter of the events of the given type to their transfer objects (the web clients' events).</summary>
        void RegisterEventToDtoConverter(Type eventType, global::Gardalor.Events.Dto.IEventToDtoConverter converter);

        /// <summary>Makes a provider of a camera's field of view picture (a plan's camera picture) known.</summary>
        void RegisterCameraFieldOfViewPictureProvider(Type providerType);

        /// <summary>The client's side of an analyst: its settings and data on the client (kept for the client).</summary>
        void RegisterAnalystClient(Type analystClientType);

        /// <summary>A client's real-time visualizer over the live video, for the analysts or event sources of the given ids.</summary>
        void RegisterRTVisualizer(Type visualizerType, System.Collections.Generic.IEnumerable<Guid> analystIds);

        /// <summary>A client's menu item (tool panel button), shown for the analysts or event sources of the given ids.</summary>
        void RegisterMenuItem(Type menuItemType, System.Collections.Generic.IEnumerable<Guid> analystIds);

        /// <summary>A client's report type.</summary>
        void RegisterReport(Type reportType);

        /// <summary>The client's settings controls of the external system of the given id.</summary>
        void RegisterExternalSystemSettingsControlFactory(Guid externalSystemId, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory factory);

        /// <summary>A client's input controller service (joysticks, keyboards).</summary>
        void RegisterInputControllerService(Type serviceType);

        /// <summary>The frames of cameras outside this server that clients send over the web socket, by camera id.</summary>
        global::Gardalor.CloudProviding.IExternalBinaryFramesProvider GetExternalBinaryFramesProvider();
    }

    /// <summary>The host's factory of the objects plug-ins create through it, kept for later use.</summary>
    public interface IPluginHostFactory
    {
        /// <summary>A memory manager for a plug-in's buffers, holding at most maxSize bytes in use at once.</summary>
        IBytesMemoryManager CreateBytesMemoryManager(long maxSize, int blockSize);

        /// <summary>The files a plug-in keeps its state in, each written whole or not at all.</summary>
        IFileTransactionManager CreateFileTransactionManager();

        /// <summary>The configuration data (the plans' pictures) the server gives its plug-ins.</summary>
        Gardalor.Frozen.ConfigStorage.IPluginConfigDataService CreatePluginConfigDataService();
    }
}
