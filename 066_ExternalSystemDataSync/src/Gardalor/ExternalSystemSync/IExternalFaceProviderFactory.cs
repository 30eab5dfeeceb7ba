using System;
using System.Threading.Tasks;

namespace Gardalor.ExternalSystemSync
{
    /// <summary>
    /// Connects to an external system (access control and the like) as a source of persons' faces, from the settings
    /// kept for one synchronization; a plug-in registers one for its system (IPluginHost.RegisterExternalFaceProviderFactory).
    /// </summary>
    public interface IExternalFaceProviderFactory
    {
        Task<IExternalFaceProvider> CreateConnectionAsync(string settingsString, Guid synchronizationId);
    }

    /// <summary>A connection to an external system's persons and groups (what the synchronization reads of it).</summary>
    public interface IExternalFaceProvider
    {
    }

    /// <summary>The client's settings controls of an external system (IPluginHost.RegisterExternalSystemSettingsControlFactory).</summary>
    public interface IExternalSystemSettingsControlFactory
    {
    }
}
