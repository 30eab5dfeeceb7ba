using System.IO;

public static class IoHelper
{
    /// <summary>Deletes everything inside the folder (files and sub-folders); the folder itself stays.</summary>
    public static void ClearFolder(string path)
    {
        var folder = new DirectoryInfo(path);
        foreach (FileInfo file in folder.GetFiles())
            file.Delete();
        foreach (DirectoryInfo subFolder in folder.GetDirectories())
            subFolder.Delete(true);
    }
}
