/*
 * Reports the library's name as the path of the running assembly file, relative to the
 * application's files folder.
 */
using System.Reflection;
using Gardalor.Util;
using Gardalor;

public class AnalysisLibraryInfo : Gardalor.IService, ILibraryInfo
{
    public AnalysisLibraryInfo()
    {
    }

    public string LibraryName
    {
        get
        {
            var location = Assembly.GetExecutingAssembly().Location;
            return PathUtils.MakeRelativePath(AppInfo.GetFilesFolderPath(), location);
        }
    }
}
