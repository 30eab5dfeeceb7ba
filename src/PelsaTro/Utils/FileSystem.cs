namespace PelsaTro.Utils
{
    using System;
    using System.IO;

    /// <summary>
    /// Class for working direcrotyes and files
    /// </summary>
    internal class FileSystem
    {
        /// <summary>
        /// Cleans an directory (removes files and folders, except parent).
        /// </summary>
        /// <param name="path">The path to directory.</param>
        public static void ClearDirectory(string path)
        {
            // Deletes everything inside path but keeps path itself; a missing directory is not an
            // error. Read-only or locked files throw part way through, leaving the directory
            // partly cleared.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // If the directory does not exists.
            if (!Directory.Exists(path))
            {
                return;
            }

            // Create directory object.
            DirectoryInfo directoryInfo = new DirectoryInfo(path);

            // Clear files in directory.
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                file.Delete();
            }

            // Clear sub directories.
            foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
            {
                // Delete sub directories recursively.
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Copies an directory (removing at destination replacing) to new directory.
        /// </summary>
        /// <param name="srcPath">The source file name.</param>
        /// <param name="dstPath">The destination file name.</param>
        /// <param name="copySubDirs">if set to <c>true</c> copy sub directories.</param>
        public static void ReplaceDirectory(string srcPath, string dstPath, bool copySubDirs)
        {
            // Create source directory info object.
            DirectoryInfo sourceInfo = new DirectoryInfo(srcPath);

            // If the source directory does not exists, throw an exception.
            if (!sourceInfo.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + srcPath);
            }

            // If the directory exists, clear it.
            if (Directory.Exists(dstPath))
            {
                ClearDirectory(dstPath);
            }

            // Create new clear directory.
            Directory.CreateDirectory(dstPath);

            // Geting the files in the directory
            FileInfo[] files = sourceInfo.GetFiles();

            // Replace/Copy the files in the target directory.
            foreach (FileInfo file in files)
            {
                string targetFilePath = Path.Combine(dstPath, file.Name);
                file.CopyTo(targetFilePath, true);
            }

            // If recursive copying is required.
            if (copySubDirs)
            {
                // Get sub directories of source directory.
                DirectoryInfo[] subDirectories = sourceInfo.GetDirectories();

                // For each folder, replace it specifying the new destination.
                foreach (DirectoryInfo subDirectory in subDirectories)
                {
                    // Create new destination path.
                    string subTargetPath = Path.Combine(dstPath, subDirectory.Name);

                    // Recursive copy.
                    ReplaceDirectory(subDirectory.FullName, subTargetPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Unlike ReplaceDirectory, nothing at the destination is removed: existing files with the
        /// same name are overwritten, other files stay, and subfolders are always copied
        /// recursively.
        /// </summary>
        public static void CopyFiles(string srcPath, string dstPath)
        {
            DirectoryInfo sourceInfo = new DirectoryInfo(srcPath);
            if (!sourceInfo.Exists)
                throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {srcPath}");
            if (!Directory.Exists(dstPath))
                Directory.CreateDirectory(dstPath);

            // Geting the files in the directory
            FileInfo[] files = sourceInfo.GetFiles();

            foreach (FileInfo file in files)
            {
                string targetFilePath = Path.Combine(dstPath, file.Name);
                file.CopyTo(targetFilePath, true);
            }

            // Get sub directories of source directory.
            DirectoryInfo[] subDirectories = sourceInfo.GetDirectories();
            // For each folder, copy it specifying the new destination.
            foreach (DirectoryInfo subDirectory in subDirectories)
            {
                // Create new destination path.
                string subTargetPath = Path.Combine(dstPath, subDirectory.Name);

                // Recursive copy.
                CopyFiles(subDirectory.FullName, subTargetPath);
            }
        }

    }
}
