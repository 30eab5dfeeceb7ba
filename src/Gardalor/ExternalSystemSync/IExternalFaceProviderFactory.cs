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

    /// <summary>A connection to an external system's persons and groups (what the synchronization reads of it), paged by
    /// offset and portion size; a person or group the system no longer has is found as null.</summary>
    public interface IExternalFaceProvider : IDisposable
    {
        Task<int> GetPersonsCountAsync();

        Task<System.Collections.Generic.IEnumerable<ExternalPersonDescription>> GetPersonsAsync(int offset, int portionSize);

        Task<ExternalPersonDescriptionWithPhoto> FindPersonWithPhotoByIdAsync(string externalId);

        Task<int> GetGroupsCountAsync();

        Task<System.Collections.Generic.IEnumerable<ExternalGroupDescription>> GetGroupsAsync(int offset, int portionSize);

        Task<ExternalGroupDescriptionWithColor> FindGroupByIdAsync(string externalId);
    }

    /// <summary>The client's settings controls of an external system (IPluginHost.RegisterExternalSystemSettingsControlFactory).</summary>
    public interface IExternalSystemSettingsControlFactory
    {
    }
}
