/*
 * Maps log folder names to app names by a fixed scheme: "Logs_" plus the brand process name,
 * optionally followed by an app suffix. The supported names are the listed process names with the
 * brand part stripped, built once per instance. GetAppNameFromFolderName returns "Standalone" for
 * the bare prefix, the suffix with underscores turned into spaces when it contains a supported
 * name, and an empty string otherwise. IsAppLogsFolderPath applies a looser test to whole paths.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;

namespace LogPackUtil.Logalizer.Common
{
    internal class AppNameResolver
    {
        private const string LogsFolderPrefix = "Logs_";
        private const string BrandProcessName = "Brirarel";
        private const string StandaloneAppName = "Standalone";

        private readonly IReadOnlyList<string> _supportedApps;

        public AppNameResolver()
        {
            _supportedApps = new List<string>
            {
                GetProcessNameWithoutBrandName(ProcessNames.Configurator),
                GetProcessNameWithoutBrandName(ProcessNames.BlackBox),
                GetProcessNameWithoutBrandName(ProcessNames.Repair),
                GetProcessNameWithoutBrandName(ProcessNames.DirectoryService),
                GetProcessNameWithoutBrandName(ProcessNames.IpVideoServer),
                GetProcessNameWithoutBrandName(ProcessNames.VideoServer),
                GetProcessNameWithoutBrandName(ProcessNames.VideoAnalytics),
                GetProcessNameWithoutBrandName(ProcessNames.Secondary),
                GetProcessNameWithoutBrandName(ProcessNames.Reserve),
                GetProcessNameWithoutBrandName(ProcessNames.Reserve2),
            };
        }

        public string GetAppNameFromFolderName(string folderName)
        {
            string defaultGuidLogsFolder = string.Format("{0}{1}", LogsFolderPrefix, BrandProcessName);
            // Contains rather than StartsWith, so text before the prefix stays in the result. For
            // example, the prefix followed by "Video_Main" gives "Video Main", which is kept only
            // if some supported name is a substring of it.
            if (!folderName.Contains(defaultGuidLogsFolder))
                return string.Empty;

            if (folderName == defaultGuidLogsFolder)
                return StandaloneAppName;

            string replacedAppName = folderName
                .Replace(defaultGuidLogsFolder, string.Empty)
                .Replace('_', ' ');

            return IsSupportedApp(replacedAppName)
                ? replacedAppName
                : string.Empty;
        }

        public bool IsAppLogsFolderPath(string searchedFolderPath)
        {
            string lastFolderName = string.Format("{0}{1}", LogsFolderPrefix, BrandProcessName);

            bool isAppLogsFolder = searchedFolderPath.EndsWith(lastFolderName);
            // Tests the whole path, so "Logs_" or a supported name in any parent folder also
            // counts, and the two need not be in the same segment.
            bool strictMatch = _supportedApps.Any(searchedFolderPath.Contains)
                && searchedFolderPath.Contains(LogsFolderPrefix);

            return isAppLogsFolder || strictMatch;
        }

	    private string GetProcessNameWithoutBrandName(string processName)
	    {
		    return processName.Replace(BrandProcessName, string.Empty);
	    }

	    private bool IsSupportedApp(string appName)
        {
            // A substring test, so a suffix with extra text around a supported name still passes.
            return _supportedApps.Any(appName.Contains);
        }
    }
}
