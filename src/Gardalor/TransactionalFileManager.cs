using System.IO;

namespace Gardalor
{
    /// <summary>
    /// The plug-ins' state files (IPluginHostFactory.CreateFileTransactionManager): a file is written to a temporary
    /// file beside it and then put in its place, so a reader finds the old content or the new, never a part; the
    /// folder is made when missing.
    /// </summary>
    internal sealed class TransactionalFileManager : IFileTransactionManager
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            var temporary = path + ".tmp";
            File.WriteAllBytes(temporary, bytes);
            if (File.Exists(path))
                File.Replace(temporary, path, null);
            else
                File.Move(temporary, path);
        }
    }
}
