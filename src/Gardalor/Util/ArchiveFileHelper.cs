using System;
using System.IO;

namespace Gardalor.Util
{
    /// <summary>Whole-file reads and writes of the archive's small side files (the ".hdr" header copies).</summary>
    public static class ArchiveFileHelper
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>The file's bytes, or null when it is missing or cannot be read.</summary>
        public static byte[] ReadBytes(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] bytes = new byte[stream.Length];
                    int total = 0;
                    while (total < bytes.Length)
                    {
                        int n = stream.Read(bytes, total, bytes.Length - total);
                        if (n <= 0)
                            return null;
                        total += n;
                    }
                    return bytes;
                }
            }
            catch (IOException e)
            {
                LoggerFactory.LogException(e, "Ошибка чтения файла " + path);
                return null;
            }
        }

        /// <summary>Deletes the file if it is there; a file that cannot be deleted is logged and left.</summary>
        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                LoggerFactory.LogException(e, "Ошибка удаления файла " + path);
            }
        }

        /// <summary>Writes the bytes as the whole file, flushed to disk; false when it cannot be written.</summary>
        public static bool WriteBytes(string path, byte[] bytes)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush(true);
                }
                return true;
            }
            catch (IOException e)
            {
                LoggerFactory.LogException(e, "Ошибка записи файла " + path);
                return false;
            }
        }
    }
}
