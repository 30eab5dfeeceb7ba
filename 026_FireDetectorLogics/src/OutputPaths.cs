/*
 * Joins OutputRoot, a stage folder and a file name, creating the folder if it does not exist;
 * OutputRoot is read on every call, so changing it redirects later files.
 */
using Gardalor;

public class OutputPaths
{
    public static string CreateOutputPath(
        string folder,
        string fileName
        )
    {
        
        var workspace_path = System.IO.Path.Combine(OutputRoot, folder);

        if (!System.IO.Directory.Exists(workspace_path))
        {
            System.IO.Directory.CreateDirectory(workspace_path);
        }

        return System.IO.Path.Combine(workspace_path, fileName);
    }

    public static string OutputRoot = @"D:\SmokeDetector";
}
