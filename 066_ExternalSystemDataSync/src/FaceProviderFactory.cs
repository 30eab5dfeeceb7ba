/*
 * Turns a JSON settings string into FileSystemFaceSyncSettings and passes it, with the
 * synchronization id, to FileSystemFaceProvider.Create, returning the provider that call produces.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Settings;
using Localization;

public class FaceProviderFactory : IExternalFaceProviderFactory
{
    /// <summary>
    /// The plugin registers both the external system and this factory under this one id.
    /// </summary>
    public static Guid FileSystemSystemId = new Guid("55DE2F86-096B-46CA-B953-61D5FDFBC3BC");

    public async Task<IExternalFaceProvider> CreateConnectionAsync(string settingsString, Guid synchronizationId)
    {
        var settings = JsonHelper.Deserialize<FileSystemFaceSyncSettings>(settingsString);
        return await FileSystemFaceProvider.Create(settings, synchronizationId);
    }
}
