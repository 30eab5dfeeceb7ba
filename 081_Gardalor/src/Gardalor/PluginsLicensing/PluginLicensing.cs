using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gardalor.PluginsLicensing
{
    /// <summary>A plug-in's licence as its licence controller knows it.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PluginLicenseInfo
    {
    }

    /// <summary>The kinds of plate recognition licence: none known, a trial, a full one.</summary>
    public enum PlateRecognitionLicenseType
    {
        Unknown,
        Trial,
        Full
    }

    /// <summary>The plate recognition plug-in's licence: its kind, whether its key is temporary and the days it has left.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PlateRecognitionPluginLicenseInfo : PluginLicenseInfo
    {
        public PlateRecognitionLicenseType LicenseType { get; set; }

        public bool IsTemporaryKey { get; set; }

        public int TimeLeftInDays { get; set; }
    }

    /// <summary>The licence of one plug-in: read it, or activate one.</summary>
    public interface IPluginLicenseController
    {
        bool TryGetLicenseInfo(out PluginLicenseInfo licenseInfo);

        void ActivateLicense(PluginLicenseInfo licenseInfo);
    }

    /// <summary>The licence controllers of the plug-ins installed, by plug-in id.</summary>
    public interface IPluginLicenseControllersStorage
    {
        bool TryGetPluginLicenseController(Guid pluginId, out IPluginLicenseController controller);
    }

    /// <summary>
    /// The plug-ins' licence controllers: a licensed plug-in (plate recognition) brings its controller; none of them is
    /// in this source, so the storage holds none.
    /// </summary>
    public class PluginLicenseControllersStorage : IPluginLicenseControllersStorage
    {
        private readonly Dictionary<Guid, IPluginLicenseController> _controllers = new Dictionary<Guid, IPluginLicenseController>();

        public bool TryGetPluginLicenseController(Guid pluginId, out IPluginLicenseController controller)
        {
            return _controllers.TryGetValue(pluginId, out controller);
        }
    }

    /// <summary>A plug-in's licence controller is missing or failed.</summary>
    [Serializable]
    [GardalorSerializable]
    public class LicenseControllerException : GardalorException
    {
        public LicenseControllerException(string message)
            : base(message)
        {
        }

        public LicenseControllerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected LicenseControllerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace Gardalor.ClientServer.Contracts
{
    using Gardalor.PluginsLicensing;

    /// <summary>The plate recognition licence as a client shows it: the plug-in's licence and what is installed.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PlateRecognitionLicenseInfo
    {
        public PlateRecognitionPluginLicenseInfo PlateRecognitionPluginLicenseInfo { get; set; }

        public bool IsModuleInstalled { get; set; }

        /// <summary>Whether the server's licence gives plate recognition channels.</summary>
        public bool HasModuleLicense { get; set; }

        public bool IsKeyInstalled { get; set; }
    }
}

namespace Gardalor.ClientServer.PluginLicensing
{
    using Gardalor.PluginsLicensing;

    /// <summary>A client's request for the plate recognition licence (PlateRecognitionLicenseInfoRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class PlateRecognitionLicenseInfoRequest : ServerRequest
    {
        public PlateRecognitionLicenseInfoRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }

    /// <summary>A client's request to activate a plate recognition licence of a kind (ActivateTrialPlateRecognitionLicenseRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ActivateTrialPlateRecognitionLicenseRequest : ServerRequest
    {
        public ActivateTrialPlateRecognitionLicenseRequest(string serverUrl, AuthInfo authInfo, PlateRecognitionLicenseType licenseType)
            : base(serverUrl, authInfo)
        {
            LicenseType = licenseType;
        }

        public PlateRecognitionLicenseType LicenseType { get; set; }
    }
}
