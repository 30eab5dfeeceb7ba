using System;
using Gardalor.PlatformDependent.PlatformInfo;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request for the features the server's platform licence leaves out (ServerLicensingDisabledFeaturesRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerLicensingDisabledFeaturesRequest : ServerRequest
    {
        public ServerLicensingDisabledFeaturesRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }

    /// <summary>The features left out of the server: those of its platform.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerLicensingDisabledFeatures
    {
        public ServerLicensingDisabledFeatures(ServerPlatformDisabledModules platformDisabledModules)
        {
            PlatformDisabledModules = platformDisabledModules;
        }

        public ServerPlatformDisabledModules PlatformDisabledModules { get; private set; }
    }

    /// <summary>The features the platform the server runs on leaves out.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerPlatformDisabledModules
    {
        public ServerPlatformDisabledModules(PlatformDisabledFeatures disabledFeatures)
        {
            DisabledFeatures = disabledFeatures;
        }

        public PlatformDisabledFeatures DisabledFeatures { get; private set; }
    }
}
