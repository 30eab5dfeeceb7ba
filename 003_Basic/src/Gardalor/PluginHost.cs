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

        /// <summary>A client's input controller service (joysticks, keyboards).</summary>
        void RegisterInputControllerService(Type serviceType);
    }

    /// <summary>The host's factory of the objects plug-ins create through it, kept for later use.</summary>
    public interface IPluginHostFactory
    {
        /// <summary>A memory manager for a plug-in's buffers, holding at most maxSize bytes in use at once.</summary>
        IBytesMemoryManager CreateBytesMemoryManager(long maxSize, int blockSize);
    }
}
