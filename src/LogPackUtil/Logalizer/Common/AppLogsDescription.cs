/*
 * Holds one found log location: folder name, resolved app name and subfolder paths, all get-only.
 * The folders-only constructor sets both names to empty strings, and ToString shows just the app
 * name.
 */
using System.Collections.Generic;

namespace LogPackUtil.Logalizer.Common
{
	public class AppLogsDescription
    {
        public string AppLogsFolderName { get; }
        public string AppName { get; }
        public ICollection<string> Folders { get; }

        public AppLogsDescription(string appLogsFolderName, string appName, ICollection<string> folders)
        {
            AppLogsFolderName = appLogsFolderName;
            AppName = appName;
            Folders = folders;
        }

        public AppLogsDescription(ICollection<string> folders)
            : this(string.Empty, string.Empty, folders)
        {
        }

        public override string ToString()
        {
            return AppName;
        }
    }
}
