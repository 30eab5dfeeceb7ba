/*
 * Wraps kernel32 calls to create file symbolic links, delete them and resolve what they point to.
 * DeleteSymbolicLink removes a path only when it exists as a file and carries the reparse-point
 * attribute. GetSymbolicLinkTarget opens the link, asks Windows for the final path of the opened
 * file, grows the buffer once if needed, and strips the \\?\ prefix.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

internal abstract class SymbolicLinkHelper
{
    private const uint VolumeNameDos = 0u;
    [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLink")]
    private static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, SymbolicLinkHelper.SymbolicLink dwFlags);
    [DllImport("Kernel32.dll", EntryPoint = "GetFinalPathNameByHandle", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetFinalPathNameByHandle(SafeFileHandle hFile, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszFilePath, uint cchFilePath, uint dwFlags);
    /// <summary>
    /// Создает символьную ссылку на файл
    /// </summary>
    public static bool CreateFileSymbolicLink(string linkPath, string targetPath)
    {
        // Returns the raw Win32 result; no error code can be read afterwards because this import
        // does not set SetLastError.
        return CreateSymbolicLink(linkPath, targetPath, SymbolicLinkHelper.SymbolicLink.File);
    }

    /// <summary>
    /// Удаляет символьную ссылку
    /// </summary> 
    public static void DeleteSymbolicLink(string linkPath)
    {
        // A missing path or a directory is left alone, since File.Exists is false for both.
        if (!File.Exists(linkPath))
        {
            return;
        }
        FileAttributes attributes = File.GetAttributes(linkPath);
        // Ordinary files are never deleted.
        if (!attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            return;
        }
        File.Delete(linkPath);
    }

    /// <summary>
    /// Получает путь к оригинальному файлу, на который указывает ссылка.
    /// Если путь не является линком - возврашает пустую строку
    /// </summary> 
    public static string GetSymbolicLinkTarget(string linkPath)
    {
        // File.GetAttributes throws for a missing path, so the empty-string result applies only to
        // existing non-links.
        FileAttributes attributes = File.GetAttributes(linkPath);
        if (!attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            return string.Empty;
        }
        // Opening the link follows it, so the handle and the final path belong to the target.
        using (FileStream stream = File.OpenRead(linkPath))
        {
            StringBuilder path = new StringBuilder(512);
            int length = GetFinalPathNameByHandle(stream.SafeFileHandle, path, (uint)path.Capacity, 0u);
            // A return value at or above the capacity is the required size, so the buffer grows to
            // length + 1 and the call repeats once.
            if (length >= path.Capacity)
            {
                path.Capacity = length + 1;
                length = GetFinalPathNameByHandle(stream.SafeFileHandle, path, (uint)path.Capacity, 0u);
            }
            // Zero, or a result that is still too large, becomes a Win32Exception built from the
            // last error.
            if (length <= 0 || length >= path.Capacity)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // \\?\C:\data\a.txt becomes C:\data\a.txt.
            if (path[0] == '\\' && path[1] == '\\' && path[2] == '?' && path[3] == '\\')
            {
                return path.ToString().Substring(4);
            }
            return path.ToString();
        }
    }
    /// <summary>
    /// These values are passed as the CreateSymbolicLink flags, where 1 marks a directory link.
    /// </summary>
    private enum SymbolicLink
    {
        File,
        Directory
    }
}
