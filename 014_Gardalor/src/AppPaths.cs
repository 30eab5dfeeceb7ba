using System;
using System.IO;

/// <summary>
/// Folders the server keeps beside its program: the additional software components of the old install
/// layout and the folder updates of those components go to now.
/// </summary>
internal static class AppPaths
{
    internal static string AdditionalSoftComponentsDirectoryPath
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdditionalSoftComponents"); }
    }

    internal static string GetAdditionalSoftUpdatesDirectoryPath()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdditionalSoftUpdates");
    }

    /// <summary>The screen recovery device driver once moved into the updates folder.</summary>
    internal static string GetScreenRecoveryDeviceDriverFilePath()
    {
        return Path.Combine(GetAdditionalSoftUpdatesDirectoryPath(), "MssScreenRecovery.inf");
    }
}
