/*
 * Finds app log folders on disk and turns them into AppLogsDescription objects, with
 * AppNameResolver deciding which folders belong to an app and what it is called.
 * GetAppTypesFromFolder looks only at the direct subfolders of the searched folder and picks one
 * of four results from them. GetLocalAppsLogsDescriptions runs it on DefaultDirectory, while
 * IsAppsExistsInDefaultDirectory only tests whether any subfolder name there resolves to an app
 * name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LogPackUtil.Logalizer.Common
{
    public class AppLogFinder
    {
        private readonly AppNameResolver _appNameResolver = new AppNameResolver();
        public readonly string DefaultDirectory = LogsPathProvider.GetDefaultLogsDirectory();

        public List<AppLogsDescription> GetLocalAppsLogsDescriptions()
        {
            return GetAppTypesFromFolder(DefaultDirectory);
        }

        public bool IsAppsExistsInDefaultDirectory()
        {
            ICollection<string> subfolders = GetSubFolders(DefaultDirectory);
            foreach (var subfolderPath in subfolders)
            {
                string subfolderName = Path.GetFileName(subfolderPath);
                string appName = _appNameResolver.GetAppNameFromFolderName(subfolderName);
                // Stops at the first subfolder whose name resolves, since an empty name means the
                // folder is not an app log folder.
                if (!string.IsNullOrEmpty(appName))
                    return true;
            }

            return false;
        }

        public List<AppLogsDescription> GetAppTypesFromFolder(string searchedFolder)
        {
            var subfolders = GetSubFolders(searchedFolder);
            if (!subfolders.Any())
                return new List<AppLogsDescription>();

            var foldersPathsWithAppsLogs = GetFoldersPathsWithAppsLogs(subfolders);
            // When no subfolder is recognized, one description with empty names is returned that
            // still carries every subfolder.
            if (!foldersPathsWithAppsLogs.Any())
                return new List<AppLogsDescription>{new AppLogsDescription(subfolders)};

            // Reached only when at least one subfolder matched, so a plain parent folder yields
            // one description per recognized subfolder.
            if (!_appNameResolver.IsAppLogsFolderPath(searchedFolder))
                return ConstructAppsLogsDescriptionsFromFoldersPaths(foldersPathsWithAppsLogs);
            
            // The searched folder is itself an app folder, so it is named by its last path segment
            // and described with its own direct subfolders.
            string pathLastFolder = Path.GetFileName(searchedFolder);
            string appName = _appNameResolver.GetAppNameFromFolderName(pathLastFolder);
            var appLogsDescription = new AppLogsDescription(pathLastFolder, appName, subfolders);
            return new List<AppLogsDescription> {appLogsDescription};
        }

        private List<AppLogsDescription> ConstructAppsLogsDescriptionsFromFoldersPaths(IEnumerable<string> folderPaths)
        {
	        var appLogsDescriptions = new List<AppLogsDescription>();

            foreach (var folderPath in folderPaths)
            {
                string appName = _appNameResolver.GetAppNameFromFolderName(Path.GetFileName(folderPath));
                // The path-wide test in IsAppLogsFolderPath can accept a folder whose own name
                // resolves to no app, so such folders are skipped.
                if (string.IsNullOrEmpty(appName))
                    continue;

                var subfolders = GetSubFolders(folderPath);
                appLogsDescriptions.Add(new AppLogsDescription(folderPath, appName, subfolders));
            }

            return appLogsDescriptions;
        }

        private List<string> GetFoldersPathsWithAppsLogs(IEnumerable<string> folderPaths)
        {
            return folderPaths
                .Where(_appNameResolver.IsAppLogsFolderPath)
                .Distinct().ToList();
        }

        private ICollection<string> GetSubFolders(string folder)
        {
            // Returns full paths, and throws DirectoryNotFoundException when the folder does not
            // exist.
            return Directory.GetDirectories(folder);
        }
    }
}
